using System.Reflection;

namespace ObvaTix.Revit.Masses {
    /// <summary>
    /// Gives the analysis library's texts (Alviria.Revit.StringConstants) the active language's
    /// entries, read by Localizer.Init from the add-in's folder; a text the language lacks keeps its
    /// built-in value.
    /// </summary>
    internal static class StringConstantsLocalizer {
        public static void Localize(string assemblyDirectory) {
            foreach (FieldInfo field in typeof(Alviria.Revit.StringConstants).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                field.SetValue(null, Localizer.LOC(field.Name, (string)field.GetValue(null)));
            }
        }
    }
}
