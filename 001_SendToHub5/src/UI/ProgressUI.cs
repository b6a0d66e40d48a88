/*
 * Wraps an IProgressListener in a modal dialog: the constructor subscribes to its status, progress
 * and finished events, and Load calls Start, so work begins only once the dialog is shown. Each
 * event is passed to the form's thread, and either the finish or Cancel enables OK, which closes
 * the form.
 */
using System;
using System.Windows.Forms;

namespace SendToHub5.UI
{
	/// <summary>
	/// Shows an IProgressListener at work: its status, its progress, and OK once it has finished.
	/// </summary>
	public class ProgressUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label l_Status;
		private OpsUtilities.ColorProgressBar m_progress;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Panel panel1;

		private IProgressListener _listener;

		/// <summary>
		/// Raised when the user clicks Cancel; the owner joins it to the worker's cancel.
		/// </summary>
		public event EventHandler UserCanceledEvent;

		public ProgressUI(IProgressListener listener)
		{
			InitializeComponent();
			_listener = listener;
			_listener.UpdateStatusEvent += listener_UpdateStatus;
			_listener.UpdateProgressEvent += listener_UpdateProgress;
			_listener.ThreadFinishedEvent += listener_ThreadFinished;
		}

		#region Designer Code

		private void InitializeComponent()
		{
			this.l_Status = new System.Windows.Forms.Label();
			this.m_progress = new OpsUtilities.ColorProgressBar();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// l_Status
			// 
			this.l_Status.AutoSize = true;
			this.l_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.l_Status.Location = new System.Drawing.Point(16, 8);
			this.l_Status.Name = "l_Status";
			this.l_Status.Size = new System.Drawing.Size(0, 16);
			this.l_Status.TabIndex = 4;
			// 
			// m_progress
			// 
			this.m_progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_progress.BorderColor = System.Drawing.Color.Black;
			this.m_progress.FillStyle = OpsUtilities.ColorProgressBar.FillStyles.Solid;
			this.m_progress.FromColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(112)), ((System.Byte)(0)));
			this.m_progress.Location = new System.Drawing.Point(8, 48);
			this.m_progress.Maximum = 100;
			this.m_progress.Minimum = 0;
			this.m_progress.Name = "m_progress";
			this.m_progress.Size = new System.Drawing.Size(400, 24);
			this.m_progress.Step = 1;
			this.m_progress.TabIndex = 2;
			this.m_progress.ToColor = System.Drawing.Color.FromArgb(((System.Byte)(249)), ((System.Byte)(193)), ((System.Byte)(49)));
			this.m_progress.Value = 0;
			// 
			// bOK
			// 
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOK.Enabled = false;
			this.bOK.Location = new System.Drawing.Point(256, 80);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.Location = new System.Drawing.Point(336, 80);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 1;
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.l_Status);
			this.panel1.Controls.Add(this.m_progress);
			this.panel1.Controls.Add(this.bOK);
			this.panel1.Controls.Add(this.bCancel);
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(424, 109);
			this.panel1.TabIndex = 2;
			// 
			// ProgressUI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(444, 144);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ProgressUI";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Retrieving ETS";
			this.Load += new System.EventHandler(this.ProgressUI_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void ProgressUI_Load(object sender, EventArgs e)
		{
			// Start runs here rather than in the constructor because BeginInvoke needs the form's
			// window handle, which exists by Load.
			_listener.Start();
		}

		/// <summary>
		/// The listener raises its events on pool threads, so each one is passed to the form's
		/// thread.
		/// </summary>
		private void listener_UpdateStatus(object sender, StatusEventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate { l_Status.Text = e.Status; }));
		}

		private void listener_UpdateProgress(object sender, ProgressEventArgs e)
		{
			// The bar runs from 0 to 100, so Progress is read as a percentage.
			BeginInvoke(new MethodInvoker(delegate { m_progress.Value = e.Progress; }));
		}

		private void listener_ThreadFinished(object sender, EventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				bOK.Enabled = true;
				bCancel.Enabled = false;
			}));
		}

		private void bCancel_Click(object sender, EventArgs e)
		{
			// OK is enabled at once after the cancel event, without waiting for
			// ThreadFinishedEvent.
			bCancel.Enabled = false;
			if (UserCanceledEvent != null)
			{
				UserCanceledEvent(this, EventArgs.Empty);
			}
			bOK.Enabled = true;
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
