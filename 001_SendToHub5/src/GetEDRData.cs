/*
 * Fetches drilling trace data from a server CGI on a background thread, shows progress in a small
 * modal dialog, and writes the reply to disk as tab-separated text. The constructor copies its
 * arguments into static fields. Load builds the query string from them and starts both the worker
 * thread and a timer that animates the progress bar. The worker reports status and completion
 * through delegates passed to Invoke, so label and button changes run on the UI thread. Cancel
 * aborts the worker, and an abort-filtered catch stops the worker from overwriting the cancel
 * message.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OpsUtilities;
using Server.Interfaces;
using SendToHub5.Helper;
using SendToHub5.Properties;

namespace SendToHub5
{
	public class GetEDRData : Form
	{
		public delegate void DelegateUpdateStausText(string statusText);

		public delegate void DelegateThreadFinished();

		public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private IContainer components;

		private Label l_Status;

		private ColorProgressBar m_progress;

		private Button bOK;

		private Button bCancel;

		private Panel panel1;

		private System.Windows.Forms.Timer progTimer;

		private Thread getEDRdataThread;

		public DelegateUpdateStausText m_DelegateUpdateStausText;

		public DelegateThreadFinished m_DelegateThreadFinished;

		/// <summary>
		/// These request settings are static, so they hold the values from the most recently
		/// constructed dialog. Both the worker thread and the static getClipJobName read them.
		/// </summary>
		private static IServer _TPC;

		private static string _SAVEFILENAME;

		private static Const.DataType _DATATYPE;

		private static int _STARTDATE;

		private static int _ENDDATE;

		private static TimeSpan _TS;

		private static string _SAMPLEPER;

		private static string _TRACES;

		private static string _PARAMS;

		private static WellInfo _WELL;

		private static DateTime _DATE;

		public string SaveFilename
		{
			get
			{
				return _SAVEFILENAME;
			}
			set
			{
				_SAVEFILENAME = value;
			}
		}

		public GetEDRData(IServer tpc, WellInfo well, string saveFilename, Const.DataType dataType, DateTime startDate, DateTime endDate, string interval, string traces)
		{
			InitializeComponent();
			_TPC = tpc;
			_WELL = well;
			_SAVEFILENAME = saveFilename;
			_DATATYPE = dataType;
			// The original start DateTime is kept for the DATE and TIME lines of the file header,
			// and the Unix-time forms go into the query string.
			_DATE = startDate;
			_STARTDATE = Time.ConvertToUnixTime(startDate);
			_ENDDATE = Time.ConvertToUnixTime(endDate);
			// The span is sent as TP in seconds for time data; for example, 10:00 to 12:00 gives a
			// 2-hour span and TP=7200.
			_TS = endDate.Subtract(startDate);
			_SAMPLEPER = interval;
			_TRACES = traces;
			// The worker thread hands these delegates to Invoke so that UpdateStausText and
			// ThreadFinished run on the UI thread that owns the controls.
			this.m_DelegateUpdateStausText = new DelegateUpdateStausText(this.UpdateStausText);
			this.m_DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GetEDRData));
			this.l_Status = new Label();
			this.m_progress = new ColorProgressBar();
			this.bOK = new Button();
			this.bCancel = new Button();
			this.panel1 = new Panel();
			this.progTimer = new System.Windows.Forms.Timer(this.components);
			this.panel1.SuspendLayout();
			base.SuspendLayout();
			this.l_Status.AutoSize = true;
			this.l_Status.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.l_Status.Location = new Point(16, 8);
			this.l_Status.Name = "l_Status";
			this.l_Status.Size = new Size(0, 16);
			this.l_Status.TabIndex = 4;
			this.l_Status.TextAlign = ContentAlignment.MiddleCenter;
			this.m_progress.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.m_progress.BackColor = Color.WhiteSmoke;
			this.m_progress.BorderColor = Color.Black;
			this.m_progress.FillStyle = ColorProgressBar.FillStyles.Solid;
			this.m_progress.FromColor = Color.FromArgb(230, 112, 0);
			this.m_progress.Location = new Point(8, 48);
			this.m_progress.Maximum = 100;
			this.m_progress.Minimum = 0;
			this.m_progress.Name = "m_progress";
			this.m_progress.Size = new Size(400, 24);
			this.m_progress.Step = 1;
			this.m_progress.TabIndex = 2;
			this.m_progress.ToColor = Color.FromArgb(249, 193, 49);
			this.m_progress.Value = 0;
			this.bOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.bOK.BackColor = SystemColors.Control;
			this.bOK.Enabled = false;
			this.bOK.Location = new Point(256, 80);
			this.bOK.Name = "bOK";
			this.bOK.Size = new Size(75, 23);
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			this.bOK.UseVisualStyleBackColor = false;
			this.bOK.Click += new EventHandler(this.OnOkClick);
			this.bCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.bCancel.BackColor = SystemColors.Control;
			this.bCancel.Location = new Point(336, 80);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new Size(75, 23);
			this.bCancel.TabIndex = 1;
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = false;
			this.bCancel.Click += new EventHandler(this.OnCancelClick);
			this.panel1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			this.panel1.AutoSize = true;
			this.panel1.BackColor = Color.WhiteSmoke;
			this.panel1.BorderStyle = BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.l_Status);
			this.panel1.Controls.Add(this.m_progress);
			this.panel1.Controls.Add(this.bOK);
			this.panel1.Controls.Add(this.bCancel);
			this.panel1.Location = new Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(424, 109);
			this.panel1.TabIndex = 2;
			base.AutoScaleBaseSize = new Size(5, 13);
			this.AutoSize = true;
			this.BackColor = Color.WhiteSmoke;
			base.ClientSize = new Size(444, 144);
			base.ControlBox = false;
			base.Controls.Add(this.panel1);
			base.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.MinimumSize = new Size(446, 146);
			base.Name = "GetEDRData";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Retrieving Trace Data";
			base.Load += new EventHandler(this.GetEDRData_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			base.Close();
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			// getEDRdataThread is created in startDownload from the Load handler, so this handler
			// relies on Load having run. Abort raises a ThreadAbortException in the worker, which
			// the filtered catch there absorbs.
			if (this.getEDRdataThread.IsAlive)
			{
				this.getEDRdataThread.Abort();
			}
			this.progTimer.Enabled = false;
			this.l_Status.Text = "Download of EDR Data canceled by user.";
			this.bCancel.Enabled = false;
			this.bOK.Text = "Close";
			this.bOK.Enabled = true;
		}

		private void GetEDRData_Load(object sender, EventArgs e)
		{
			// Depth and ROP data share one query form with well id, start, end and DI interval.
			// Time data sends the start, the duration TP and the sample period SP. Any other data
			// type leaves _PARAMS unchanged.
			switch (_DATATYPE)
			{
			case Const.DataType.DEPTH:
			case Const.DataType.ROP_GAS:
				_PARAMS = Settings.Default.Param_DepthData + "&W=" + _WELL.wellID + "&ST=" + _STARTDATE
					+ "&ET=" + _ENDDATE + "&DI=" + _SAMPLEPER + "&TR=" + _TRACES;
				break;
			case Const.DataType.TIME:
				_PARAMS = Settings.Default.Param_TimeData + "&ST=" + _STARTDATE + "&TP=" + _TS.TotalSeconds
					+ "&SP=" + _SAMPLEPER + "&TR=" + _TRACES;
				break;
			}
			this.startDownload();
		}

		private void UpdateStausText(string statusText)
		{
			// An empty string is ignored, so a data type with no finish message leaves the
			// previous status showing. Refresh repaints right away rather than waiting for the
			// message loop.
			if (!statusText.Equals(""))
			{
				this.l_Status.Text = statusText;
				base.Refresh();
			}
		}

		private void Timer_ProgressBar(object sender, EventArgs e)
		{
			// Each tick steps by 1 and wraps at Maximum, giving an endless sweep. At 99 a step
			// reaches 100, and the bar resets to 0.
			this.m_progress.PerformStep();
			if (this.m_progress.Value.Equals(this.m_progress.Maximum))
			{
				this.m_progress.Value = this.m_progress.Minimum;
			}
		}

		private void startDownload()
		{
			this.getEDRdataThread = new Thread(new ThreadStart(this.GetDrillingData));
			this.getEDRdataThread.Name = "GetEDRData";
			this.getEDRdataThread.Start();
			this.progTimer.Enabled = true;
			// The handler is attached after the timer is enabled, but both run on the UI thread,
			// so no tick can fire before it is attached.
			this.progTimer.Tick += new EventHandler(this.Timer_ProgressBar);
		}

		private void ThreadFinished()
		{
			this.progTimer.Enabled = false;
			this.bOK.Enabled = true;
			this.bCancel.Enabled = false;
			this.m_progress.Value = this.m_progress.Maximum;
		}

		public void GetDrillingData()
		{
			try
			{
				this.m_progress.Invoke(this.m_DelegateUpdateStausText, new object[]
				{
					"Looking for Data ..."
				});
				string reply = _TPC.Web.callCgi(Settings.Default.CGI_GetData, _PARAMS, Settings.Default.WebTimeout);
				// A usable reply must start with FIRSTTIME. A non-empty reply shorter than nine
				// characters makes Substring throw, which the general catch reports as an error.
				if (!reply.Equals("") && reply.Substring(0, 9).Equals("FIRSTTIME"))
				{
					this.m_progress.Invoke(this.m_DelegateUpdateStausText, new object[]
					{
						"Formatting Data ..."
					});
					string formatted = this.Format(reply);
					StreamWriter streamWriter = new StreamWriter(_SAVEFILENAME, false);
					streamWriter.Write(formatted);
					streamWriter.Close();
					// Setting the attributes to Normal clears flags such as read-only on the
					// written file.
					System.IO.File.SetAttributes(_SAVEFILENAME, FileAttributes.Normal);
				}
				else
				{
					this.m_progress.Invoke(this.m_DelegateUpdateStausText, new object[]
					{
						"There is no data for that time period."
					});
					base.Invoke(this.m_DelegateThreadFinished);
					return;
				}
				string finishedText = "";
				switch (_DATATYPE)
				{
				case Const.DataType.DEPTH:
					finishedText = "Finished retrieving Depth Data";
					break;
				case Const.DataType.ROP_GAS:
					finishedText = "Finished retrieving ROP Data";
					break;
				case Const.DataType.TIME:
					finishedText = "Finished retrieving Time Data";
					break;
				}
				this.m_progress.Invoke(this.m_DelegateUpdateStausText, new object[]
				{
					finishedText
				});
				// ThreadFinished stops the timer, fills the bar, enables OK and disables Cancel.
				base.Invoke(this.m_DelegateThreadFinished);
			}
			catch (Exception) when ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
			{
				// Cancel aborted the worker and has already set the status.
			}
			catch (Exception e)
			{
				log.Error("Error retrieving drilling data", e);
				this.m_progress.Invoke(this.m_DelegateUpdateStausText, new object[]
				{
					"Error retrieving the EDR Data."
				});
				base.Invoke(this.m_DelegateThreadFinished);
			}
		}

		/// <summary>
		/// The reply is parsed line by line: FIRSTTIME and LASTTIME carry Unix seconds, the TIME
		/// line lists trace ids, and every other line is a sample. The result is the header, then
		/// the column line, then the rows.
		/// </summary>
		private string Format(string result)
		{
			DateTime firstTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			DateTime lastTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			string columnLine = "";
			string rows = "";
			string header = "";
			TimeSpan recordedSpan = TimeSpan.Zero;
			string[] lines = result.Split(new char[]
			{
				'\n'
			});
			for (int i = 0; i < lines.Length; i++)
			{
				if (!lines[i].Equals(""))
				{
					string[] fields = lines[i].Split(new char[]
					{
						','
					});
					if (fields[0].Equals("FIRSTTIME"))
					{
						firstTime = firstTime.AddSeconds(int.Parse(fields[1]));
					}
					else
					{
						if (fields[0].Equals("LASTTIME"))
						{
							lastTime = lastTime.AddSeconds(int.Parse(fields[1]));
							// The span uses whatever FIRSTTIME was parsed earlier; for example,
							// FIRSTTIME,3600 and LASTTIME,10800 give HOURS: 2.00.
							recordedSpan = lastTime.Subtract(firstTime);
						}
						else
						{
							if (fields[0].Equals("TIME"))
							{
								columnLine = "DATE\tTIME\t";
								for (int j = 1; j < fields.Length; j++)
								{
									// Each id is looked up in MainFormUI.TRACES to get its display
									// label. An id with no match adds no column label.
									for (int k = 0; k < MainFormUI.TRACES.Count; k++)
									{
										EDRTrace trace = (EDRTrace)MainFormUI.TRACES[k];
										if (trace.traceID.Equals(fields[j]))
										{
											columnLine += trace.traceLabel;
											columnLine += "\t";
											break;
										}
									}
								}
								columnLine += "\n";
							}
							else
							{
								// A sample such as "86400,12.345" becomes the local date and time
								// of 1970-01-02 00:00:00 UTC, followed by a tab and 12.35.
								int unixSeconds = int.Parse(fields[0]);
								DateTime sampleTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
								sampleTime = sampleTime.AddSeconds(unixSeconds);
								rows += sampleTime.ToLocalTime().ToString("yyyy-MM-dd");
								rows += "\t";
								rows += sampleTime.ToLocalTime().ToString("HH:mm:ss");
								for (int l = 1; l < fields.Length; l++)
								{
									rows += string.Format("\t{0:0.00}", double.Parse(fields[l]));
								}
								rows += "\n";
							}
						}
					}
				}
			}
			// ROP output gets no header block, only the column line and rows.
			if (_DATATYPE != Const.DataType.ROP_GAS)
			{
				string jobName = getClipJobName(_WELL.starttime);
				// The well name is used when the job-name lookup fails or returns nothing.
				if (string.IsNullOrEmpty(jobName))
				{
					jobName = _WELL.wellName;
				}
				header = "Jaldarel PENLESS Drilling Recorder\nWELL: " + jobName;
				header = header + "\nDATE: " + _DATE.ToString("yyyy-MMM-dd");
				header = header + "\nTIME: " + _DATE.ToString("HH:mm:ss");
				header += string.Format("\nHOURS: {0:0.00}", recordedSpan.TotalHours);
				if (_DATATYPE == Const.DataType.DEPTH)
				{
					header = header + "\nDEPTH PER SAMPLE: " + _SAMPLEPER + "\n\n";
				}
				else if (_DATATYPE == Const.DataType.TIME)
				{
					header = header + "\nSECONDS PER SAMPLE: " + _SAMPLEPER + "\n\n";
				}
				else
				{
					header = header + "\nMINUTES PER SAMPLE: " + _SAMPLEPER + "\n\n";
				}
			}
			return header + columnLine + rows;
		}

		private static string getClipJobName(string starttime)
		{
			string jobname = "";
			try
			{
				// Any exception is logged and the empty string is returned, which triggers the
				// caller's fallback to the well name.
				jobname = _TPC.Web.callCgi(Settings.Default.CGI_GetJobname, "?EFFTIME=" + starttime, Settings.Default.WebTimeout);
				jobname = jobname.Trim();
			}
			catch (Exception e)
			{
				log.Error("Error retrieving the wells Job Name.", e);
			}
			return jobname;
		}
	}
}
