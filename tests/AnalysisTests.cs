/*
 * Tests the analysis models directly on documents from Models.Open, without the host or any
 * dialog. Create makes a masses model view from the active view inside a transaction, then copies
 * the mapped shell elements into it. The tests check the view's name and numbering, the parameters
 * read back from the view alone, the copies and their phases and hiding, which objects a clear
 * deletes, and the parameters and shapes of the fire objects.
 */
using System.Collections.Generic;
using System.Linq;
using Alviria.Revit;
using Alviria.Revit.Analysis;
using Autodesk.Revit.DB;
using Xunit;

public class AnalysisTests
{
    /// <summary>
    /// Every call asks for number 1 in the view name, yet the second test expects the second model
    /// of the same parent to be named with 2, so CreateModel numbers a taken name on. Phase ids
    /// default to -1, meaning no phase.
    /// </summary>
    static MassesAnalyticalModel Create(Document doc, Dictionary<ElementId, HashSet<Reference>> map, int creationPhase = -1, int demolitionPhase = -1)
    {
        var parent = doc.ActiveView;
        var parameters = new MassesModelParameters { ParentViewId = parent.Id, Name = MassesAnalyticalModel.CreateViewName(parent, 1), RayTraceGridStep = 1500,
            CreationPhaseId = creationPhase, DemolitionPhaseId = demolitionPhase, ExternalShellObjectsMap = map };
        var transaction = new Transaction(doc, "view");
        transaction.Start();
        var model = MassesAnalyticalModel.CreateModel(doc, parameters);
        transaction.Commit();
        Assert.True(model.CreateAnalyticalObjects());
        return model;
    }

    /// <summary>
    /// Each element maps to an empty reference set.
    /// </summary>
    static Dictionary<ElementId, HashSet<Reference>> Map(IEnumerable<ElementId> ids) => ids.ToDictionary(i => i, i => new HashSet<Reference>());

    [Fact]
    public void AMassesModelCopiesTheShellIntoItsOwnView()
    {
        // The extra generic model has no solid geometry; it is expected to give no copy and an
        // error naming its id.
        var doc = Models.Open(Models.Building + "OST_GenericModel\n");
        var parent = doc.ActiveView;
        var shell = Models.Ids(doc, BuiltInCategory.OST_Walls).Take(4).Concat(Models.Ids(doc, BuiltInCategory.OST_Roofs)).ToList();
        var empty = Models.Ids(doc, BuiltInCategory.OST_GenericModel).Single();
        var phases = doc.Phases.Select(p => p.Id).ToList();

        // Creation phase phases[1] and demolition phase phases[0], checked on every copy below.
        var model = Create(doc, Map(shell.Concat(new[] { empty })), phases[1].IntegerValue, phases[0].IntegerValue);
        Assert.Equal(parent.Name + " - " + StringConstants.MassesViewName + " 1", model.View.Name);
        // A model read back from the view alone must give the same stored parameters.
        var read = new MassesAnalyticalModel(model.View);
        Assert.True(read.IsValid());
        Assert.Equal(1500, read.GetParameters().RayTraceGridStep);
        Assert.Equal(parent.Id, read.GetParameters().ParentViewId);

        var objects = Models.Objects(doc, model.View);
        Assert.Equal(shell.Select(i => Models.Box(doc.GetElement(i))).OrderBy(b => b), objects.Select(Models.Box).OrderBy(b => b));
        Assert.All(objects, o => Assert.Equal(new[] { phases[1], phases[0] }, new[] { o.CreatedPhaseId, o.DemolishedPhaseId }));
        // The copies are hidden in the parent view so they do not double the originals there.
        Assert.All(objects, o => Assert.True(o.IsHidden(parent)));
        Assert.Contains(model.GetErrors(), e => e.Contains(StringConstants.NoSolidGeometryError) && e.EndsWith(empty.IntegerValue.ToString()));

        // Changing the map and creating again replaces the earlier copies: only the one element
        // remains, and the old error is gone.
        read.GetParameters().ExternalShellObjectsMap = Map(shell.Take(1));
        Assert.True(read.CreateAnalyticalObjects());
        Assert.Equal(Models.Box(doc.GetElement(shell[0])), Models.Box(Models.Objects(doc, model.View).Single()));
        Assert.Empty(read.GetErrors());
    }

