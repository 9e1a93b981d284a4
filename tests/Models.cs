using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alviria.Revit;
using Alviria.Revit.Analysis;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Stand-in documents for the tests, in the stand-in's model format (millimetres).</summary>
static class Models
{
    /// <summary>A closed box of four outer walls, a floor and a roof, with one wall inside it.</summary>
    public const string Building = @"
phase Existing
phase New Construction
view3d {3D}
view Level 1
OST_Floors 0 0 -200 10000 8000 0
OST_Walls 0 0 0 10000 200 3000
OST_Walls 0 7800 0 10000 8000 3000
OST_Walls 0 200 0 200 7800 3000
OST_Walls 9800 200 0 10000 7800 3000
OST_Roofs 0 0 3000 10000 8000 3200
OST_Walls 5000 200 0 5200 7800 3000
";

    public static string Write(string text)
    {
        var path = Path.Combine(Path.GetTempPath(), "model-" + System.Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(path, text);
        return path;
    }

    public static Document Open(string text) => new UIApplication().OpenAndActivateDocument(Write(text)).Document;

    public static ElementId[] Ids(Document doc, BuiltInCategory category) => new FilteredElementCollector(doc).OfCategory(category).ToElementIds().ToArray();

    /// <summary>The masses objects of an analytical view.</summary>
    public static List<DirectShape> Objects(Document doc, View view) => AnalyticalObject.Collect(doc)
        .Where(s => AnalyticalObject.GetViewId(s) == view.Id && AnalyticalObject.GetParameter(s, StringConstants.SolarisObjectTypeParameterName) == "Mass").ToList();

    public static string Box(Element e) { var b = e.get_BoundingBox(null); return b.Min + " " + b.Max; }
}
