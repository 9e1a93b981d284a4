namespace ObvaTix.Revit.Masses.Dialogs
{
    using System;
    using System.Windows.Forms;

    public partial class MassesModelCreationDialog
    {
        /// <summary>
        /// Widens the drop-down list to its longest item, so that long phase names show whole.
        /// </summary>
        protected void SetDropDownWidth(ComboBox comboBox)
        {
            int width = comboBox.Width;
            foreach (object item in comboBox.Items)
                width = Math.Max(width, TextRenderer.MeasureText(item.ToString(), comboBox.Font).Width + SystemInformation.VerticalScrollBarWidth);
            comboBox.DropDownWidth = width;
        }
    }
}
