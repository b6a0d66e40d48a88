/*
 * Probes the server for the well list CGI at load and picks LoadEDRInfo or, when the probe throws
 * a WebException, LoadEDRInfoLegacy; the loader's well and trace events then fill the well combo
 * box and trace list on the form's thread. The Get Data, Get ETS and Send buttons each require a
 * selected well, then open a dialog form that does the work: GetEDRData or GetEDRData_Legacy,
 * GetETS30 behind a ProgressUI, or SendDoc. The _legacy flag, set once at load, decides which data
 * form is used. Closing the form stops both downloads.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using log4net;
using Server;
using SendToHub5.Interfaces;
using SendToHub5.Properties;
using SendToHub5.UI;

#endregion

namespace SendToHub5
{
	/// <summary>
	/// The main window: the server's wells and traces, and the data, tour sheet and send jobs for
	/// the chosen well.
	/// </summary>
	public class MainFormUI : System.Windows.Forms.Form
	{
		public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The server's traces; GetEDRData.Format takes its column labels from them.
		/// </summary>
		public static ArrayList TRACES = new ArrayList();

		private System.Windows.Forms.ComboBox cbWell;
		private System.Windows.Forms.CheckedListBox clbTraces;
		private SendToHub5.Helper.UIComponents.RadioButton rbDepth;
		private SendToHub5.Helper.UIComponents.RadioButton rbTime;
		private SendToHub5.Helper.UIComponents.RadioButton rbRopGas;
		private System.Windows.Forms.Label lStart;
		private System.Windows.Forms.DateTimePicker dtpStart;
		private System.Windows.Forms.Label lEnd;
		private System.Windows.Forms.DateTimePicker dtpEnd;
		private System.Windows.Forms.Label lInterval;
		private System.Windows.Forms.TextBox tbInterval;
		private System.Windows.Forms.Label lHours;
		private System.Windows.Forms.TextBox tbHours;
		private System.Windows.Forms.Label lGasType;
		private System.Windows.Forms.TextBox tbGasType;
		private System.Windows.Forms.Button bGetData;
		private System.Windows.Forms.Button bGetETS;
		private System.Windows.Forms.GroupBox gbSend;
		private System.Windows.Forms.Label lFile;
		private System.Windows.Forms.TextBox tbFile;
		private System.Windows.Forms.Button bBrowse;
		private System.Windows.Forms.Label lTitle;
		private System.Windows.Forms.TextBox tbTitle;
		private System.Windows.Forms.Label lSender;
		private System.Windows.Forms.TextBox tbSender;
		private System.Windows.Forms.Label lCategory;
		private System.Windows.Forms.TextBox tbCategory;
		private System.Windows.Forms.Label lAccess;
		private System.Windows.Forms.ComboBox cbAccess;
		private System.Windows.Forms.Label lMime;
		private System.Windows.Forms.TextBox tbMime;
		private System.Windows.Forms.Button bSend;
		private System.Windows.Forms.Label l_Status;

		/// <summary>
		/// One TpcServer, built from the server setting, is passed to every job form.
		/// </summary>
		private TpcServer _tpc;
		private ILoadInfo _loadInfo;
		private bool _legacy;

		public MainFormUI()
		{
			InitializeComponent();
			_tpc = new TpcServer(Settings.Default.server);
		}

		#region Designer Code

		private void InitializeComponent()
		{
			this.cbWell = new System.Windows.Forms.ComboBox();
			this.clbTraces = new System.Windows.Forms.CheckedListBox();
			this.rbDepth = new SendToHub5.Helper.UIComponents.RadioButton();
			this.rbTime = new SendToHub5.Helper.UIComponents.RadioButton();
			this.rbRopGas = new SendToHub5.Helper.UIComponents.RadioButton();
			this.lStart = new System.Windows.Forms.Label();
			this.dtpStart = new System.Windows.Forms.DateTimePicker();
			this.lEnd = new System.Windows.Forms.Label();
			this.dtpEnd = new System.Windows.Forms.DateTimePicker();
			this.lInterval = new System.Windows.Forms.Label();
			this.tbInterval = new System.Windows.Forms.TextBox();
			this.lHours = new System.Windows.Forms.Label();
			this.tbHours = new System.Windows.Forms.TextBox();
			this.lGasType = new System.Windows.Forms.Label();
			this.tbGasType = new System.Windows.Forms.TextBox();
			this.bGetData = new System.Windows.Forms.Button();
			this.bGetETS = new System.Windows.Forms.Button();
			this.gbSend = new System.Windows.Forms.GroupBox();
			this.lFile = new System.Windows.Forms.Label();
			this.tbFile = new System.Windows.Forms.TextBox();
			this.bBrowse = new System.Windows.Forms.Button();
			this.lTitle = new System.Windows.Forms.Label();
			this.tbTitle = new System.Windows.Forms.TextBox();
			this.lSender = new System.Windows.Forms.Label();
			this.tbSender = new System.Windows.Forms.TextBox();
			this.lCategory = new System.Windows.Forms.Label();
			this.tbCategory = new System.Windows.Forms.TextBox();
			this.lAccess = new System.Windows.Forms.Label();
			this.cbAccess = new System.Windows.Forms.ComboBox();
			this.lMime = new System.Windows.Forms.Label();
			this.tbMime = new System.Windows.Forms.TextBox();
			this.bSend = new System.Windows.Forms.Button();
			this.l_Status = new System.Windows.Forms.Label();
			this.gbSend.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbWell
			// 
			this.cbWell.DisplayMember = "wellName";
			this.cbWell.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbWell.Location = new System.Drawing.Point(8, 8);
			this.cbWell.Name = "cbWell";
			this.cbWell.Size = new System.Drawing.Size(296, 21);
			this.cbWell.TabIndex = 0;
			// 
			// clbTraces
			// 
			this.clbTraces.CheckOnClick = true;
			this.clbTraces.DisplayMember = "traceLabel";
			this.clbTraces.Location = new System.Drawing.Point(8, 36);
			this.clbTraces.Name = "clbTraces";
			this.clbTraces.Size = new System.Drawing.Size(296, 184);
			this.clbTraces.TabIndex = 1;
			// 
			// rbDepth
			// 
			this.rbDepth.Checked = true;
			this.rbDepth.Location = new System.Drawing.Point(320, 8);
			this.rbDepth.Name = "rbDepth";
			this.rbDepth.Size = new System.Drawing.Size(80, 20);
			this.rbDepth.TabIndex = 2;
			this.rbDepth.Text = "Depth";
			// 
			// rbTime
			// 
			this.rbTime.Location = new System.Drawing.Point(400, 8);
			this.rbTime.Name = "rbTime";
			this.rbTime.Size = new System.Drawing.Size(80, 20);
			this.rbTime.TabIndex = 3;
			this.rbTime.Text = "Time";
			// 
			// rbRopGas
			// 
			this.rbRopGas.Location = new System.Drawing.Point(480, 8);
			this.rbRopGas.Name = "rbRopGas";
			this.rbRopGas.Size = new System.Drawing.Size(88, 20);
			this.rbRopGas.TabIndex = 4;
			this.rbRopGas.Text = "ROP/Gas";
			// 
			// lStart
			// 
			this.lStart.Location = new System.Drawing.Point(320, 40);
			this.lStart.Name = "lStart";
			this.lStart.Size = new System.Drawing.Size(80, 20);
			this.lStart.Text = "Start:";
			// 
			// dtpStart
			// 
			this.dtpStart.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpStart.Location = new System.Drawing.Point(400, 36);
			this.dtpStart.Name = "dtpStart";
			this.dtpStart.Size = new System.Drawing.Size(168, 20);
			this.dtpStart.TabIndex = 5;
			// 
			// lEnd
			// 
			this.lEnd.Location = new System.Drawing.Point(320, 68);
			this.lEnd.Name = "lEnd";
			this.lEnd.Size = new System.Drawing.Size(80, 20);
			this.lEnd.Text = "End:";
			// 
			// dtpEnd
			// 
			this.dtpEnd.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpEnd.Location = new System.Drawing.Point(400, 64);
			this.dtpEnd.Name = "dtpEnd";
			this.dtpEnd.Size = new System.Drawing.Size(168, 20);
			this.dtpEnd.TabIndex = 6;
			// 
			// lInterval
			// 
			this.lInterval.Location = new System.Drawing.Point(320, 96);
			this.lInterval.Name = "lInterval";
			this.lInterval.Size = new System.Drawing.Size(80, 20);
			this.lInterval.Text = "Interval:";
			// 
			// tbInterval
			// 
			this.tbInterval.Location = new System.Drawing.Point(400, 92);
			this.tbInterval.Name = "tbInterval";
			this.tbInterval.Size = new System.Drawing.Size(168, 20);
			this.tbInterval.TabIndex = 7;
			this.tbInterval.Text = "10";
			// 
			// lHours
			// 
			this.lHours.Location = new System.Drawing.Point(320, 124);
			this.lHours.Name = "lHours";
			this.lHours.Size = new System.Drawing.Size(80, 20);
			this.lHours.Text = "Hours:";
			// 
			// tbHours
			// 
			this.tbHours.Location = new System.Drawing.Point(400, 120);
			this.tbHours.Name = "tbHours";
			this.tbHours.Size = new System.Drawing.Size(168, 20);
			this.tbHours.TabIndex = 8;
			this.tbHours.Text = "24";
			// 
			// lGasType
			// 
			this.lGasType.Location = new System.Drawing.Point(320, 152);
			this.lGasType.Name = "lGasType";
			this.lGasType.Size = new System.Drawing.Size(80, 20);
			this.lGasType.Text = "Gas type:";
			// 
			// tbGasType
			// 
			this.tbGasType.Location = new System.Drawing.Point(400, 148);
			this.tbGasType.Name = "tbGasType";
			this.tbGasType.Size = new System.Drawing.Size(168, 20);
			this.tbGasType.TabIndex = 9;
			// 
			// bGetData
			// 
			this.bGetData.Location = new System.Drawing.Point(400, 192);
			this.bGetData.Name = "bGetData";
			this.bGetData.Size = new System.Drawing.Size(80, 23);
			this.bGetData.TabIndex = 10;
			this.bGetData.Text = "Get Data";
			this.bGetData.Click += new System.EventHandler(this.bGetData_Click);
			// 
			// bGetETS
			// 
			this.bGetETS.Location = new System.Drawing.Point(488, 192);
			this.bGetETS.Name = "bGetETS";
			this.bGetETS.Size = new System.Drawing.Size(80, 23);
			this.bGetETS.TabIndex = 11;
			this.bGetETS.Text = "Get ETS";
			this.bGetETS.Click += new System.EventHandler(this.bGetETS_Click);
			// 
			// lFile
			// 
			this.lFile.Location = new System.Drawing.Point(8, 24);
			this.lFile.Name = "lFile";
			this.lFile.Size = new System.Drawing.Size(72, 20);
			this.lFile.Text = "File:";
			// 
			// tbFile
			// 
			this.tbFile.Location = new System.Drawing.Point(80, 20);
			this.tbFile.Name = "tbFile";
			this.tbFile.Size = new System.Drawing.Size(384, 20);
			this.tbFile.TabIndex = 0;
			// 
			// bBrowse
			// 
			this.bBrowse.Location = new System.Drawing.Point(472, 19);
			this.bBrowse.Name = "bBrowse";
			this.bBrowse.Size = new System.Drawing.Size(80, 23);
			this.bBrowse.TabIndex = 1;
			this.bBrowse.Text = "Browse";
			this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// lTitle
			// 
			this.lTitle.Location = new System.Drawing.Point(8, 52);
			this.lTitle.Name = "lTitle";
			this.lTitle.Size = new System.Drawing.Size(72, 20);
			this.lTitle.Text = "Title:";
			// 
			// tbTitle
			// 
			this.tbTitle.Location = new System.Drawing.Point(80, 48);
			this.tbTitle.Name = "tbTitle";
			this.tbTitle.Size = new System.Drawing.Size(184, 20);
			this.tbTitle.TabIndex = 2;
			// 
			// lSender
			// 
			this.lSender.Location = new System.Drawing.Point(280, 52);
			this.lSender.Name = "lSender";
			this.lSender.Size = new System.Drawing.Size(72, 20);
			this.lSender.Text = "Sender:";
			// 
			// tbSender
			// 
			this.tbSender.Location = new System.Drawing.Point(352, 48);
			this.tbSender.Name = "tbSender";
			this.tbSender.Size = new System.Drawing.Size(200, 20);
			this.tbSender.TabIndex = 3;
			// 
			// lCategory
			// 
			this.lCategory.Location = new System.Drawing.Point(8, 80);
			this.lCategory.Name = "lCategory";
			this.lCategory.Size = new System.Drawing.Size(72, 20);
			this.lCategory.Text = "Category:";
			// 
			// tbCategory
			// 
			this.tbCategory.Location = new System.Drawing.Point(80, 76);
			this.tbCategory.Name = "tbCategory";
			this.tbCategory.Size = new System.Drawing.Size(184, 20);
			this.tbCategory.TabIndex = 4;
			// 
			// lAccess
			// 
			this.lAccess.Location = new System.Drawing.Point(280, 80);
			this.lAccess.Name = "lAccess";
			this.lAccess.Size = new System.Drawing.Size(72, 20);
			this.lAccess.Text = "Access:";
			// 
			// cbAccess
			// 
			this.cbAccess.Items.AddRange(new object[] {
			"Default"});
			this.cbAccess.Location = new System.Drawing.Point(352, 76);
			this.cbAccess.Name = "cbAccess";
			this.cbAccess.Size = new System.Drawing.Size(200, 21);
			this.cbAccess.TabIndex = 5;
			this.cbAccess.Text = "Default";
			// 
			// lMime
			// 
			this.lMime.Location = new System.Drawing.Point(8, 108);
			this.lMime.Name = "lMime";
			this.lMime.Size = new System.Drawing.Size(72, 20);
			this.lMime.Text = "MIME type:";
			// 
			// tbMime
			// 
			this.tbMime.Location = new System.Drawing.Point(80, 104);
			this.tbMime.Name = "tbMime";
			this.tbMime.Size = new System.Drawing.Size(184, 20);
			this.tbMime.TabIndex = 6;
			this.tbMime.Text = "application/pdf";
			// 
			// bSend
			// 
			this.bSend.Location = new System.Drawing.Point(472, 103);
			this.bSend.Name = "bSend";
			this.bSend.Size = new System.Drawing.Size(80, 23);
			this.bSend.TabIndex = 7;
			this.bSend.Text = "Send";
			this.bSend.Click += new System.EventHandler(this.bSend_Click);
			// 
			// gbSend
			// 
			this.gbSend.Controls.Add(this.lFile);
			this.gbSend.Controls.Add(this.tbFile);
			this.gbSend.Controls.Add(this.bBrowse);
			this.gbSend.Controls.Add(this.lTitle);
			this.gbSend.Controls.Add(this.tbTitle);
			this.gbSend.Controls.Add(this.lSender);
			this.gbSend.Controls.Add(this.tbSender);
			this.gbSend.Controls.Add(this.lCategory);
			this.gbSend.Controls.Add(this.tbCategory);
			this.gbSend.Controls.Add(this.lAccess);
			this.gbSend.Controls.Add(this.cbAccess);
			this.gbSend.Controls.Add(this.lMime);
			this.gbSend.Controls.Add(this.tbMime);
			this.gbSend.Controls.Add(this.bSend);
			this.gbSend.Location = new System.Drawing.Point(8, 228);
			this.gbSend.Name = "gbSend";
			this.gbSend.Size = new System.Drawing.Size(560, 136);
			this.gbSend.TabIndex = 12;
			this.gbSend.TabStop = false;
			this.gbSend.Text = "Send to Hub";
			// 
			// l_Status
			// 
			this.l_Status.Location = new System.Drawing.Point(8, 372);
			this.l_Status.Name = "l_Status";
			this.l_Status.Size = new System.Drawing.Size(560, 20);
			// 
			// MainFormUI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 400);
			this.Controls.Add(this.cbWell);
			this.Controls.Add(this.clbTraces);
			this.Controls.Add(this.rbDepth);
			this.Controls.Add(this.rbTime);
			this.Controls.Add(this.rbRopGas);
			this.Controls.Add(this.lStart);
			this.Controls.Add(this.dtpStart);
			this.Controls.Add(this.lEnd);
			this.Controls.Add(this.dtpEnd);
			this.Controls.Add(this.lInterval);
			this.Controls.Add(this.tbInterval);
			this.Controls.Add(this.lHours);
			this.Controls.Add(this.tbHours);
			this.Controls.Add(this.lGasType);
			this.Controls.Add(this.tbGasType);
			this.Controls.Add(this.bGetData);
			this.Controls.Add(this.bGetETS);
			this.Controls.Add(this.gbSend);
			this.Controls.Add(this.l_Status);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainFormUI";
			this.Text = "SendToHub5";
			this.Load += new System.EventHandler(this.MainFormUI_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormUI_FormClosing);
			this.gbSend.ResumeLayout(false);
			this.gbSend.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Loading

		/// <summary>
		/// A server with the well list CGI answers its status; a legacy server has no such CGI, and
		/// the call throws.
		/// </summary>
		private void MainFormUI_Load(object sender, EventArgs e)
		{
			try
			{
				// Only whether this throws matters; the returned status code is not used, and
				// exceptions other than WebException are not caught here.
				_tpc.Web.getStatusCode(Settings.Default.CGI_GetWellList);
				_loadInfo = new LoadEDRInfo();
			}
			catch (WebException wex)
			{
				log.Info("No well list CGI, using the legacy server calls", wex);
				_legacy = true;
				_loadInfo = new LoadEDRInfoLegacy();
			}
			// The full and current well events share one handler, so each replaces the combo box's
			// items.
			_loadInfo.WellDownloadFinishedEvent += loadInfo_WellDownloadFinished;
			_loadInfo.CurrentWellDownloadFinishedEvent += loadInfo_WellDownloadFinished;
			_loadInfo.TraceDownloadFinishedEvent += loadInfo_TraceDownloadFinished;
			// The handlers are attached before the downloads start, so a download that finishes at
			// once still reaches the form.
			_loadInfo.StartWellDownload();
			_loadInfo.StartTraceDownload();
		}

		/// <summary>
		/// Raised on a pool thread, so the list is filled on the form's thread.
		/// </summary>
		private void loadInfo_WellDownloadFinished(object sender, DownloadWellsEventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				if (e.Error != null)
				{
					l_Status.Text = "Error loading the wells: " + e.Error.Message;
					return;
				}
				// The old selection is put back after the refill, which finds it only if the new
				// list holds an item equal to it.
				object selected = cbWell.SelectedItem;
				cbWell.Items.Clear();
				cbWell.Items.AddRange(e.Wells.ToArray());
				cbWell.SelectedItem = selected;
			}));
		}

		private void loadInfo_TraceDownloadFinished(object sender, DownloadTraceEventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				if (e.Error != null)
				{
					l_Status.Text = "Error loading the traces: " + e.Error.Message;
					return;
				}
				// TRACES is replaced by the loader's list, so GetEDRData.Format reads the labels
				// of the latest download.
				TRACES = e.Traces;
				clbTraces.Items.Clear();
				foreach (EDRTrace trace in e.Traces)
				{
					clbTraces.Items.Add(trace, trace.Selected);
				}
				l_Status.Text = e.Metric ? "Units: metric" : "Units: imperial";
			}));
		}

		private void MainFormUI_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_loadInfo != null)
			{
				_loadInfo.StopWellDownload();
				_loadInfo.StopTraceDownload();
			}
		}

		#endregion

		#region Jobs

		/// <summary>
		/// The chosen well, or null after telling the user to choose one.
		/// </summary>
		private WellInfo getSelectedWell()
		{
			// The as cast gives null both when nothing is selected and when the item is not a
			// WellInfo.
			WellInfo well = cbWell.SelectedItem as WellInfo;
			if (well == null)
			{
				l_Status.Text = "Please select a well first.";
			}
			return well;
		}

		private void bGetData_Click(object sender, EventArgs e)
		{
			WellInfo well = getSelectedWell();
			if (well == null)
			{
				return;
			}
			// The checked trace IDs are joined with commas: IDs "1" and "7" give "1,7", and no
			// checked trace gives "".
			List<string> ids = new List<string>();
			foreach (EDRTrace trace in clbTraces.CheckedItems)
			{
				ids.Add(trace.traceID);
			}
			string traces = string.Join(",", ids.ToArray());

			SaveFileDialog dialog = new SaveFileDialog();
			if (dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			// Time is tested before ROP/Gas, and Depth is the fallback when neither is checked.
			Const.DataType dataType = rbTime.Checked ? Const.DataType.TIME : (rbRopGas.Checked ? Const.DataType.ROP_GAS : Const.DataType.DEPTH);

			Form getData;
			if (_legacy)
			{
				// The legacy form takes the hours text and gas type instead of an end time, and no
				// well.
				getData = new GetEDRData_Legacy(_tpc, dialog.FileName, dataType, dtpStart.Value, tbHours.Text, tbInterval.Text, traces, tbGasType.Text);
			}
			else
			{
				// The current form takes the well and both picker times, but not the hours or gas
				// type.
				getData = new GetEDRData(_tpc, well, dialog.FileName, dataType, dtpStart.Value, dtpEnd.Value, tbInterval.Text, traces);
			}
			getData.ShowDialog(this);
		}

		private void bGetETS_Click(object sender, EventArgs e)
		{
			WellInfo well = getSelectedWell();
			if (well == null)
			{
				return;
			}
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			// Date drops the time of day from both pickers, so the ETS job gets whole days.
			GetETS30 getETS = new GetETS30(dtpStart.Value.Date, dtpEnd.Value.Date, dialog.SelectedPath, well, _tpc);
			// ProgressUI starts the job in its Load, so the cancel link below is in place before
			// any work runs.
			ProgressUI progress = new ProgressUI(getETS);
			progress.UserCanceledEvent += getETS.UserCanceled;
			progress.ShowDialog(this);
		}

		private void bBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				tbFile.Text = dialog.FileName;
			}
		}

		private void bSend_Click(object sender, EventArgs e)
		{
			WellInfo well = getSelectedWell();
			if (well == null)
			{
				return;
			}
			SendDoc sendDoc;
			try
			{
				// The selected well supplies the start time and well ID sent with the document.
				sendDoc = new SendDoc(_tpc, tbFile.Text, tbSender.Text, cbAccess.Text, tbCategory.Text, tbTitle.Text, well.starttime, well.wellID, tbMime.Text);
			}
			catch (Exception)
			{
				// SendDoc has already shown the validation errors.
				return;
			}
			sendDoc.ShowDialog(this);
		}

		#endregion
	}
}