    [Fact]
    public void ModelsOfOneViewAreNumberedAndHideEachOthersObjects()
    {
        var doc = Models.Open(Models.Building);
        var walls = Models.Ids(doc, BuiltInCategory.OST_Walls);
        var first = Create(doc, Map(walls.Take(2)));
        var second = Create(doc, Map(walls.Skip(2).Take(1)));
        Assert.Equal(MassesAnalyticalModel.CreateViewName(doc.ActiveView, 2), second.View.Name);

        // After this call the first model's copies are hidden in the second view, while the second
        // model's own copies stay visible.
        second.HideObjectsFromAnotherViews();
        Assert.All(Models.Objects(doc, first.View), o => Assert.True(o.IsHidden(second.View)));
        Assert.All(Models.Objects(doc, second.View), o => Assert.False(o.IsHidden(second.View)));
    }

    [Fact]
    public void OnlyTheObjectsOfDeletedViewsAreDeleted()
    {
        var doc = Models.Open(Models.Building);
        var walls = Models.Ids(doc, BuiltInCategory.OST_Walls);
        var first = Create(doc, Map(walls.Take(2)));
        // Both models copy walls[0], so clearing the first must not touch the second model's copy
        // of that same wall.
        var second = Create(doc, Map(walls.Take(1)));
        var kept = Models.Objects(doc, second.View).Select(o => o.Id).ToList();

        var transaction = new Transaction(doc, "clear");
        transaction.Start();
        doc.Delete(first.View.Id);
        Assert.Equal(3, AnalyticalObject.DeleteObjectsOfDeletedViews(doc)); // two copies and the properties
        transaction.Commit();
        Assert.Equal(kept.Count + 1, AnalyticalObject.Collect(doc).Count); // its copy and its properties
        Assert.All(kept, id => Assert.NotNull(doc.GetElement(id)));
    }

    [Fact]
    public void APlainViewIsNoModel()
    {
        var doc = Models.Open(Models.Building);
        // A view the add-in did not create holds no model parameters.
        Assert.False(new MassesAnalyticalModel((View3D)doc.ActiveView).IsValid());
    }

    [Fact]
    public void FireObjectsWriteTheirParametersOnTheirOwnShapes()
    {
        var doc = Models.Open(Models.Building + "OST_StairsRailing 1000 1000 0 3000 1050 900\n");
        var model = new FireAnalyticalModel((View3D)doc.ActiveView);
        var railingElement = (Autodesk.Revit.DB.Architecture.Railing)doc.GetElement(Models.Ids(doc, BuiltInCategory.OST_StairsRailing).Single());
        var transaction = new Transaction(doc, "fire");
        transaction.Start();
        // The crop box object is built from the building's extent and widened by 1, 2 and 3 on x,
        // y and z, as the bounds asserted at the end show.
        var building = new FireAnalyticalCropBoxObject(model, 1, 2, 3).DirectShape.get_BoundingBox(null);
        var railing = new FireAnalyticalRailing(railingElement, model);
        railing.SetParameters();
        // The bottom of this railing is set by the 3, as its minimum Z shows below.
        var raised = new FireAnalyticalRailing(Line.CreateBound(XYZ.Zero, XYZ.BasisX), 3, model);
        var properties = new FireAnalyticalPropertyObject(model);
        properties.SetParameters();
        var cropBox = new FireAnalyticalCropBoxObject(model);
        cropBox.SetParameters();
        transaction.Commit();

        Assert.Equal("Railing", AnalyticalObject.GetParameter(railing.DirectShape, StringConstants.SolarisObjectTypeParameterName));
        Assert.Equal(Models.Box(railingElement), Models.Box(railing.DirectShape));
        Assert.Equal(3, raised.DirectShape.get_BoundingBox(null).Min.Z);
        // The property and crop box objects get the same LAMat value, while the railing gets none.
        Assert.Equal("0,0,97,0", AnalyticalObject.GetParameter(properties.DirectShape, StringConstants.LAMatParameterName));
        Assert.Equal("0,0,97,0", AnalyticalObject.GetParameter(cropBox.DirectShape, StringConstants.LAMatParameterName));
        Assert.Null(AnalyticalObject.GetParameter(railing.DirectShape, StringConstants.LAMatParameterName));

        // One millimetre in feet, the internal unit. For example, 10000 mm is 10000/304.8 ≈ 32.81
        // ft, plus 1 for the x widening.
        var mm = 1 / 304.8;
        Assert.Equal(new XYZ(-1, -2, -200 * mm - 3).ToString(), building.Min.ToString());
        Assert.Equal(new XYZ(10000 * mm + 1, 8000 * mm + 2, 3200 * mm + 3).ToString(), building.Max.ToString());
    }
}
