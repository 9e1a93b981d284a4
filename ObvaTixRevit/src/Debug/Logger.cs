/*
 * Appends timestamped lines to one log file in a Log folder next to the assembly, through a single
 * shared instance created with the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace ObvaTix.Revit.Debug {
    internal class Logger {
        private static readonly Logger instance_ = new Logger();

		private string outputPath_ = string.Empty;

		private Logger() {
			string logDirectory = Path.Combine (
				Path.GetDirectoryName(typeof(Logger).Assembly.Location),
				"Log");
			if (!Directory.Exists(logDirectory)) {
				Directory.CreateDirectory(logDirectory);
			}

			DateTime now = DateTime.Now;
			// The name uses the day, month and two-digit year at construction, so every Print in
			// the session writes to that file, even after midnight.
			string fileName = string.Format("{0}-log.txt", now.ToString("dd_MM_yy"));

			outputPath_ = Path.Combine(logDirectory, fileName);

			if (!File.Exists(outputPath_)) {
				File.WriteAllText(outputPath_, string.Empty);
			}
		}

        public static Logger Instance {
			get => instance_;
		}

		public void Print(int errorNum, List<ElementId> elementIds, string message) {
			// With no ids the short form is used; otherwise trimming the last character would cut
			// the opening parenthesis.
			if (elementIds.Count == 0) {
				Print(errorNum, message);
				return;
			}

			string updatedStr = string.Format("L{0}(", errorNum);

			foreach (ElementId elId in elementIds) {
				updatedStr += string.Format("{0};", elId.IntegerValue);
			}
			// Drops the trailing separator: error 5 with ids 12 and 34 gives "L5(12;34); message".
			updatedStr = updatedStr.Substring(0, updatedStr.Length - 1);
			updatedStr += string.Format("); {0}", message);

			Print(updatedStr);
		}

		public void Print(int errorNum, string message) {
			Print(string.Format("L{0}; {1}", errorNum, message));
		}

		public void Print(string strToAppend) {
			// Each non-empty line gets its own time prefix; empty pieces, such as after a trailing
			// newline, are dropped.
			string[] strToAppendList = strToAppend.Split('\n');

			var stringList = new List<string>();

			foreach (string str in strToAppendList) {

				if (!string.IsNullOrEmpty(str)) {
					DateTime now = DateTime.Now;
					string updatedStr = string.Format("[{0}]: {1}", now.ToString("HH:mm:ss"), str);

					stringList.Add(updatedStr);
				}
			}
			File.AppendAllLines(outputPath_, stringList);
		}
	}
}
