/*
 * Parses one language file into a code, a display name and a key-to-text table; the first line
 * holds the code and name, and each later line holds a key, whitespace, then the text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObvaTix.Revit.Masses
{
	class LanguageDict
	{
		public string Code { get; set; }
		public string Name { get; set; }
		public Dictionary<string, string> Dict { get; set; }
		public LanguageDict()
		{
			Code = string.Empty;
			Name = string.Empty;
			Dict = new Dictionary<string, string>();
		}

		public bool Read(string filepath)
		{
			if (!File.Exists(filepath))
				return false;

			var lines = File.ReadAllLines(filepath);
			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i].Trim();

				if (i == 0)
				{
					// An empty separator array splits on any whitespace, so "en English" sets Code
					// "en" and Name "English".
					var words = line.Split(new char[] { });
					if (words.Length >= 2)
					{
						Code = words[0];
						Name = words[1];
					}
				}
				else
				{
					// skip empty lines
					if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
						continue;

					int indx = line.IndexOfAny(new char[] { ' ', '\t' });
					if (indx < 0)
						continue;
					string key = line.Substring(0, indx).Trim();
					string text = line.Substring(indx).Trim();

					// For a repeated key the first line wins.
					if (!Dict.ContainsKey(key))
						Dict.Add(key, text);
				}
			}

			return true;
		}
	}
}
