/*
 * Collects the settings for building a masses model in a Revit document, and shows progress while
 * that build runs. MassesModelCreationDialog loads the grid step unit, precision and phases from
 * ModelCreationSettings.Instance and the document, and writes the user's choices back to the same
 * singleton only when Start is clicked. CreationProgressDialog is shown modally on a thread-pool
 * thread through ShowDialogAsync. The calling thread then pushes progress and remaining time
 * through the Async methods, which marshal onto the dialog's thread with Invoke, and finally calls
 * CloseAsync. ShowDialogAsync has to return before those methods are used, because Invoke needs
 * the window handle.
 */
namespace ObvaTix.Revit.Masses.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;

    public partial class MassesModelCreationDialog : Form
	{
		/// <summary>
		/// Maps each document phase's ElementId to its name. The constructor fills it,
		/// InitPhasesCombobox turns it into list items, and SaveSettings maps the chosen names back
		/// to ids.
		/// </summary>
		private Dictionary<ElementId, string> phaseMap_ = new Dictionary<ElementId, string>();
		private System.Windows.Forms.Panel pnlProps;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox gbxShell;
		private System.Windows.Forms.TextBox tbxShellStep;
		private System.Windows.Forms.ComboBox cbxShellPrecision;
		private System.Windows.Forms.Label lblShellStep;
		private System.Windows.Forms.Label lblShellPrecision;
		private System.Windows.Forms.GroupBox gbxPhase;
		private System.Windows.Forms.ComboBox cbxCreationPhase;
		private System.Windows.Forms.ComboBox cbxDemolitionPhase;
		private System.Windows.Forms.Label lblCreationPhase;
		private System.Windows.Forms.Label lblDemolitionPhase;
		private System.ComponentModel.Container components;

		/// <summary>
		/// Builds the fixed layout. Localize later replaces the visible texts set here, and
		/// InitPhasesCombobox replaces the phase lists' items. The precision items "1", "2" and "3"
		/// are kept, and only their index is used.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlProps = new System.Windows.Forms.Panel();
			this.gbxShell = new System.Windows.Forms.GroupBox();
			this.tbxShellStep = new System.Windows.Forms.TextBox();
			this.cbxShellPrecision = new System.Windows.Forms.ComboBox();
			this.lblShellStep = new System.Windows.Forms.Label();
			this.lblShellPrecision = new System.Windows.Forms.Label();
			this.gbxPhase = new System.Windows.Forms.GroupBox();
			this.cbxCreationPhase = new System.Windows.Forms.ComboBox();
			this.cbxDemolitionPhase = new System.Windows.Forms.ComboBox();
			this.lblCreationPhase = new System.Windows.Forms.Label();
			this.lblDemolitionPhase = new System.Windows.Forms.Label();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlProps.SuspendLayout();
			this.gbxShell.SuspendLayout();
			this.gbxPhase.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlProps
			// 
			this.pnlProps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlProps.Controls.Add(this.gbxShell);
			this.pnlProps.Controls.Add(this.gbxPhase);
			this.pnlProps.Location = new System.Drawing.Point(12, 12);
			this.pnlProps.Name = "pnlProps";
			this.pnlProps.Size = new System.Drawing.Size(397, 220);
			this.pnlProps.TabIndex = 0;
			// 
			// gbxShell
			// 
			this.gbxShell.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxShell.Controls.Add(this.tbxShellStep);
			this.gbxShell.Controls.Add(this.cbxShellPrecision);
			this.gbxShell.Controls.Add(this.lblShellStep);
			this.gbxShell.Controls.Add(this.lblShellPrecision);
			this.gbxShell.Location = new System.Drawing.Point(3, 5);
			this.gbxShell.Name = "gbxShell";
			this.gbxShell.Size = new System.Drawing.Size(388, 103);
			this.gbxShell.TabIndex = 7;
			this.gbxShell.TabStop = false;
			this.gbxShell.Text = "Расчет оболочки";
			// 
			// tbxShellStep
			// 
			this.tbxShellStep.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxShellStep.Location = new System.Drawing.Point(9, 32);
			this.tbxShellStep.Name = "tbxShellStep";
			this.tbxShellStep.Size = new System.Drawing.Size(375, 20);
			this.tbxShellStep.TabIndex = 0;
			this.tbxShellStep.Text = "1000.0";
			this.tbxShellStep.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			// 
			// cbxShellPrecision
			// 
			this.cbxShellPrecision.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxShellPrecision.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxShellPrecision.Items.AddRange(new object[] { "1", "2", "3" });
			this.cbxShellPrecision.Location = new System.Drawing.Point(9, 71);
			this.cbxShellPrecision.Name = "cbxShellPrecision";
			this.cbxShellPrecision.Size = new System.Drawing.Size(375, 21);
			this.cbxShellPrecision.TabIndex = 1;
			// 
			// lblShellStep
			// 
			this.lblShellStep.AutoSize = true;
			this.lblShellStep.Location = new System.Drawing.Point(6, 16);
			this.lblShellStep.Margin = new System.Windows.Forms.Padding(0);
			this.lblShellStep.Name = "lblShellStep";
			this.lblShellStep.Size = new System.Drawing.Size(62, 13);
			this.lblShellStep.TabIndex = 0;
			this.lblShellStep.Text = "Шаг сетки:";
			// 
			// lblShellPrecision
			// 
			this.lblShellPrecision.AutoSize = true;
			this.lblShellPrecision.Location = new System.Drawing.Point(6, 55);
			this.lblShellPrecision.Margin = new System.Windows.Forms.Padding(0);
			this.lblShellPrecision.Name = "lblShellPrecision";
			this.lblShellPrecision.Size = new System.Drawing.Size(57, 13);
			this.lblShellPrecision.TabIndex = 0;
			this.lblShellPrecision.Text = "Точность:";
			// 
			// gbxPhase
			// 
			this.gbxPhase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gbxPhase.Controls.Add(this.cbxCreationPhase);
			this.gbxPhase.Controls.Add(this.cbxDemolitionPhase);
			this.gbxPhase.Controls.Add(this.lblCreationPhase);
			this.gbxPhase.Controls.Add(this.lblDemolitionPhase);
			this.gbxPhase.Location = new System.Drawing.Point(3, 114);
			this.gbxPhase.Name = "gbxPhase";
			this.gbxPhase.Size = new System.Drawing.Size(388, 100);
			this.gbxPhase.TabIndex = 6;
			this.gbxPhase.TabStop = false;
			this.gbxPhase.Text = "Стадии";
			// 
			// cbxCreationPhase
			// 
			this.cbxCreationPhase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxCreationPhase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxCreationPhase.Items.AddRange(new object[] { "1", "2", "3" });
			this.cbxCreationPhase.Location = new System.Drawing.Point(9, 32);
			this.cbxCreationPhase.Name = "cbxCreationPhase";
			this.cbxCreationPhase.Size = new System.Drawing.Size(375, 21);
			this.cbxCreationPhase.TabIndex = 1;
			// 
			// cbxDemolitionPhase
			// 
			this.cbxDemolitionPhase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxDemolitionPhase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDemolitionPhase.Items.AddRange(new object[] { "1", "2", "3" });
			this.cbxDemolitionPhase.Location = new System.Drawing.Point(9, 72);
			this.cbxDemolitionPhase.Name = "cbxDemolitionPhase";
			this.cbxDemolitionPhase.Size = new System.Drawing.Size(375, 21);
			this.cbxDemolitionPhase.TabIndex = 1;
			// 
			// lblCreationPhase
			// 
			this.lblCreationPhase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCreationPhase.AutoSize = true;
			this.lblCreationPhase.Location = new System.Drawing.Point(6, 16);
			this.lblCreationPhase.Margin = new System.Windows.Forms.Padding(0);
			this.lblCreationPhase.Name = "lblCreationPhase";
			this.lblCreationPhase.Size = new System.Drawing.Size(71, 13);
			this.lblCreationPhase.TabIndex = 0;
			this.lblCreationPhase.Text = "Возведение:";
			// 
			// lblDemolitionPhase
			// 
			this.lblDemolitionPhase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDemolitionPhase.AutoSize = true;
			this.lblDemolitionPhase.Location = new System.Drawing.Point(6, 56);
			this.lblDemolitionPhase.Margin = new System.Windows.Forms.Padding(0);
			this.lblDemolitionPhase.Name = "lblDemolitionPhase";
			this.lblDemolitionPhase.Size = new System.Drawing.Size(35, 13);
			this.lblDemolitionPhase.TabIndex = 0;
			this.lblDemolitionPhase.Text = "Снос:";
			// 
			// pnlButtons
			// 
			this.pnlButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlButtons.Controls.Add(this.btnStart);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Location = new System.Drawing.Point(12, 238);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(397, 39);
			this.pnlButtons.TabIndex = 1;
			// 
			// btnStart
			// 
			this.btnStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnStart.Location = new System.Drawing.Point(238, 8);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(75, 23);
			this.btnStart.TabIndex = 0;
			this.btnStart.Text = "Start";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler(this.ButtonStart_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(319, 8);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// MassesModelCreationDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(421, 289);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlProps);
			this.MaximumSize = new System.Drawing.Size(2000, 328);
			this.MinimumSize = new System.Drawing.Size(437, 328);
			this.Name = "MassesModelCreationDialog";
			this.Text = "ObvaTix:Masses - Model creation dialog";
			this.pnlProps.ResumeLayout(false);
			this.gbxShell.ResumeLayout(false);
			this.gbxShell.PerformLayout();
			this.gbxPhase.ResumeLayout(false);
			this.gbxPhase.PerformLayout();
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public MassesModelCreationDialog(Document doc)
		{
			// The controls must exist before Localize and the code below write to them.
			InitializeComponent();
			Localize();

			// Only the unit's label is used here; the step value itself is not converted.
			FormatOptions fo = doc.GetUnits().GetFormatOptions(SpecTypeId.Length);
			// This must run after Localize(), which replaces the label text; otherwise the unit
			// suffix would be overwritten.
			lblShellStep.Text += String.Format(" ({0})", LabelUtils.GetLabelForUnit(fo.GetUnitTypeId()));
			// Maps the stored precision onto the three list entries: 1 or less picks index 0, 2 to
			// 5 picks index 1, and anything above 5 picks index 2.
			if (ModelCreationSettings.Instance.Precision <= 1)
				cbxShellPrecision.SelectedIndex = 0;
			else if (ModelCreationSettings.Instance.Precision <= 5)
				cbxShellPrecision.SelectedIndex = 1;
			else
				cbxShellPrecision.SelectedIndex = 2;

			// Phases are keyed by ElementId and duplicate ids are skipped. The dictionary's
			// enumeration order then decides the order of the combo box items.
			phaseMap_.Clear();
			foreach (Phase phase in doc.Phases)
			{
				if (!phaseMap_.ContainsKey(phase.Id))
					phaseMap_.Add(phase.Id, phase.Name);
			}
			// This runs last because it reads phaseMap_, which the loop above has just filled.
			InitPhasesCombobox();
		}

		/// <summary>
		/// Fills both phase lists with "None" at index 0, followed by every phase name. It then
		/// selects the stored phases, or falls back to a default when none is stored.
		/// </summary>
		protected void InitPhasesCombobox()
		{
			this.cbxCreationPhase.Items.Clear();
			this.cbxDemolitionPhase.Items.Clear();
			this.cbxCreationPhase.Items.Add("None");
			this.cbxDemolitionPhase.Items.Add("None");
			this.cbxDemolitionPhase.SelectedIndex = 0;
			// A value of -1 means the stored id matched no phase in this document.
			int selCreationIndex = -1;
			int selDemolitionIndex = -1;

			foreach (KeyValuePair<ElementId, string> pair in this.phaseMap_)
			{
				// Items.Count is read before the Add below, so it equals the index this phase will
				// get. The offset of one comes from the leading "None".
				if (pair.Key.IntegerValue == ModelCreationSettings.Instance.CreationPhaseId)
					selCreationIndex = this.cbxCreationPhase.Items.Count;
				// The two checks are independent, so one phase can end up selected in both lists.
				if (pair.Key.IntegerValue == ModelCreationSettings.Instance.DemolitionPhaseId)
					selDemolitionIndex = this.cbxDemolitionPhase.Items.Count;

				this.cbxCreationPhase.Items.Add(pair.Value);
				this.cbxDemolitionPhase.Items.Add(pair.Value);
			}

			// When no stored creation phase is found, the next-to-last item is selected. With a
			// single phase that item is "None"; with no phases nothing is selected.
			if (selCreationIndex >= 0)
				this.cbxCreationPhase.SelectedIndex = selCreationIndex;
			else if (this.cbxCreationPhase.Items.Count > 1)
				this.cbxCreationPhase.SelectedItem = this.cbxCreationPhase.Items[this.cbxCreationPhase.Items.Count - 2];

			// When no stored demolition phase is found, the last item is selected. That is the
			// final phase, or "None" when the document has no phases.
			if (selDemolitionIndex >= 0)
				this.cbxDemolitionPhase.SelectedIndex = selDemolitionIndex;
			else
				this.cbxDemolitionPhase.SelectedItem = this.cbxDemolitionPhase.Items[this.cbxDemolitionPhase.Items.Count - 1];

			SetDropDownWidth(this.cbxCreationPhase);
			SetDropDownWidth(this.cbxDemolitionPhase);
		}

		/// <summary>
		/// Overwrites the designer's texts with the StringConstants values. The constructor appends
		/// the unit to the step label afterwards.
		/// </summary>
		protected void Localize()
		{
			Text = String.Format("{0} - {1}", StringConstants.APPLICATION_NAME, StringConstants.MODEL_CREATION_DIALOG_TITLE);
			lblShellStep.Text = StringConstants.MODEL_CREATION_DIALOG_LBL_STEP_TEXT;
			lblShellPrecision.Text = StringConstants.MODEL_CREATION_DIALOG_LBL_PRECISION_TEXT;
			gbxShell.Text = StringConstants.MODEL_CREATION_DIALOG_GBX_SHELL_TEXT;
			gbxPhase.Text = StringConstants.MODEL_CREATION_DIALOG_GBX_PHASE_TEXT;
			btnStart.Text = StringConstants.MODEL_CREATION_DIALOG_BTN_START_TEXT;
			btnCancel.Text = StringConstants.MODEL_CREATION_DIALOG_BTN_CANCEL_TEXT;
			lblCreationPhase.Text = StringConstants.MODEL_CREATION_DIALOG_LBL_CREATION_PHASE_TEXT;
			lblDemolitionPhase.Text = StringConstants.MODEL_CREATION_DIALOG_LBL_DEMOLITION_PHASE_TEXT;
		}

		/// <summary>
		/// Only ButtonStart_Click calls this, so cancelling leaves the stored settings untouched.
		/// As a round trip, a stored precision of 3 selects index 1 and is saved back as 5.
		/// </summary>
		protected void SaveSettings()
		{
			double result = 1.0;
			// Parsed with en-US culture so a dot is always the decimal separator, whatever the
			// Windows locale. Text that does not parse leaves the stored step as it was.
			if (double.TryParse(tbxShellStep.Text, NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out result))
				ModelCreationSettings.Instance.Step = result;

			// The three list entries stand for precision 1, 5 and 9, as the constructor maps them.
			ModelCreationSettings.Instance.Precision = new[] { 1, 5, 9 }[cbxShellPrecision.SelectedIndex];

			// "None" matches no phase, so both start cleared.
			ModelCreationSettings.Instance.CreationPhaseId = ElementId.InvalidElementId.IntegerValue;
			ModelCreationSettings.Instance.DemolitionPhaseId = ElementId.InvalidElementId.IntegerValue;
			foreach (KeyValuePair<ElementId, string> pair in this.phaseMap_)
			{
				// Settings are matched by display name, so phases with the same name resolve to
				// whichever comes first. Because of the else, a phase matched as the creation
				// phase is never also taken as the demolition phase.
				if (pair.Value == this.cbxCreationPhase.SelectedItem.ToString())
					ModelCreationSettings.Instance.CreationPhaseId = pair.Key.IntegerValue;
				else if (pair.Value == this.cbxDemolitionPhase.SelectedItem.ToString())
					ModelCreationSettings.Instance.DemolitionPhaseId = pair.Key.IntegerValue;
			}
		}

		/// <summary>
		/// Settings are saved before DialogResult is set, so a caller that sees OK can read the new
		/// values at once.
		/// </summary>
		private void ButtonStart_Click(object sender, EventArgs e)
		{
			SaveSettings();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Closes without calling SaveSettings.
		/// </summary>
		private void ButtonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Lets through control keys such as Backspace, digits, and a single '.' that is not the
		/// first character. For example, typing '.' after "12" gives "12.", a second '.' is
		/// rejected, and '.' in an empty box is rejected. Setting Handled to true drops the key.
		/// </summary>
		private void TextBox_KeyPress(Object sender, KeyPressEventArgs e)
		{

			if (!char.IsControl(e.KeyChar)
			 && !char.IsDigit(e.KeyChar)
			 && e.KeyChar != '.')
			{
				e.Handled = true;
			}

			if (e.KeyChar == '.' && ((TextBox)sender).Text.IndexOf('.') > -1)
			{
				e.Handled = true;
			}

			if (e.KeyChar == '.' && ((TextBox)sender).Text.Length == 0)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Releases the designer container when it is set, then lets the base Form release the
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}

namespace ObvaTix.Revit.Masses.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    /// <summary>
    /// A top-most window with a progress bar, a remaining-time label and a Cancel button. A worker
    /// thread drives it through the Async methods while the window runs its own message loop on
    /// another thread.
    /// </summary>
    public class CreationProgressDialog : Form
    {
        private System.Windows.Forms.ProgressBar progressBarRayTrace;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelTimeLeft;
        private System.ComponentModel.Container components;

        /// <summary>
        /// These delegate types match SetProgressValue, SetTimeLeft and Close, so that Invoke can
        /// call them on the dialog's thread.
        /// </summary>
        private delegate void SetProgressValueDelegate(int value);

        private delegate void SetTimeLeftDelegate(int value);

        private delegate void CloseDelegate();

        /// <summary>
        /// TopMost keeps the window above others while the work runs.
        /// </summary>
        public CreationProgressDialog()
        {
            InitializeComponent();
            Localize();
            StartPosition = FormStartPosition.CenterScreen;
            TopLevel = true;
            TopMost = true;
        }

        /// <summary>
        /// Replaces the designer's title and button text with the StringConstants values.
        /// </summary>
        protected void Localize()
        {
            Text = String.Format("{0} - {1}", StringConstants.APPLICATION_NAME, StringConstants.CREATION_PROGRESS_DIALOG_TITLE);
            this.buttonCancel.Text = StringConstants.CREATION_PROGRESS_DIALOG_BTN_CANCEL_TEXT;
        }

        /// <summary>
        /// The minimum and maximum size are equal, so the window cannot be resized. The time label
        /// stays empty until SetTimeLeft is first called.
        /// </summary>
        private void InitializeComponent()
		{
			this.progressBarRayTrace = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelTimeLeft = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBarRayTrace
			// 
			this.progressBarRayTrace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBarRayTrace.Location = new System.Drawing.Point(12, 25);
			this.progressBarRayTrace.Name = "progressBarRayTrace";
			this.progressBarRayTrace.Size = new System.Drawing.Size(540, 23);
			this.progressBarRayTrace.TabIndex = 0;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.Location = new System.Drawing.Point(477, 59);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Отмена";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// labelTimeLeft
			// 
			this.labelTimeLeft.AutoSize = true;
			this.labelTimeLeft.Location = new System.Drawing.Point(12, 64);
			this.labelTimeLeft.Name = "labelTimeLeft";
			this.labelTimeLeft.Size = new System.Drawing.Size(104, 13);
			this.labelTimeLeft.TabIndex = 2;
			this.labelTimeLeft.Text = "";
			// 
			// CreationProgressDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(564, 94);
			this.Controls.Add(this.labelTimeLeft);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBarRayTrace);
			this.MaximumSize = new System.Drawing.Size(580, 133);
			this.MinimumSize = new System.Drawing.Size(580, 133);
			this.Name = "CreationProgressDialog";
			this.Text = "BRIRATIA:Светотехническая модель - Расчет внешней оболочки";
			this.ResumeLayout(false);
			this.PerformLayout();
        }

        /// <summary>
        /// The value is in milliseconds, and zero or less shows the "undefined" text. For example,
        /// 3725000 gives 01:02:05. The hh field holds hours within a day, so whole days are not
        /// shown.
        /// </summary>
        public void SetTimeLeft(int value)
        {
            if (value <= 0)
            {
                labelTimeLeft.Text = String.Format("{0}: {1}", StringConstants.CREATION_PROGRESS_DIALOG_LBL_TIME_LEFT_TEXT, StringConstants.CREATION_PROGRESS_DIALOG_LBL_TIME_LEFT_UNDEFINED);
            }
            else
            {
                TimeSpan span = TimeSpan.FromMilliseconds(value);
                labelTimeLeft.Text = String.Format("{0}: {1}", StringConstants.CREATION_PROGRESS_DIALOG_LBL_TIME_LEFT_TEXT, span.ToString("hh\\:mm\\:ss"));
            }
        }

        /// <summary>
        /// Invoke runs SetTimeLeft on the dialog's UI thread and blocks until it finishes. Any
        /// failure is swallowed, for example when the dialog is already closed or has no handle
        /// yet, so the update is simply dropped.
        /// </summary>
        public void SetTimeLeftAsync(int value)
        {
            try
            {
                Invoke(new SetTimeLeftDelegate(SetTimeLeft), value);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// This must run on the dialog's thread, and SetProgressValueAsync arranges that. Negative
        /// values are passed through unchanged; the progress bar rejects them with an exception,
        /// which the Async wrapper swallows.
        /// </summary>
        public void SetProgressValue(int value)
        {
            // Only the upper bound is capped, matching the progress bar's default Maximum of 100.
            if (value > 100)
                value = 100;
            this.progressBarRayTrace.Value = value;
        }

        /// <summary>
        /// Like SetTimeLeftAsync, this blocks the calling thread until the bar has been updated on
        /// the dialog's thread, and it ignores any failure.
        /// </summary>
        public void SetProgressValueAsync(int value)
        {
            try
            {
                Invoke(new SetProgressValueDelegate(SetProgressValue), value);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// This marshals Close onto the dialog's own thread, which is needed because the form was
        /// shown from another thread. Failures are ignored in the same way as the other Async
        /// setters.
        /// </summary>
        public void CloseAsync()
        {
            try {
                Invoke(new CloseDelegate(Close));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The dialog runs modally on a thread-pool thread, so the calling thread stays free to do
        /// the work and send updates. It waits until the window is created, or the dialog has
        /// ended, before callers start using Invoke.
        /// </summary>
        public Task ShowDialogAsync()
        {
            // ShowDialog creates the window handle on the pool thread, so that thread owns the
            // window and runs its message loop.
            Task result = Task.Factory.StartNew(() => ShowDialog());
            // Polls every 10 ms. Checking IsCompleted ends the wait if ShowDialog returns or
            // throws before a handle appears.
            while (!IsHandleCreated && !result.IsCompleted)
                Thread.Sleep(10);
            return result;
        }

        /// <summary>
        /// Closing ends ShowDialog and so completes the Task returned by ShowDialogAsync. Any later
        /// Async calls fail inside Invoke and are ignored.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Same disposal pattern as the creation dialog: the container is released when it is set,
        /// then the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
