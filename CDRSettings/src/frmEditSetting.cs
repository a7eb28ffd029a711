/*
 * Lays out, in code, a fixed dialog with three labelled text boxes and OK and Cancel buttons. The
 * properties pass straight through to the boxes' text, with no copying or validation.
 */
using System;
using System.Windows.Forms;

namespace CDRSettings
{
	/// <summary>
	/// Modal dialog that edits the name, type and value of one setting. frmMain fills the three
	/// properties, shows it and reads them back after OK.
	/// </summary>
	public class frmEditSetting : System.Windows.Forms.Form
	{
		private TextBox txtName = new TextBox();
		private TextBox txtType = new TextBox();
		private TextBox txtValue = new TextBox();

		public frmEditSetting()
		{
			Text = "Modify Setting";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(400,130);
			// Rows start at y 10 and step 28, placing the boxes at 10, 38 and 66, above the
			// buttons at 95.
			int y = 10;
			foreach(TextBox txt in new TextBox[]{txtName,txtType,txtValue})
			{
				Label lbl = new Label();
				// The array order decides which row each label names.
				lbl.Text = txt == txtName ? "Name:" : txt == txtType ? "Type:" : "Value:";
				lbl.SetBounds(10,y+3,60,20);
				txt.SetBounds(75,y,315,20);
				Controls.Add(lbl);
				Controls.Add(txt);
				y += 28;
			}
			// Enter clicks OK and Escape clicks Cancel. Each button's DialogResult closes the
			// modal dialog with that result.
			AcceptButton = AddButton("OK",DialogResult.OK,230);
			CancelButton = AddButton("Cancel",DialogResult.Cancel,315);
		}

		private Button AddButton(string strText, DialogResult res, int x)
		{
			Button btn = new Button();
			btn.Text = strText;
			btn.DialogResult = res;
			// OK at x 230 and Cancel at x 315 end at 390, inside the 400-pixel width.
			btn.SetBounds(x,95,75,25);
			Controls.Add(btn);
			return btn;
		}

		public string SettingName
		{
			get { return txtName.Text; }
			set { txtName.Text = value; }
		}

		public string SettingType
		{
			get { return txtType.Text; }
			set { txtType.Text = value; }
		}

		public string SettingValue
		{
			get { return txtValue.Text; }
			set { txtValue.Text = value; }
		}
	}
}
