using System;
using System.Windows.Forms;

namespace CDRSettings
{
	/// <summary>
	/// Modal prompt for one line of text.
	/// </summary>
	public class frmInputText : System.Windows.Forms.Form
	{
		private TextBox txtInput = new TextBox();

		private frmInputText(string strPrompt, string strInitial)
		{
			Text = "CDRSettings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(400,100);
			Label lbl = new Label();
			lbl.Text = strPrompt;
			lbl.SetBounds(10,10,380,20);
			txtInput.SetBounds(10,35,380,20);
			txtInput.Text = strInitial;
			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(230,65,75,25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(315,65,75,25);
			Controls.AddRange(new Control[]{lbl,txtInput,btnOK,btnCancel});
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Ask the user for a line of text
		/// </summary>
		/// <returns>the text entered, or an empty string when cancelled</returns>
		public static string ShowInputDialog(IWin32Window owner, string strPrompt, string strInitial)
		{
			using(frmInputText dlg = new frmInputText(strPrompt,strInitial))
			{
				if(dlg.ShowDialog(owner) == DialogResult.OK)
				{
					return dlg.txtInput.Text;
				}
			}
			return string.Empty;
		}
	}
}
