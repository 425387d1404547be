using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Resources
{
	// The game's strings, which the obfuscator moved out of the code: ReadResourceString(id) gives the string stored
	// under id in the embedded resource Resources.strings.txt (one line a string: id, a tab, the text with \t \n \\ escaped).
	public static class ResourceDecoder
	{
		private static readonly Lazy<Dictionary<int, string>> strings = new Lazy<Dictionary<int, string>>(Load);

		public static string ReadResourceString(int id)
		{
			string text;
			if (!strings.Value.TryGetValue(id, out text))
			{
				throw new KeyNotFoundException("no string with id " + id + " in Resources.strings.txt");
			}
			return text;
		}

		private static Dictionary<int, string> Load()
		{
			Dictionary<int, string> table = new Dictionary<int, string>();
			using (Stream stream = typeof(ResourceDecoder).Assembly.GetManifestResourceStream("Resources.strings.txt"))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0)
					{
						continue;
					}
					int tab = line.IndexOf('\t');
					if (tab < 0)
					{
						throw new FormatException("Resources.strings.txt: no tab in line " + line);
					}
					table[int.Parse(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
				}
			}
			return table;
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					i++;
					switch (text[i])
					{
						case 't':
							c = '\t';
							break;
						case 'n':
							c = '\n';
							break;
						default:
							c = text[i];
							break;
					}
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
