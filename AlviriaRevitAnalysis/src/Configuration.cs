using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace Alviria.Revit.Utils
{
    /// <summary>
    /// The settings read from cfg.json beside the add-in. Without the file the settings are empty.
    /// </summary>
    public static class Configuration
    {
        private static Dictionary<string, object> s_Settings = new Dictionary<string, object>();

        public static void Init(string path)
        {
            s_Settings = File.Exists(path)
                ? new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path))
                : new Dictionary<string, object>();
        }
    }
}
