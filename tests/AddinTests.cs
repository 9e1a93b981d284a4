/*
 * Drives the add-in through the RevitHost as Revit would. Each test starts a Host from the
 * ObvaTixRevit.addin manifest, opens a model written by Models, queues dialog answers with
 * Host.Press before running a command by its full class name, then checks the document, settings
 * or message text. The queued presses are static and shared by all hosts, so Dispose clears them
 * after every test. ModelCreationSettings.Instance and both StringConstants classes are static as
 * well, which is why the language test snapshots and restores them. Smaller tests call the
 * localizer, logger, ribbon and filename helpers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alviria.Revit.Analysis;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIM.Revit.Masses;
using ObvaTix.Revit;
using ObvaTix.Revit.Debug;
using ObvaTix.Revit.Masses;
using ObvaTix.Revit.Masses.Commands;
using ObvaTix.Revit.Masses.Dialogs;
using RevitHost;
using Xunit;
using View = Autodesk.Revit.DB.View;

public class AddinTests : IDisposable
{
    /// <summary>
    /// The folder of the built MassesApp assembly; the manifest, the language files and the Log
    /// folder are all looked up relative to it.
    /// </summary>
    static readonly string AddinDirectory = Path.GetDirectoryName(typeof(MassesApp).Assembly.Location);

    /// <summary>
    /// Every test gets a fresh host and a freshly written model file, so documents never carry over
    /// between tests; version 2024 is one the add-in accepts, unlike 2022 in the first test.
    /// </summary>
    static Host Start(string model = Models.Building, string version = "2024")
    {
        var host = new Host();
        host.Start(Path.Combine(AddinDirectory, "ObvaTixRevit.addin"), version);
        host.Open(Models.Write(model));
        return host;
    }

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so a press a test
    /// queued but never used cannot answer a dialog in the next test.
    /// </summary>
    public void Dispose() => Host.ClearPresses();

    /// <summary>
    /// Reads the non-public instance field msgbox_text of the message box form by reflection. If
    /// the form type has no such field, GetField gives null and this line throws
    /// NullReferenceException.
    /// </summary>
    static string MessageText(Form box) => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

    /// <summary>Types into the box key by key; a key its KeyPress handler refuses is not typed.</summary>
    static void Type(Form form, string name, string keys)
    {
        var box = (TextBox)form.Controls.Find(name, true).Single();
        // Emptied first so the typed keys replace whatever the dialog filled in from the stored
        // settings; typing "" therefore leaves the box empty.
        box.Text = "";
        foreach (char key in keys)
        {
            // A fresh argument object per key, so one refused key does not leave Handled set for
            // the next.
            var e = new KeyPressEventArgs(key);
            // Invoking the protected OnKeyPress raises the KeyPress event, so the dialog's own key
            // handlers run just as for real typing.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
            // A handler refuses a key by setting Handled; only accepted keys are appended at the
            // end of the text.
            if (!e.Handled)
                box.AppendText(key.ToString());
        }
    }

    static View Create(Host host)
    {
        // The settings dialog is answered with its start button before the command opens it; the
        // command leaves the new model view active, and that view is returned.
        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_START_TEXT);
        Assert.Equal(Result.Succeeded, host.RunCommand(CreateCommand.FullClassName));
        return host.Document.ActiveView;
    }

    /// <summary>
    /// Bounding-box strings, sorted so comparisons with the copies ignore element order.
    /// </summary>
    static string[] Boxes(Document doc, params ElementId[] ids) => ids.Select(i => Models.Box(doc.GetElement(i))).OrderBy(b => b).ToArray();
    static string[] Copies(Document doc, View view) => Models.Objects(doc, view).Select(Models.Box).OrderBy(b => b).ToArray();
    /// <summary>
    /// The first four walls are taken as the outer ones, together with every floor and roof. The
    /// update test counts the walls after the fourth as inner ones, which rays reach only through
    /// an opening.
    /// </summary>
    static ElementId[] Outer(Document doc) => Models.Ids(doc, BuiltInCategory.OST_Walls).Take(4)
        .Concat(Models.Ids(doc, BuiltInCategory.OST_Floors)).Concat(Models.Ids(doc, BuiltInCategory.OST_Roofs)).ToArray();

    [Fact]
    public void TheAddinStartsOnlyInTheVersionsItIsMadeFor()
    {
        string text = null;
        // The press is queued before the old host starts because the version refusal shows a
        // message box during Start.
        Host.Press("OK", box => text = MessageText(box));
        var old = new Host();
        Assert.Equal(Result.Failed, old.Start(Path.Combine(AddinDirectory, "ObvaTixRevit.addin"), "2022"));
        Assert.StartsWith("LC101", text);
        // A refused start must leave the ribbon untouched: no tab is created at all.
        Assert.Empty(old.Application.Tabs);

        var host = Start();
        var panel = host.Application.GetRibbonPanels("BRIRATIA").Single();
        Assert.Equal("Форматор 1.00.40902", panel.Name);
        var parent = host.Document.ActiveView;
        // The request alone does not change the document; the build happens only when the host
        // runs the raised external events.
        MassesApp.MakeRequest(ExternalRequestId.BUILD);
        host.RunEvents();
        Assert.NotEqual(parent.Id, host.Document.ActiveView.Id);
        Assert.True(new MassesAnalyticalModel((View3D)host.Document.ActiveView).IsValid());

        var request = new ExternalRequest();
        // Take hands a request out once and then gives NONE, so one request is handled once.
        request.Make(ExternalRequestId.BUILD);
        Assert.Equal(ExternalRequestId.BUILD, request.Take());
        Assert.Equal(ExternalRequestId.NONE, request.Take());
    }

    [Fact]
    public void CreateMakesAnActiveAnalyticalViewOfTheOuterElements()
    {
        var host = Start();
        var parent = host.Document.ActiveView;
        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_START_TEXT, form =>
        {
            // The keys mix a leading dot, a letter and a second decimal point into the digits of
            // 1500.0. The step asserted below is 1500.0, so the box's key filter has to drop those
            // three keys.
            Type(form, "tbxShellStep", ".1x500.0.");
            ((ComboBox)form.Controls.Find("cbxShellPrecision", true).Single()).SelectedIndex = 2;
        });
        Assert.Equal(Result.Succeeded, host.RunCommand(CreateCommand.FullClassName));

        var model = new MassesAnalyticalModel((View3D)host.Document.ActiveView);
        Assert.True(model.IsValid());
        Assert.NotEqual(parent.Id, model.View.Id);
        Assert.Equal(Boxes(host.Document, Outer(host.Document)), Copies(host.Document, model.View));
        Assert.Equal(1500.0, ModelCreationSettings.Instance.Step);
        Assert.Equal(9, ModelCreationSettings.Instance.Precision);
        Assert.Equal(9, model.GetParameters().RayTracePrecision);

        // An emptied step keeps the stored one, and "None" clears the stored phases.
        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_START_TEXT, form =>
        {
            Type(form, "tbxShellStep", "");
            foreach (var name in new[] { "cbxCreationPhase", "cbxDemolitionPhase" })
                ((ComboBox)form.Controls.Find(name, true).Single()).SelectedIndex = 0;
        });
        // The dialog is run directly rather than through the command; the queued press fills it
        // and clicks start, which closes it with OK.
        Assert.Equal(DialogResult.OK, new MassesModelCreationDialog(host.Document).ShowDialog());
        // ModelCreationSettings.Instance is a shared singleton, so 1500.0 here is the value stored
        // by the first run, not a default.
        Assert.Equal(1500.0, ModelCreationSettings.Instance.Step);
        // Both phase ids become -1, the same value AnalysisTests passes when no phase is set.
        Assert.Equal(new[] { -1, -1 }, new[] { ModelCreationSettings.Instance.CreationPhaseId, ModelCreationSettings.Instance.DemolitionPhaseId });
    }

    [Fact]
    public void UpdateRebuildsTheViewFromTheChangedModel()
    {
        var host = Start();
        var doc = host.Document;
        var view = Create(host);
        var walls = Models.Ids(doc, BuiltInCategory.OST_Walls);
        // The deletion goes through a transaction, as any change to the document must.
        var transaction = new Transaction(doc, "open the west side");
        transaction.Start();
        doc.Delete(walls[2]);
        transaction.Commit();

        Assert.Equal(Result.Succeeded, host.RunCommand(UpdateCommand.FullClassName));
        // The update rebuilds the model inside the view it already had, so the view id is
        // unchanged.
        Assert.Equal(view.Id, doc.ActiveView.Id);
        // After the update the stored view id is reset to -1.
        Assert.Equal(-1, ModelCreationSettings.Instance.ViewToUpdateId);
        // The rays now reach the inner wall through the opening.
        Assert.Equal(Boxes(doc, walls.Where(w => w != walls[2]).Concat(Outer(doc)).Distinct().ToArray()), Copies(doc, view));
    }

    [Fact]
    public void ClearDeletesOnlyTheObjectsOfDeletedViews()
    {
        var host = Start();
        var doc = host.Document;
        var parent = doc.ActiveView;
        var deleted = Create(host);
        // Every copy of the deleted view plus one, for the properties object each model also
        // creates; this is the number the clear message reports.
        var count = Models.Objects(doc, deleted).Count + 1;
        // The first model's view is active after Create, so the original view is activated again
        // to make the second model from it as well.
        host.Activate(parent.Name);
        var kept = Create(host);
        var keptObjects = Models.Objects(doc, kept);
        host.DeleteView(deleted.Name);

        string text = null;
        Host.Press("OK", box => text = MessageText(box));
        Assert.Equal(Result.Succeeded, host.RunCommand(ClearCommand.FullClassName));
        Assert.Equal(StringConstants.MESSAGES_CLEAR_COMPLETE + ": " + count, text);
        // What remains is the kept model's copies plus its one properties object.
        Assert.Equal(keptObjects.Count + 1, AnalyticalObject.Collect(doc).Count);
        Assert.All(keptObjects, o => Assert.NotNull(doc.GetElement(o.Id)));
    }

    [Fact]
    public void EachCommandIsAvailableWhereItCanRun()
    {
        var host = Start();
        var ui = host.UIApplication;
        var doc = host.Document;
        // In the opened 3D view a model can be created and cleared, but there is nothing to update
        // yet.
        Assert.True(new CreateCommandAvail().IsCommandAvailable(ui, null));
        Assert.False(new UpdateCommandAvail().IsCommandAvailable(ui, null));
        Assert.True(new ClearCommandAvail().IsCommandAvailable(ui, null));

        var transaction = new Transaction(doc, "model");
        transaction.Start();
        // A model created directly and then activated is enough to make Update available; it needs
        // no copies.
        var model = MassesAnalyticalModel.CreateModel(doc, new MassesModelParameters { ParentViewId = doc.ActiveView.Id, Name = "model" });
        transaction.Commit();
        model.Activate(ui);
        Assert.True(new UpdateCommandAvail().IsCommandAvailable(ui, null));

        host.Activate("Level 1");
        Assert.False(new CreateCommandAvail().IsCommandAvailable(ui, null));
        Assert.False(new UpdateCommandAvail().IsCommandAvailable(ui, null));
        // A UIApplication with no active document makes neither Create nor Clear available.
        var empty = new UIApplication();
        Assert.False(new CreateCommandAvail().IsCommandAvailable(empty, null));
        Assert.False(new ClearCommandAvail().IsCommandAvailable(empty, null));
    }

    [Fact]
    public void CancelEndsTheRunWithNoView()
    {
        var host = Start();
        var views = new FilteredElementCollector(host.Document).OfClass(typeof(View)).ToElementIds().Count;
        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_CANCEL_TEXT);
        Assert.Equal(Result.Cancelled, host.RunCommand(CreateCommand.FullClassName));
        // Cancelling the settings dialog must leave no request waiting for the external event.
        Assert.Equal(ExternalRequestId.NONE, MassesApp.ExternalEventsHandler.Request.Take());

        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_START_TEXT, form => Type(form, "tbxShellStep", "50"));
        // The second press answers the progress dialog; it is queued after the start press, in the
        // order the two dialogs appear.
        Host.Press(StringConstants.CREATION_PROGRESS_DIALOG_BTN_CANCEL_TEXT);
        Assert.Equal(Result.Succeeded, host.RunCommand(CreateCommand.FullClassName));
        Assert.Equal(0, Host.PendingPresses);
        // A run cancelled from the progress dialog still returns Succeeded but leaves the view
        // count as it was.
        Assert.Equal(views, new FilteredElementCollector(host.Document).OfClass(typeof(View)).ToElementIds().Count);
    }

    [Fact]
    public void TheFreeEditionRefusesMoreThan1000Elements()
    {
        // The 994 generic models plus the building's own counted elements give 1001 in the message
        // below, one over the 1000 limit.
        var host = Start(Models.Building + string.Concat(Enumerable.Repeat("OST_GenericModel\n", 994)));
        string text = null;
        Host.Press("OK", box => text = MessageText(box));
        Host.Press(StringConstants.MODEL_CREATION_DIALOG_BTN_CANCEL_TEXT);
        Assert.Equal(Result.Failed, host.RunCommand(CreateCommand.FullClassName));
        Assert.Equal(1, Host.PendingPresses); // the settings dialog never opened
        Assert.Equal(StringConstants.FREE_VALIDATION_FAILED_MESSAGE + "\r\n\r\nФорм: 0\r\nЭлементов: 1001\r\nОграничение: 1000", text);
    }

    [Fact]
    public void LanguageFilesGiveTheTextsOfBothParts()
    {
        var lang = Path.Combine(AddinDirectory, "lang");
        // Snapshot of every static field of both StringConstants classes, restored in finally,
        // because Localize overwrites them for all later tests.
        var fields = typeof(StringConstants).GetFields().Concat(typeof(Alviria.Revit.StringConstants).GetFields()).ToDictionary(f => f, f => f.GetValue(null));
        // The loaded dictionaries are static; they are cleared in finally so later tests start
        // with none.
        var localizer = typeof(Localizer).GetField("s_Dictionaries", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            Directory.CreateDirectory(lang);
            // The first line gives the code and name. The blank and whitespace-only lines are
            // skipped, the repeated RIBBON_TAB_TITLE keeps its first value, and NOTEXT, having no
            // value, gives no key, as the asserts below show.
            File.WriteAllText(Path.Combine(AddinDirectory, "lang.text"), "ru Русский\nRIBBON_TAB_TITLE Вкладка\n\n   \nRIBBON_TAB_TITLE Вторая\nMassesViewName Модель\nNOTEXT\n");
            File.WriteAllText(Path.Combine(lang, "en.txt"), "en English\nRIBBON_TAB_TITLE Tab\n");
            // This file claims the code ru already taken by lang.text, and selecting it by its
            // name Doppelt fails below.
            File.WriteAllText(Path.Combine(lang, "de.txt"), "ru Doppelt\nRIBBON_TAB_TITLE Reiter\n");

            var dict = new LanguageDict();
            Assert.True(dict.Read(Path.Combine(AddinDirectory, "lang.text")));
            Assert.Equal(new[] { "ru", "Русский" }, new[] { dict.Code, dict.Name });
            Assert.Equal(new[] { "RIBBON_TAB_TITLE", "MassesViewName" }, dict.Dict.Keys);
            Assert.Equal("Вкладка", dict.Dict["RIBBON_TAB_TITLE"]);
            Assert.False(new LanguageDict().Read(Path.Combine(lang, "none.txt")));

            // After Init the dictionary from lang.text is the active one.
            Assert.True(Localizer.Init());
            Assert.Equal("Вкладка", Localizer.LOC("RIBBON_TAB_TITLE"));
            Assert.True(Localizer.SetActiveLanguageDict("en"));
            Assert.Equal("Tab", Localizer.LOC("RIBBON_TAB_TITLE"));
            // A dictionary can be selected by its name as well as by its code.
            Assert.True(Localizer.SetActiveLanguageDict("Русский"));
            Assert.False(Localizer.SetActiveLanguageDict("Doppelt"));
            // A missing key gives the key itself, or the default when one is passed.
            Assert.Equal("MISSING", Localizer.LOC("MISSING"));
            Assert.Equal("default", Localizer.LOC("MISSING", "default"));

            StringConstants.Localize();
            Assert.Equal("Вкладка", StringConstants.RIBBON_TAB_TITLE);
            // A field whose key is in no dictionary ends up holding its own name.
            Assert.Equal("RIBBON_BUTTON_CREATE_TITLE", StringConstants.RIBBON_BUTTON_CREATE_TITLE);
            // This error text keeps its built-in value beginning with EP100.
            Assert.StartsWith("EP100", StringConstants.ACTIVATION_ERR_EP100);
            var built = Alviria.Revit.StringConstants.NoSolidGeometryError;
            StringConstantsLocalizer.Localize(AddinDirectory);
            Assert.Equal("Модель", Alviria.Revit.StringConstants.MassesViewName);
            // A field the language file does not mention keeps its built-in text.
            Assert.Equal(built, Alviria.Revit.StringConstants.NoSolidGeometryError);
        }
        finally
        {
            File.Delete(Path.Combine(AddinDirectory, "lang.text"));
            Directory.Delete(lang, true);
            // Restores the built-in texts so the localized values do not leak into other tests.
            foreach (var field in fields)
                field.Key.SetValue(null, field.Value);
            typeof(Localizer).GetField("s_ActiveLanguageDict", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((System.Collections.IDictionary)localizer.GetValue(null)).Clear();
        }
    }

    [Fact]
    public void TheLogNamesErrorsAndElements()
    {
        // The log file is named after today's date as dd_MM_yy and lives in the Log folder beside
        // the add-in.
        var log = Path.Combine(AddinDirectory, "Log", DateTime.Now.ToString("dd_MM_yy") + "-log.txt");
        Logger.Instance.Print(3, new List<ElementId> { new ElementId(5), new ElementId(7) }, "message");
        Logger.Instance.Print(3, new List<ElementId>(), "message");
        // Only the last two lines are read, since the file may already hold lines from earlier
        // runs that day.
        var lines = File.ReadAllLines(log).Reverse().Take(2).Reverse().ToArray();
        Assert.EndsWith("]: L3(5;7); message", lines[0]);
        // With no element ids, the parentheses after the level are left out.
        Assert.EndsWith("]: L3; message", lines[1]);
    }

    [Fact]
    public void TheRibbonReusesItsTabAndPanel()
    {
        var host = Start();
        // Returns false instead of failing when the tab already exists; the stub's CreateRibbonTab
        // would throw on it.
        Assert.False(RibbonUtils.TryCreateRibbonTab(host.Application, "BRIRATIA"));
        var panel = host.Application.GetRibbonPanels("BRIRATIA").Single();
        // An existing panel of that name is handed back itself rather than a new one.
        Assert.Same(panel, RibbonUtils.TryCreateRibbonPanel(host.Application, "BRIRATIA", panel.Name));
    }

    [Fact]
    public void AUniqueFilenameNumbersTheTakenName()
    {
        // A new directory with a GUID name, so no file name in it is taken beforehand.
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var name = Path.Combine(directory, "a.txt");
        Assert.Equal(name, StringUtils.GetUniqueFilename(name));
        File.WriteAllText(name, "");
        File.WriteAllText(Path.Combine(directory, "a(1).txt"), "");
        // With a.txt and a(1).txt both taken, the next free number, 2, is used.
        Assert.Equal(Path.Combine(directory, "a(2).txt"), StringUtils.GetUniqueFilename(name));
    }
}
