// Stand-in for the Revit API (RevitAPIUI.dll): the application, commands, external events and the
// ribbon as the add-in calls them. Revit itself cannot run here: the host's part (stubs/RevitHost)
// creates these objects, runs the commands and runs raised external events.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        internal ControlledApplication(string versionNumber) { VersionNumber = versionNumber; }
        public string VersionNumber { get; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>Raise only marks the event; the host runs the handlers of marked events in its own loop.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> s_Events = new List<ExternalEvent>();
        private readonly IExternalEventHandler m_Handler;
        private bool m_Raised;

        private ExternalEvent(IExternalEventHandler handler) { m_Handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            var result = new ExternalEvent(handler);
            lock (s_Events)
                s_Events.Add(result);
            return result;
        }

        public ExternalEventRequest Raise()
        {
            lock (s_Events)
            {
                if (m_Raised)
                    return ExternalEventRequest.Pending;
                m_Raised = true;
                return ExternalEventRequest.Accepted;
            }
        }

        /// <summary>Runs the handler of every raised event once; false when none was raised.</summary>
        internal static bool RunRaised(UIApplication application)
        {
            List<ExternalEvent> raised;
            lock (s_Events)
            {
                raised = s_Events.Where(e => e.m_Raised).ToList();
                raised.ForEach(e => e.m_Raised = false);
            }
            foreach (var e in raised)
                e.m_Handler.Execute(application);
            return raised.Count > 0;
        }
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        internal UIApplication() { }
        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Document.Load(fileName));
            return ActiveUIDocument;
        }
    }

    public class UIDocument
    {
        internal UIDocument(Document document) { Document = document; }
        public Document Document { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value == null || Document.GetElement(value.Id) != value)
                    throw new Exceptions.ArgumentException("The view is not in this document.");
                Document.ActiveView = value;
            }
        }
    }

    public class UIControlledApplication
    {
        internal readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();

        internal UIControlledApplication(string versionNumber) { ControlledApplication = new ControlledApplication(versionNumber); }
        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.ContainsKey(tabName))
                throw new Exceptions.ArgumentException("The tab already exists: " + tabName);
            Tabs.Add(tabName, new List<RibbonPanel>());
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => PanelsOf(tabName).ToList();

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = PanelsOf(tabName);
            if (panels.Any(p => p.Name == panelName))
                throw new Exceptions.ArgumentException("The panel already exists: " + panelName);
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        private List<RibbonPanel> PanelsOf(string tabName)
        {
            if (!Tabs.TryGetValue(tabName, out var panels))
                throw new Exceptions.ArgumentException("There is no tab " + tabName);
            return panels;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(PushButtonData data) { Data = data; }
        internal PushButtonData Data { get; }
        public string Name => Data.Name;
        /// <summary>
        /// Read-only in this stub, whereas Revit's RibbonItem also lets ItemText be set.
        /// </summary>
        public string ItemText => Data.Text;
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> m_Items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public IList<RibbonItem> GetItems() => m_Items.ToList();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (m_Items.Any(i => i.Name == itemData.Name))
                throw new Exceptions.ArgumentException("The panel has an item named " + itemData.Name);
            // Only push buttons are built here, so any other item data fails this cast with
            // InvalidCastException. Revit's AddItem also accepts pulldown, split, combo box and
            // other item data.
            var item = new RibbonItem((PushButtonData)itemData);
            m_Items.Add(item);
            return item;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>
    /// Carries no data in this stub, unlike Revit's arguments, which give the current and previous
    /// active views and the document.
    /// </summary>
    public class ViewActivatedEventArgs : System.EventArgs { }
}
