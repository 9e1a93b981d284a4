/*
 * Finds a file path not yet in use by putting a counter before the extension: if report.txt exists
 * it tries report(1).txt, then report(2).txt, until one is free.
 */
using System.IO;

namespace ObvaTix.Revit
{
    internal class StringUtils
    {
        public static string GetUniqueFilename(string inputFilename)
        {
            int i = 1;
            var result = inputFilename;

            while (File.Exists(result))
            {
                result = Path.Combine(
                    Path.GetDirectoryName(inputFilename),
                    string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(inputFilename),
                        i++, Path.GetExtension(inputFilename)));
            }
            return result;
        }
    }
}
