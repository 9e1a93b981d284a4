/*
 * Keeps a static registry of language tables keyed by code, plus one active table, and serves
 * localized text by key. Init must run first: it reads lang.text beside the assembly, or
 * lang/lang.text if that fails, as the preferred active language, then adds each *.txt in the lang
 * folder, and the first table registered under a code keeps that code. LOC returns the active
 * table's text or a fallback, and SetActiveLanguageDict switches tables by code or by name.
 */
using System.Collections.Generic;
using System.IO;

namespace ObvaTix.Revit.Masses
{
	class Localizer
	{
		private Localizer() {

		}

		private static LanguageDict s_ActiveLanguageDict = null;
		private static Dictionary<string, LanguageDict> s_Dictionaries = new Dictionary<string, LanguageDict>();

		public static bool Init()
		{
            var assemblyDir = Path.GetDirectoryName(typeof(Localizer).Assembly.Location);

            IEnumerable<string> files;
            string pathLangContent = Path.Combine(assemblyDir, "lang");

            var langPath = Path.Combine(assemblyDir, @"lang.text");
            if (File.Exists(langPath))
            {
				var ld = new LanguageDict();
				if (ld.Read(langPath))
				{
					s_ActiveLanguageDict = ld;
					if (!s_Dictionaries.ContainsKey(ld.Code))
						s_Dictionaries.Add(ld.Code, ld);
				}
            }

            if (s_ActiveLanguageDict == null)
            {
                langPath = Path.Combine(pathLangContent, @"lang.text");
                if (File.Exists(langPath))
                {
                    var ld = new LanguageDict();
                    if (ld.Read(langPath))
                    {
                        s_ActiveLanguageDict = ld;
                        if (!s_Dictionaries.ContainsKey(ld.Code))
                            s_Dictionaries.Add(ld.Code, ld);
                    }
                }
            }

            if (Directory.Exists(pathLangContent))
            {
                files = Directory.EnumerateFiles(pathLangContent, "*.txt", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    var ld = new LanguageDict();
                    if (ld.Read(file))
                    {
                        // A .txt file becomes active only when no lang.text was loaded, so the
                        // first file enumerated becomes the default, and Directory.EnumerateFiles
                        // does not guarantee any order.
                        if (s_ActiveLanguageDict == null)
                            s_ActiveLanguageDict = ld;
                        if (!s_Dictionaries.ContainsKey(ld.Code))
                            s_Dictionaries.Add(ld.Code, ld);
                    }
                }
            }

            return s_ActiveLanguageDict != null;
        }

		public static string LOC(string code, string defaultValue)
		{
			if (s_ActiveLanguageDict != null && s_ActiveLanguageDict.Dict.ContainsKey(code))
			{
				return s_ActiveLanguageDict.Dict[code];
			}
			return defaultValue;
		}

		/// <summary>
		/// Without a fallback the key itself is returned, so a missing translation shows its key.
		/// </summary>
		public static string LOC(string code)
		{
			if (s_ActiveLanguageDict != null && s_ActiveLanguageDict.Dict.ContainsKey(code))
			{
				return s_ActiveLanguageDict.Dict[code];
			}
			return code;
		}

		public static bool SetActiveLanguageDict(string code)
		{ 
			if (s_Dictionaries.ContainsKey(code))
			{
				s_ActiveLanguageDict = s_Dictionaries[code];
				return true;
			}

			// If no code matches, display names are tried, so both "en" and "English" select the
			// same table.
			foreach (var pair in s_Dictionaries)
				if (pair.Value.Name == code)
				{
					s_ActiveLanguageDict = pair.Value;
					return true;
				}

			return false;
		}

		public static Dictionary<string, LanguageDict> GetDictionaries()
		{
			return s_Dictionaries;
		}
	}
}
