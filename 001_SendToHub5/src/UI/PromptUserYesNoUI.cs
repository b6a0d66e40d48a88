/*
 * Shows a fixed-size, top-most dialog, centred on the screen, that holds a message and Yes and No
 * buttons; ShowPrompt blocks until the dialog closes and reports whether Yes closed it.
 */
using System.Windows.Forms;

namespace SendToHub5.UI
{
	/// <summary>
	/// Asks the user a yes or no question in a dialog of its own.
	/// </summary>
	public class PromptUserYesNoUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label l_Message;
		private System.Windows.Forms.Button bYes;
		private System.Windows.Forms.Button bNo;

		public PromptUserYesNoUI(string title, string message)
		{
			InitializeComponent();
			this.Text = title;
			l_Message.Text = message;
		}

		#region Designer Code

		private void InitializeComponent()
		{
			this.l_Message = new System.Windows.Forms.Label();
			this.bYes = new System.Windows.Forms.Button();
			this.bNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// l_Message
			// 
			this.l_Message.Location = new System.Drawing.Point(12, 12);
			this.l_Message.Name = "l_Message";
			this.l_Message.Size = new System.Drawing.Size(400, 60);
			this.l_Message.TabIndex = 2;
			// 
			// bYes
			// 
			this.bYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.bYes.Location = new System.Drawing.Point(256, 80);
			this.bYes.Name = "bYes";
			this.bYes.Size = new System.Drawing.Size(75, 23);
			this.bYes.TabIndex = 0;
			this.bYes.Text = "Yes";
			// 
			// bNo
			// 
			this.bNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.bNo.Location = new System.Drawing.Point(336, 80);
			this.bNo.Name = "bNo";
			this.bNo.Size = new System.Drawing.Size(75, 23);
			this.bNo.TabIndex = 1;
			this.bNo.Text = "No";
			// 
			// PromptUserYesNoUI
			// 
			this.AcceptButton = this.bYes;
			this.CancelButton = this.bNo;
			this.ClientSize = new System.Drawing.Size(424, 115);
			this.Controls.Add(this.l_Message);
			this.Controls.Add(this.bYes);
			this.Controls.Add(this.bNo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptUserYesNoUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the question and waits for the answer; true for Yes.
		/// </summary>
		public bool ShowPrompt()
		{
			// Enter clicks Yes and Esc clicks No, through AcceptButton and CancelButton; closing
			// the window any other way gives Cancel, which also returns false.
			return ShowDialog() == DialogResult.Yes;
		}
	}
}
