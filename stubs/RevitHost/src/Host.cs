// Stand-in for the Revit host program, the host's part and no more: it loads an add-in from its
// .addin manifest and starts it, opens a model in the stand-in's plain-text format, runs commands
// and the two view actions a user takes in Revit's window, runs raised external events on its main
// thread as Revit's idle loop does, and prints what the document holds. A queue of button presses
// stands in for the user who answers the add-in's dialogs. Revit itself cannot run here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace RevitHost
{
    public class Host
    {
        private static readonly Queue<Tuple<string, Action<Form>>> s_Presses = new Queue<Tuple<string, Action<Form>>>();
        private static Thread s_User;
        private UIControlledApplication m_Application;
        private IExternalApplication m_AddIn;
        private Assembly m_AddInAssembly;

        public UIApplication UIApplication { get; } = new UIApplication();
        public UIControlledApplication Application => m_Application;
        public Document Document => UIApplication.ActiveUIDocument?.Document;

        /// <summary>How long the event loop waits for another raised event before it returns.</summary>
        public const double IdleSeconds = 3;

        /// <summary>Loads the add-in its manifest names and starts it, as Revit does at its start.</summary>
        public Result Start(string manifestPath, string versionNumber = "2024")
        {
            var addIn = XDocument.Load(manifestPath).Root.Element("AddIn");
            m_AddInAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), addIn.Element("Assembly").Value));
            m_AddIn = (IExternalApplication)Activator.CreateInstance(m_AddInAssembly.GetType(addIn.Element("FullClassName").Value, true), true);
            m_Application = new UIControlledApplication(versionNumber);
            Result result;
            try
            {
                result = m_AddIn.OnStartup(m_Application);
            }
            catch (Exception ex)
            {
                Console.WriteLine("The add-in failed to start: {0}: {1}", ex.GetType().Name, ex.Message);
                result = Result.Failed;
            }
            Console.WriteLine("Revit {0}, OnStartup: {1}", versionNumber, result);
            foreach (var tab in m_Application.Tabs)
            {
                Console.WriteLine("Tab {0}", tab.Key);
                foreach (var panel in tab.Value)
                {
                    Console.WriteLine("  Panel {0}", panel.Name);
                    foreach (var item in panel.GetItems())
                        Console.WriteLine("    Button {0}: {1}", item.ItemText, item.Data.ClassName);
                }
            }
            return result;
        }

        public Document Open(string modelPath) => UIApplication.OpenAndActivateDocument(modelPath).Document;

        /// <summary>Runs a command on this thread, as a ribbon button does, then the events it raised.</summary>
        public Result RunCommand(string fullClassName)
        {
            var command = (IExternalCommand)Activator.CreateInstance(m_AddInAssembly.GetType(fullClassName, true));
            string message = string.Empty;
            var result = command.Execute(new ExternalCommandData(UIApplication), ref message, new ElementSet());
            Console.WriteLine("{0}: {1} {2}", fullClassName, result, message);
            RunEvents();
            return result;
        }

        public View FindView(string name) => new FilteredElementCollector(Document).OfClass(typeof(View)).Cast<View>().Single(v => v.Name == name);

        public void Activate(string viewName) => UIApplication.ActiveUIDocument.ActiveView = FindView(viewName);

        public void DeleteView(string viewName)
        {
            var transaction = new Transaction(Document, "Delete");
            transaction.Start();
            Document.Delete(FindView(viewName).Id);
            transaction.Commit();
        }

        /// <summary>Runs raised external events, keeping Windows Forms messages flowing, until none is raised for IdleSeconds.</summary>
        public void RunEvents()
        {
            var idle = Stopwatch.StartNew();
            while (idle.Elapsed.TotalSeconds < IdleSeconds)
            {
                if (ExternalEvent.RunRaised(UIApplication))
                    idle.Restart();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Print()
        {
            foreach (var view in new FilteredElementCollector(Document).OfClass(typeof(View)).Cast<View>())
                Console.WriteLine("View {0}{1}", view.Name, view == Document.ActiveView ? " (active)" : "");
            foreach (var shape in new FilteredElementCollector(Document).OfClass(typeof(DirectShape)))
                Console.WriteLine("DirectShape {0}: {1}", shape.Id, string.Join(", ", shape.ParameterValues.Select(p => p.Key + "=" + p.Value)));
        }

        public Result Stop() => m_AddIn.OnShutdown(m_Application);

        /// <summary>
        /// The user presses the button of that text in the next dialog that shows it, after doing
        /// what `before` does in that dialog. Presses are made in the order they were asked for.
        /// </summary>
        public static void Press(string buttonText, Action<Form> before = null)
        {
            lock (s_Presses)
            {
                s_Presses.Enqueue(Tuple.Create(buttonText, before));
                if (s_User == null)
                {
                    s_User = new Thread(User) { IsBackground = true };
                    s_User.Start();
                }
            }
        }

        public static int PendingPresses
        {
            get { lock (s_Presses) return s_Presses.Count; }
        }

        public static void ClearPresses()
        {
            lock (s_Presses) s_Presses.Clear();
        }

        private static void User()
        {
            while (true)
            {
                Thread.Sleep(100);
                Tuple<string, Action<Form>> press;
                lock (s_Presses)
                {
                    if (s_Presses.Count == 0)
                        continue;
                    press = s_Presses.Peek();
                }
                List<Form> forms;
                try
                {
                    forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (var form in forms.Where(f => f.Visible && f.IsHandleCreated))
                {
                    var button = FindButton(form, press.Item1);
                    if (button == null)
                        continue;
                    lock (s_Presses)
                        s_Presses.Dequeue();
                    form.Invoke(new Action(() => { press.Item2?.Invoke(form); button.PerformClick(); }));
                    for (int i = 0; i < 100 && form.Visible && !form.IsDisposed; ++i)
                        Thread.Sleep(50);
                    break;
                }
            }
        }

        private static Button FindButton(Control control, string text)
        {
            foreach (Control child in control.Controls)
            {
                var found = child is Button button && button.Text == text && button.Visible && button.Enabled ? button : FindButton(child, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// RevitHost MANIFEST MODEL [--version N] [--press TEXT]... [command:CLASS | activate:VIEW | delete:VIEW]...
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var host = new Host();
            string version = "2024";
            var steps = new List<string>();
            for (int i = 2; i < args.Length; ++i)
            {
                if (args[i] == "--version")
                    version = args[++i];
                else if (args[i] == "--press")
                    Press(args[++i]);
                else
                    steps.Add(args[i]);
            }
            host.Start(args[0], version);
            host.Open(args[1]);
            foreach (var step in steps)
            {
                var what = step.Substring(0, step.IndexOf(':'));
                var name = step.Substring(what.Length + 1);
                Console.WriteLine("> {0}", step);
                if (what == "command")
                    host.RunCommand(name);
                else if (what == "activate")
                    host.Activate(name);
                else if (what == "delete")
                    host.DeleteView(name);
                else
                    throw new ArgumentException("Unknown step: " + step);
            }
            host.Print();
            Console.WriteLine("OnShutdown: {0}", host.Stop());
            Environment.Exit(0); // ends the process and every add-in thread left running, as Revit does when it closes
            return 0;
        }
    }
}
