/*
 * Helpers that put a plugin's command buttons on the Revit ribbon. BuildRibbonPanel makes sure the
 * tab exists and returns an existing panel with the given name or a new one. AddButton then adds a
 * push button to that panel, loading both of its icons from files beside the plugin assembly
 * through GetIcon.
 */
using System.Windows.Media.Imaging;

using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System.IO;

namespace ObvaTix.Revit
{
    internal class RibbonUtils
	{
		public static BitmapImage GetIcon(string iconPath)
		{
            BitmapImage bmp = new BitmapImage();
            // The image is read whole at EndInit, so the file is closed once it returns.
            using (FileStream stream = File.OpenRead(iconPath))
            {
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            return bmp;
        }

        public static void AddButton(
            RibbonPanel ribbonPanel,
            string pluginName,
            string pluginAssemblyPath,
            string code,   
            string title,
            string tooltip,
            string smallIconPath,
            string largeIconPath,
            string commandName,
            string commandAvailName)
        {
            // Icon paths are taken relative to the assembly's folder; a missing icon file makes
            // File.OpenRead throw before the button is added.
            var dir = Path.GetDirectoryName(pluginAssemblyPath);

            // With pluginName "Tool" and code "Create" the internal name is
            // "Tool.PushButtonData.Create", so the code is what tells one plugin's buttons apart.
            var pushButtonData = new PushButtonData(
                string.Format("{0}.PushButtonData.{1}", pluginName, code), title,
                pluginAssemblyPath, commandName)
            {
                Image = GetIcon(Path.Combine(dir, smallIconPath)),
                LargeImage = GetIcon(Path.Combine(dir, largeIconPath)),
                AvailabilityClassName = commandAvailName,
                ToolTip = tooltip,
            };

            ribbonPanel.AddItem(pushButtonData);
        }

        public static RibbonPanel TryCreateRibbonPanel(UIControlledApplication controlledApplication, string ribbonTabName, string ribbonGroupName)
        {
            var panels = controlledApplication.GetRibbonPanels(ribbonTabName);

            foreach (var ribbonPanel in panels)
            {
                // Panels are matched by exact name, and the first match is reused instead of
                // creating a second panel.
                if (ribbonPanel.Name == ribbonGroupName)
                    return ribbonPanel;
            }

            return controlledApplication.CreateRibbonPanel(ribbonTabName, ribbonGroupName);
        }

        public static bool TryCreateRibbonTab(UIControlledApplication controlledApplication, string ribbonTabName) {
            try
            {
                controlledApplication.CreateRibbonTab(ribbonTabName);
            }
            catch (ArgumentException)
            {
                // With no System import, this catches Revit's ArgumentException from
                // Autodesk.Revit.Exceptions; any other exception propagates to the caller.
                return false;
            }
            return true;
        }
        public static RibbonPanel BuildRibbonPanel(UIControlledApplication application, string ribbonTabName, string ribbonGroupName)
        {
            // A tab that already exists is reused, as is a panel of the same name on it.
            TryCreateRibbonTab(application, ribbonTabName);
            return TryCreateRibbonPanel(application, ribbonTabName, ribbonGroupName);
        }
    };
}
