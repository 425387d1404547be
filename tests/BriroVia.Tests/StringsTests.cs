using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace BriroVia.Tests
{
	public class StringsTests
	{
		private static string FindRepoRoot(string start)
		{
			for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
			{
				if (File.Exists(Path.Combine(dir, "BriroVia.sln")))
				{
					return dir;
				}
			}
			return null;
		}

		[Fact]
		public void EveryIdThatSrcPassesToReadResourceStringResolves()
		{
			// From the test's base directory; when the build output lies outside the repo (--artifacts-path), from this file.
			string root = FindRepoRoot(AppContext.BaseDirectory) ?? FindRepoRoot(ThisFile());
			Assert.NotNull(root);

			Regex call = new Regex(@"ReadResourceString\s*\(\s*(\d+)\s*\)");
			SortedSet<int> ids = new SortedSet<int>();
			foreach (string file in Directory.EnumerateFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
			{
				string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
				if (relative.Contains("/bin/") || relative.Contains("/obj/"))
				{
					continue;
				}
				foreach (Match match in call.Matches(File.ReadAllText(file)))
				{
					ids.Add(int.Parse(match.Groups[1].Value));
				}
			}

			Assert.True(ids.Count >= 1191, "found only " + ids.Count + " ids in src/");
			List<int> missing = ids.Where(id =>
			{
				try
				{
					return Resources.ResourceDecoder.ReadResourceString(id) == null;
				}
				catch (KeyNotFoundException)
				{
					return true;
				}
			}).ToList();
			Assert.True(missing.Count == 0, "no string for ids " + string.Join(", ", missing));
		}

		private static string ThisFile([CallerFilePath] string path = "")
		{
			return path;
		}
	}
}
