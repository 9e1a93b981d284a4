/*
 * Shows Windows Forms message boxes captioned with the application name, optionally with chosen
 * buttons, and returns the user's choice.
 */
using System.Windows.Forms;

namespace ObvaTix.Revit.Masses
{
	class MessageBoxUtils
	{
		public static DialogResult ShowMessageBox(string text)
		{
			return MessageBox.Show(text, StringConstants.APPLICATION_NAME);
		}

		public static DialogResult ShowMessageBox(string text, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, StringConstants.APPLICATION_NAME, buttons);
		}
	}
}
