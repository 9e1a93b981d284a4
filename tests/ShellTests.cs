/*
 * Tests ExternalShellCalculator on a small building model. Each test opens the model through
 * Models, prepares a calculator on the active view with Prepare2 or Prepare, runs it, and compares
 * the sorted keys of GetExternalShell with the expected outer elements. The constructor resets the
 * static Units, Step and RaysCount before every test, because one test overwrites these shared
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using ZenveRix;

public class ShellTests
{
    public ShellTests()
    {
        ExternalShellCalculator.Units = UnitTypeId.Millimeters;
        ExternalShellCalculator.Step = 1000;
        ExternalShellCalculator.RaysCount = 5;
    }

    /// <summary>
    /// The expected shell is the first four walls plus every floor and roof, sorted by integer id.
    /// The last wall is returned as inner, the element the shell must not hold. The extra text is
    /// appended to the model source to add elements.
    /// </summary>
    static Document Building(out ElementId[] outer, out ElementId inner, string extra = "")
    {
        var doc = Models.Open(Models.Building + extra);
        var walls = Models.Ids(doc, BuiltInCategory.OST_Walls);
        inner = walls.Last();
        outer = walls.Take(4).Concat(Models.Ids(doc, BuiltInCategory.OST_Floors)).Concat(Models.Ids(doc, BuiltInCategory.OST_Roofs)).OrderBy(i => i.IntegerValue).ToArray();
        return doc;
    }

    /// <summary>
    /// Sorting by IntegerValue makes Assert.Equal compare by id, whatever order the dictionary keys
    /// come in.
    /// </summary>
    static ElementId[] Shell(ExternalShellCalculator calculator) => calculator.GetExternalShell().Keys.OrderBy(i => i.IntegerValue).ToArray();

    [Fact]
    public void TheShellHoldsExactlyTheOuterElements()
    {
        var doc = Building(out var outer, out var inner);
        var calculator = new ExternalShellCalculator(doc);
        Assert.True(calculator.Prepare2(doc.ActiveView));
        Assert.True(calculator.Calculate());
        Assert.Equal(outer, Shell(calculator));
        Assert.Equal(100, calculator.GetProgress());

        // The same shell is built in bundles: Prepare, Split(10), then Next until it returns
        // false. The result must match a single Calculate.
        var bundles = new ExternalShellCalculator(doc);
        Assert.True(bundles.Prepare(doc.ActiveView));
        bundles.Split(10);
        while (bundles.Next()) { }
        Assert.Equal(outer, Shell(bundles));
    }

    [Fact]
    public void RayCountAndStepAreSnapped()
    {
        // Select is lazy, so each set-then-read runs during ToArray: 0 reads back as 1, 3 as 5 and
        // 7 as 9.
        var snapped = new[] { 0, 3, 7 }.Select(n => { ExternalShellCalculator.RaysCount = n; return ExternalShellCalculator.RaysCount; });
        Assert.Equal(new[] { 1, 5, 9 }, snapped.ToArray());
        ExternalShellCalculator.Step = -1;
        Assert.Equal(10, ExternalShellCalculator.Step);
    }

    [Fact]
    public void OnlyA3DViewCanBePrepared()
    {
        var doc = Building(out _, out _);
        var plan = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).ToElements().Cast<View>().Single();
        Assert.False(new ExternalShellCalculator(doc).Prepare(plan));
        Assert.False(new ExternalShellCalculator(doc).Prepare2(plan));
    }

    [Fact]
    public void BreakStopsTheCalculation()
    {
        var doc = Building(out _, out _);
        var calculator = new ExternalShellCalculator(doc);
        Assert.True(calculator.Prepare2(doc.ActiveView));
        // Calling Break before Calculate makes Calculate return false.
        calculator.Break();
        Assert.False(calculator.Calculate());
    }

    [Fact]
    public void AnExcludedCategoryIsNeverInTheShell()
    {
        var doc = Building(out var outer, out _);
        var calculator = new ExternalShellCalculator(doc);
        calculator.ExcludeCategory(BuiltInCategory.OST_Roofs);
        Assert.True(calculator.Prepare2(doc.ActiveView));
        Assert.True(calculator.Calculate());
        Assert.Equal(outer.Except(Models.Ids(doc, BuiltInCategory.OST_Roofs)), Shell(calculator));
    }

    [Fact]
    public void MassesAreHiddenWhileTheRaysAreCastAndShownAfter()
    {
        // A mass form round the whole building would take every ray if it were a target.
        var doc = Building(out var outer, out _, "OST_Mass -1000 -1000 -1000 11000 9000 4000\n");
        var mass = doc.GetElement(Models.Ids(doc, BuiltInCategory.OST_Mass).Single());
        var calculator = new ExternalShellCalculator(doc);
        Assert.True(calculator.Prepare2(doc.ActiveView));
        Assert.True(calculator.Calculate());
        Assert.Equal(outer, Shell(calculator));
        // After Calculate, the mass hidden during ray casting must be visible again in the active
        // view.
        Assert.False(mass.IsHidden(doc.ActiveView));
    }
}
