/*
 * Downloads trace data from a server on a background thread and saves it to a chosen file, while a
 * progress dialog stays responsive. The constructor stores the request in static fields, and the
 * Load handler turns them into a CGI query string. startDownload then runs GetData on a worker
 * thread while a timer cycles the progress bar. GetData calls the CGI, parses its reply, fetches
 * the named file over FTP into the temp directory and moves it to the save path. It reports back
 * through the two delegates, which it runs on the UI thread via Invoke.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Server.Interfaces;
using log4net;
using System.Reflection;
using SendToHub5.Helper;

namespace SendToHub5
{
    /// <summary>
    /// Summary description for GetEDRData_Legacy.
    /// </summary>
    public class GetEDRData_Legacy : Form
    {
        public static readonly log4net.ILog log
              = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Delegate shapes used with Control.Invoke so the worker thread can update the label and
        /// finish the dialog on the UI thread.
        /// </summary>
        public delegate void DelegateUpdateStausText(string statusText);
        public delegate void DelegateThreadFinished();

        public DelegateUpdateStausText m_DelegateUpdateStausText;
        public DelegateThreadFinished m_DelegateThreadFinished;

        private System.ComponentModel.IContainer components;
        private Label l_Status;
        private OpsUtilities.ColorProgressBar m_progress;
        private Button bOK;
        private Button bCancel;
        private Panel panel1;
        private Timer progTimer;
        private System.Threading.Thread getEDRdataThread;

        /// <summary>
        /// Static, so every instance of the dialog shares them, and constructing another instance
        /// replaces the values the previous one will use.
        /// </summary>
        private static IServer _TPC;
        private static string _SAVEFILENAME;
        private static Const.DataType _DATATYPE;
        private static int _STARTDATE;
        private static int _NUMHRS;
        private static string _DEPTHINC;
        private static string _SAMPLEPER;
        private static string _TRACES;
        private static string _GASTYPE;
        private static string _PARAMS;

        #region Constructors

        /// <summary>
        /// Stores the request for GetEDRData_Load, which runs later. interval lands in _SAMPLEPER
        /// for TIME requests and in _DEPTHINC for every other type, and the Load handler reads only
        /// the matching one.
        /// </summary>
        public GetEDRData_Legacy(IServer tpc, string saveFilename, Const.DataType dataType, 
            DateTime startDate, string numHRS, string interval, string traces, string gasType)
        {
            InitializeComponent();

            _TPC = tpc;
            _SAVEFILENAME = saveFilename;
            _GASTYPE = gasType;
            _DATATYPE = dataType;
            // The start date is sent as the ST parameter and the Time.HrsToMin result as M in the
            // query string.
            _STARTDATE = Time.ConvertToUnixTime(startDate);
            _NUMHRS = Time.HrsToMin(numHRS, 0);

            if (_DATATYPE.Equals(Const.DataType.TIME))
            {
                _SAMPLEPER = interval;
            }
            else
            {
                _DEPTHINC = interval;
            }

            _TRACES = traces;

            m_DelegateUpdateStausText = new DelegateUpdateStausText(UpdateStausText);
            m_DelegateThreadFinished = new DelegateThreadFinished(ThreadFinished);

        }
        /// <summary>
        /// Same as the constructor above but without a gas type, so _GASTYPE keeps whatever value
        /// the static field already holds.
        /// </summary>
        public GetEDRData_Legacy(IServer tpc, string saveFilename, Const.DataType dataType, 
            DateTime startDate, string numHRS, string interval, string traces)
        {
            InitializeComponent();

            _TPC = tpc;
            _SAVEFILENAME = saveFilename;
            _DATATYPE = dataType;
            _STARTDATE = Time.ConvertToUnixTime(startDate);
            _NUMHRS = Time.HrsToMin(numHRS, 0);

            if (_DATATYPE.Equals(Const.DataType.TIME))
            {
                _SAMPLEPER = interval;
            }
            else
            {
                _DEPTHINC = interval;
            }

            _TRACES = traces;

            m_DelegateUpdateStausText = new DelegateUpdateStausText(UpdateStausText);
            m_DelegateThreadFinished = new DelegateThreadFinished(ThreadFinished);
        }
        #endregion

        #region Properties

        public string SaveFilename
        {
            get { return _SAVEFILENAME; }
            set { _SAVEFILENAME = value; }
        }

        #endregion
        /// <summary>
        /// The OK button starts disabled, and only ThreadFinished or a cancel enables it. progTimer
        /// gets no Interval here, so it ticks at the WinForms default of 100 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetEDRData_Legacy));
            this.l_Status = new System.Windows.Forms.Label();
            this.m_progress = new OpsUtilities.ColorProgressBar();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progTimer = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // l_Status
            // 
            this.l_Status.AutoSize = true;
            this.l_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.l_Status.Location = new System.Drawing.Point(16, 8);
            this.l_Status.Name = "l_Status";
            this.l_Status.Size = new System.Drawing.Size(0, 16);
            this.l_Status.TabIndex = 4;
            this.l_Status.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_progress
            // 
            this.m_progress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right));
            this.m_progress.BorderColor = System.Drawing.Color.Black;
            this.m_progress.FillStyle = OpsUtilities.ColorProgressBar.FillStyles.Default;
            this.m_progress.FromColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(112)))), ((int)(((byte)(0)))));
            this.m_progress.Location = new System.Drawing.Point(8, 48);
            this.m_progress.Maximum = 100;
            this.m_progress.Minimum = 0;
            this.m_progress.Name = "m_progress";
            this.m_progress.Size = new System.Drawing.Size(400, 24);
            this.m_progress.Step = 1;
            this.m_progress.TabIndex = 2;
            this.m_progress.ToColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(193)))), ((int)(((byte)(49)))));
            this.m_progress.Value = 0;
            // 
            // bOK
            // 
            this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOK.BackColor = System.Drawing.SystemColors.Control;
            this.bOK.Enabled = false;
            this.bOK.Location = new System.Drawing.Point(256, 80);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.TabIndex = 0;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = false;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.BackColor = System.Drawing.SystemColors.Control;
            this.bCancel.Location = new System.Drawing.Point(336, 80);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 1;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = false;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSize = true;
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
            // GetEDRData_Legacy
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(444, 144);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(446, 146);
            this.Name = "GetEDRData_Legacy";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Retrieving Trace Data";
            this.Load += new System.EventHandler(this.GetEDRData_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #region Events

        private void bOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside GetData, whose filtered catch swallows it so
        /// the status set here is not overwritten.
        /// </summary>
        private void bCancel_Click(object sender, System.EventArgs e)
        {
            if (getEDRdataThread.IsAlive)
            {
                getEDRdataThread.Abort();
            }
            progTimer.Enabled = false;
            l_Status.Text = "Download of EDR Data canceled by user.";
            bCancel.Enabled = false;
            bOK.Text = "Close";
            bOK.Enabled = true;
        }

        /// <summary>
        /// Builds the query string before starting the worker, because GetData reads _PARAMS and
        /// does not build it. A data type other than the three handled leaves _PARAMS as it was.
        /// </summary>
        private void GetEDRData_Load(object sender, System.EventArgs e)
        {
            switch (_DATATYPE)
            {
                case Const.DataType.DEPTH:
                    _PARAMS = "?T=depth&ST=" + _STARTDATE + "&M=" + _NUMHRS + "&DI=" + _DEPTHINC + "&TR=" + _TRACES + "&P=" + Properties.Settings.Default.ServerDataPath;
                    break;

                case Const.DataType.TIME:
                    _PARAMS = "?T=time&ST=" + _STARTDATE + "&M=" + _NUMHRS + "&SP=" + _SAMPLEPER + "&TR=" + _TRACES + "&P=" + Properties.Settings.Default.ServerDataPath;
                    break;

                case Const.DataType.ROP_GAS:
                    _PARAMS = "?T=rop&ST=" + _STARTDATE + "&M=" + _NUMHRS + "&DI=" + _DEPTHINC + "&GAS=" + _GASTYPE + "&P=" + Properties.Settings.Default.ServerDataPath;
                    break;
            }

            startDownload();
        }
        /// <summary>
        /// An empty string is ignored and the previous text stays. Refresh repaints at once, since
        /// the call arrives through Invoke from the worker.
        /// </summary>
        private void UpdateStausText(string statusText)
        {
            if (!statusText.Equals(""))
            {
                l_Status.Text = statusText;
                this.Refresh();
            }
        }
        /// <summary>
        /// Steps by 1 per tick and snaps back to Minimum on reaching Maximum, so the bar loops 0 to
        /// 100 as a busy indicator rather than measuring real progress.
        /// </summary>
        private void Timer_ProgressBar(object sender, System.EventArgs e)
        {
            m_progress.PerformStep();
            if (m_progress.Value.Equals(m_progress.Maximum))
            {
                m_progress.Value = m_progress.Minimum;
            }
        }

        #endregion

        /// <summary>
        /// The Tick handler is attached after the timer is enabled, and the worker is already
        /// running by then.
        /// </summary>
        private void startDownload()
        {
            getEDRdataThread = new System.Threading.Thread(new System.Threading.ThreadStart(GetData));
            getEDRdataThread.Name = "GetEDRData_Legacey";
            getEDRdataThread.Start();
            progTimer.Enabled = true;
            progTimer.Tick +=new System.EventHandler(Timer_ProgressBar);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. It leaves OK as the only way to close the dialog.
        /// </summary>
        private void ThreadFinished()
        {
            progTimer.Enabled = false;
            bOK.Enabled = true;
            bCancel.Enabled = false;
        }

        /// <summary>
        /// Resolves a file name from the server to a full path inside Const.TempDir, or throws. For
        /// example, with TempDir "C:\tmp\", the name "a.dat" gives "C:\tmp\a.dat", while "..\a.dat"
        /// resolves to "C:\a.dat" and is rejected. The directory itself, from an empty name, fails
        /// the length check.
        /// </summary>
        private static string GetTempFilePath(string name)
        {
            // The trailing separator makes the prefix test match whole directory names, so
            // "C:\tmpx\..." cannot pass as being under "C:\tmp".
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(Const.TempDir) ? "." : Const.TempDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Const.TempDir + name);
            if (fullPath.Length <= baseDir.Length || !fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Server returned an invalid file name: " + name);
            }
            return fullPath;
        }

        /// <summary>
        /// Runs on the worker thread, so every UI change goes through Invoke, which blocks until
        /// the UI thread has run it. Each exit path calls ThreadFinished, except the abort path,
        /// where Cancel has already reset the buttons.
        /// </summary>
        public void GetData()
        {
            string resultString = "";
            m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Looking for Data ..." });

            try
            {
                log.Info("getEDRData_Legacy url: " + _PARAMS);
                // The timeout grows with the length of the trace list. An 80-character _TRACES
                // string falls in the 51 to 100 band and gets 20000.
                int timeoutTime = 10000;
                if (_TRACES.Length <= 50)
                {
                    timeoutTime = 10000;
                }
                else if (_TRACES.Length > 50 && _TRACES.Length <= 100)
                {
                    timeoutTime = 20000;
                }
                else
                {
                    timeoutTime = 30000;
                }

                resultString = _TPC.Web.callCgi(Properties.Settings.Default.CGI_EDRData, _PARAMS, timeoutTime);
                // The reply is split on both ':' and newline. Only a result of exactly seven parts
                // is treated as a usable answer.
                string[] resultArray = resultString.Split(new char[] { ':', '\n' });

                m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Attempting to retrieve data for " + _SAVEFILENAME });
                if (resultArray.GetLength(0) == 7)
                {
                    // Part 4 must be the "#DONEFILE" marker. Parts 1 and 5 are file names relative
                    // to ServerDataPath.
                    if (resultArray[4].Equals("#DONEFILE"))
                    {
                        // Throws InvalidDataException for a name that would leave the temp
                        // directory, and the general catch below reports it.
                        string tempFile = GetTempFilePath(resultArray[1]);

                        _TPC.Ftp.GetFile(Properties.Settings.Default.ServerDataPath + resultArray[5], tempFile);

                        _TPC.Ftp.GetFile(Properties.Settings.Default.ServerDataPath + resultArray[1], tempFile);  //Get EDR Data

                        FileInfo resultFile = new System.IO.FileInfo(tempFile);
                        // An empty download means the server had nothing for the requested range,
                        // so the temp file is deleted instead of saved.
                        if (resultFile.Length == 0)
                        {
                            m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "There is no data for that Time period." });
                            resultFile.Delete();
                            Invoke(m_DelegateThreadFinished);
                            return;
                        }
                        else
                        {
                            // File.Move throws if _SAVEFILENAME already exists, and that failure
                            // surfaces through the general catch as an error status.
                            System.IO.File.Move(tempFile, _SAVEFILENAME);
                            string line = "";
                            switch (_DATATYPE)
                            {
                                case Const.DataType.DEPTH:
                                    line = "Finished retrieving Depth Data.";
                                    break;

                                case Const.DataType.ROP_GAS:
                                    line = "Finished retrieving ROP Data.";
                                    break;
                                case Const.DataType.TIME:
                                    line = "Finished retrieving Time Data.";
                                    break;
                            }

                            m_progress.Invoke(m_DelegateUpdateStausText, new object[] { line });
                            Invoke(m_DelegateThreadFinished);
                        }
                    }
                    else
                    {
                        m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Couldn't ftp over the file " + resultArray[1] });
                        Invoke(m_DelegateThreadFinished);
                        return;
                    }
                }
                else
                {
                    m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Couldn't find any Data" });
                    Invoke(m_DelegateThreadFinished);
                    return;
                }
            }
            catch (Exception) when ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
            {
                // Cancel aborted the worker and has already set the status.
            }
            catch (Exception ex)
            {
                // Any failure other than an abort is logged with its exception and shown as a
                // generic error, then the dialog is finished so OK can close it.
                log.Error("Error retrieving legacy EDR data", ex);
                m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Error retrieving the EDR Data." });
                Invoke(m_DelegateThreadFinished);
            }
        }
    }
}
