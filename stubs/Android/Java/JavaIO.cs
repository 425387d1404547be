// Stand-in for Xamarin.Android's Java.IO: files, file descriptors, readers and byte streams the app reads with.
using System.IO;

namespace Java.IO
{
    /// <summary>A path in the device's file system.</summary>
    public class File : Java.Lang.Object
    {
        readonly string path;

        internal File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath
        {
            get { return Path.GetFullPath(path); }
        }
    }

    /// <summary>An open file, known here by its path.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;

        internal FileDescriptor(string path)
        {
            Path = path;
        }
    }

    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class Reader : Java.Lang.Object
    {
        internal TextReader Text;

        public virtual void Close()
        {
            Text.Dispose();
        }
    }

    public class FileReader : Reader
    {
        public FileReader(FileDescriptor fd)
        {
            Text = new StreamReader(new FileStream(fd.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader r)
        {
            Text = r.Text;
        }

        public virtual string ReadLine()
        {
            return Text.ReadLine();
        }
    }

    public class OutputStream : Java.Lang.Object
    {
        internal readonly MemoryStream Bytes = new MemoryStream();

        public virtual void Write(byte[] b, int off, int len)
        {
            Bytes.Write(b, off, len);
        }
    }

    public class ByteArrayOutputStream : OutputStream
    {
        public ByteArrayOutputStream()
        {
        }

        /// <summary>The bytes written so far, decoded with the named charset.</summary>
        public string ToString(string charsetName)
        {
            return System.Text.Encoding.GetEncoding(charsetName).GetString(Bytes.ToArray());
        }
    }
}
