// Stand-in for Xamarin.Android's Java.Lang: the base of Java-bound objects and Java's throwables.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-bound object.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A Java exception as .NET sees it.</summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        /// <summary>Writes the stack trace to the error output, as Java writes it to logcat.</summary>
        public virtual void PrintStackTrace()
        {
            System.Console.Error.WriteLine(ToString());
        }
    }

    /// <summary>Thrown when a caller lacks the permission, e.g. to read another app's content.</summary>
    public class SecurityException : Throwable
    {
        public SecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown when a method is called in a state that does not allow it (e.g. starting an unprepared player).</summary>
    public class IllegalStateException : Throwable
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}
