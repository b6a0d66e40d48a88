/*
 * A small dialog that, as soon as it loads, uploads one document to a server mail queue on a
 * worker thread while a timer animates a progress bar. The constructor stores the send parameters
 * and validates them. If validation fails, it shows a message box and throws. The worker builds a
 * subject file from the form's values and a well-information CGI reply, then writes that file and
 * a timestamp `.ok` file to a temp directory. It sends the document and both files by FTP under
 * one time-based base name. The worker reports through `Invoke` calls to the UI thread and always
 * finishes with ThreadFinished. Cancel aborts the worker.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using log4net;
using Server;
using Server.Interfaces;

#endregion

namespace SendToHub5
{
	/// <summary>
	/// Send the well file to the TPC
	/// </summary>
	public class SendDoc : System.Windows.Forms.Form
	{
		/// <summary>
		/// Logger named after this class, used by the worker and the job-name lookup.
		/// </summary>
		public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label l_Status;
		private OpsUtilities.ColorProgressBar m_progress;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Timer progTimer;
		/// <summary>
		/// The worker that runs Send. It is created in startUpload and aborted by Cancel.
		/// </summary>
		private System.Threading.Thread sendFileThread;
		/// <summary>
		/// Delegate types used to move status updates and the finish step onto the UI thread.
		/// </summary>
		public delegate void DelegateUpdateStausText(string statusText);
		public delegate void DelegateThreadFinished();

		/// <summary>
		/// Created in the constructor. Send passes them to `Invoke` so that control changes run on
		/// the UI thread.
		/// </summary>
		public SendDoc.DelegateUpdateStausText m_DelegateUpdateStausText;
		public SendDoc.DelegateThreadFinished m_DelegateThreadFinished;
		
        // TPC Server Object
        private static IServer _TPC;
		/// <summary>
		/// Full local path of the document. The name-only part is kept separately in `_Filename`.
		/// </summary>
		private string _FilePathnName;
		private string _SenderName;
		private string _Access;
		private string _Category;
		private string _Title;
		private string _Filename;
		private string _StartTime;
		private string _WellID;
		private string _MIME;

		/// <summary>
		/// The file, title and sender name must be non-null, because validation calls methods on
		/// them. Access must also be non-null for buildSubjectFile.
		/// </summary>
		public SendDoc(IServer tpc, string file, string name, string access, string cat, 
			string title, string starttime, string wellID, string mime)
		{
			InitializeComponent();
            // This field is static, so the server from the most recently constructed dialog is the
            // one every instance uses, including the static getClipJobName.
            _TPC = tpc;
    
			_FilePathnName = file;
			_SenderName = name;
			_Access = access;
			_Category = cat;
			_Title = title;
			_StartTime = starttime;
			_WellID = wellID;
			_MIME = mime;
			// `_Filename` is derived once, here. Changing FilePath later does not update it.
			setFilename(file);
			m_DelegateUpdateStausText = new DelegateUpdateStausText(UpdateStausText);
			m_DelegateThreadFinished = new DelegateThreadFinished(ThreadFinished);
			// Validation runs after all fields are set. A failure shows its message box before the
			// constructor throws.
			if(!validateSenderInfo())
			{
				throw new Exception("invalid aguements");
			}
		}

		#region Designer Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendDoc));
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
			this.l_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.l_Status.Location = new System.Drawing.Point(16, 8);
			this.l_Status.Name = "l_Status";
			this.l_Status.Size = new System.Drawing.Size(0, 16);
			this.l_Status.TabIndex = 4;
			this.l_Status.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// m_progress
			// 
			this.m_progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_progress.BorderColor = System.Drawing.Color.Black;
			this.m_progress.FillStyle = OpsUtilities.ColorProgressBar.FillStyles.Solid;
			this.m_progress.FromColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(112)), ((System.Byte)(0))); //230, 112, 0
			this.m_progress.Location = new System.Drawing.Point(8, 48);
			this.m_progress.Maximum = 100;
			this.m_progress.Minimum = 0;
			this.m_progress.Name = "m_progress";
			this.m_progress.Size = new System.Drawing.Size(400, 24);
			this.m_progress.Step = 1;
			this.m_progress.TabIndex = 2;
			this.m_progress.ToColor = System.Drawing.Color.FromArgb(((System.Byte)(249)), ((System.Byte)(193)), ((System.Byte)(49))); //249, 193, 49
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
			// SendDoc
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(444, 144);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(446, 146);
			this.Name = "SendDoc";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sending Files";
			this.Load += new System.EventHandler(this.SendDoc_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion 

		#region Properties
		/// <summary>
		/// Sets the value of the m_FilePath member variable.
		/// </summary>
		public string FilePath
		{
			get{ return _FilePathnName; }
			// This changes the path used for the FTP upload, but not `_Filename`, which goes into
			// the subject file.
			set{_FilePathnName = value;}
		}

		/// <summary>
		/// Sets the value of the m_SenderName member variable.
		/// </summary>
		public string SenderName
		{
			get{ return _SenderName; }
			set{_SenderName = value;}
		}

		/// <summary>
		/// Sets the value of the m_Access member variable.
		/// </summary>
		public string Access
		{
			get{ return _Access; }
			set{_Access = value;}
		}

		/// <summary>
		/// Sets the value of the m_Category member variable.
		/// </summary>
		public string Category
		{
			get{ return _Category; }
			set{_Category = value;}
		}

		/// <summary>
		/// Sets the value of the m_Title member variable.
		/// </summary>
		public string Title
		{
			get{ return _Title; }
			set{_Title = value;}
		}

		/// <summary>
		/// Sets the value of the m_StartTime member variable.
		/// </summary>
		public string StartTime
		{
			get{ return _StartTime; }
			set{_StartTime = value;}
		}
		#endregion

		/// <summary>
		/// well.xml/EDR.xml only filename is required, the path can be removed, 
		/// the TPC will place in the expected place on the tpc
		/// </summary>
		/// <param name="filePath">full file path and name</param>
		public void setFilename(string filePath)
		{
			// If there is no backslash, -1 + 1 gives 0 and the whole string is kept. For example,
			// "C:\docs\well.xml" has its last backslash at index 7, so startPos is 8 and the
			// result is "well.xml". Forward slashes do not split the path.
			int startPos = filePath.LastIndexOf("\\") + 1;
			_Filename = filePath.Substring(startPos, filePath.Length - startPos );
		}

		/// <summary>
		/// Runs on the worker thread. The order is: status, subject text, temp name, write `.sub`,
		/// write `.ok`, then upload. If the subject cannot be built, no file is written.
		/// </summary>
		private void Send()
		{
			// `Invoke` blocks the worker until the UI thread has updated the label.
			m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Sending " + _FilePathnName + " to the TPC" });

			try
			{
				string subjectFile = "";
				buildSubjectFile(ref subjectFile);
				string tempFilename = "";
				// The name is "M_" plus the time of day as HHmmss, for example "M_093015". This
				// base name is shared by all three uploaded files.
				tempFilename = getTempFilename();  //tempfilename this will be on the scheduling computer
            
				//write the subject file
				FileStream subStrm = new FileStream(Const.TempDir + "\\" + tempFilename + ".sub", FileMode.Create, FileAccess.Write);
				StreamWriter writer = new StreamWriter(subStrm);
				writer.Write(subjectFile);
				writer.Close();
				subStrm.Close();

				//write the ok file
				string timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
				// The `.ok` content is eight date digits, an underscore, six time digits and the
				// suffix "S2H".
				timeStamp = timeStamp + "S2H";
				FileStream okStrm = new FileStream(Const.TempDir + "\\" + tempFilename + ".ok", FileMode.Create, FileAccess.Write);
				writer = new StreamWriter(okStrm);
				writer.Write(timeStamp);
				writer.Close();
				okStrm.Close();

				sendFilesToTPC(tempFilename);
				// Reached only when all three uploads have returned.
				m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "Finished sending the file." + "\nClick OK to finish." });
			}
			catch (UnauthorizedAccessException uae)
			{
				log.Error("Could not open file for reading, access denied.", uae);
				m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "You do not have premissions to open the file you are attempting to send." + "\n" + Const.HelpdeskMsg});
			}
			catch (WebException wex)
			{
				// A WebException with no FTP response, such as a timeout, a refused connection or a
				// failed well information call, logs its own message.
				log.Fatal("Error reported by FTP server." + "\n" + (wex.Response is FtpWebResponse ? ((FtpWebResponse)wex.Response).StatusDescription : wex.Message));
				m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "There was an error sending the file to the TPC." + "\n" + Const.HelpdeskMsg });
			}
			catch (Exception) when ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
			{
				// Cancel aborted the worker and has already set the status.
			}
			catch (Exception e)
			{
				log.Fatal("Problem sending file to the TPC", e);
				m_progress.Invoke(m_DelegateUpdateStausText, new object[] { "There was an error sending the file to the TPC." + "\n" + Const.HelpdeskMsg });
			}
			finally
			{
				// Runs after success, any handled error, or an abort, so the dialog always stops
				// animating and enables OK.
				this.Invoke(m_DelegateThreadFinished);
			}
		}

		/// <summary>
		/// Collects every failure into one message instead of stopping at the first. An empty path
		/// fails both the empty check and the existence check. A title such as "my doc" fails both
		/// the space check and the pattern check. With the ECMAScript option, `\w` is only ASCII
		/// letters, digits and underscore, so "Report_v1.2" passes and a title with accented
		/// letters fails.
		/// </summary>
		private bool validateSenderInfo()
		{
			string errorText = "";
			bool result = true;

			if (_FilePathnName.Equals(""))
			{
				errorText += "\t- No File specified. Please click on the 'Browse' button to select a file to send.\n";
				result = false;
			}

			if (!File.Exists(_FilePathnName))
			{
				errorText += "\t- The selected file does not exist. Please reselect the file.\n";
				result = false;
			}

			if (_Title.Equals(""))
			{
				errorText += "\t- No document title specified. Please Sepecifiy a title for the document you are sending.\n";
				result = false;
			}

			if (_Title.IndexOf(" ") != -1)
			{
				errorText += "\t- Currently, a document title can only be a single word with no spaces.\n";
				result = false;
			}

			if (!Regex.IsMatch((_Title), @"^[\w\.\-_]+$", RegexOptions.ECMAScript))
			{
				errorText += "\t- The Document Title can only contain alpha-numeric characters, periods, hyphens, and underscores but no spaces.\n";
				result = false;
			}

			if (!Regex.IsMatch((_SenderName), @"^[\w\.\-_]+$", RegexOptions.ECMAScript))
			{
				errorText += "\t- The senders name can only contain alpha-numeric characters, periods, hyphens, and underscores but no spaces\n";
				result = false;
			}

			if(!result)
			{
				MessageBox.Show("Please correct the following errors and try sending again.\n\n" + errorText, 
					"Validation Errors", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			return result;
		}

		/// <summary>
		/// Synchronous call with the timeout from settings. Any error is logged and swallowed, and
		/// "" is returned, which leaves a trailing space on the subject's first line.
		/// </summary>
		private static string getClipJobName(string starttime)
		{
			string jobname = ""; 
			try
			{
				// If there is no job name (ie simulation), CGI will return empty
				jobname = _TPC.Web.callCgi(Properties.Settings.Default.CGI_GetJobname, "?EFFTIME=" + starttime, Properties.Settings.Default.WebTimeout);
				jobname = jobname.Trim();
			}
			catch (Exception e)
			{
				log.Error("Error retrieving the wells Job Name.", e);
			}
			return jobname;
		}
        
		/// <summary>
		/// this will be in the subject field in the E-Mail that sent to HubII
		/// </summary>
		/// <param name="subjectFile"></param>
		private void buildSubjectFile(ref string subjectFile)
		{
			// With category "Ops" and job name "J1", the first line becomes "SUBJECT: PSIFILE Ops
			// J1".
			subjectFile = "SUBJECT: PSIFILE ";                  //**PSIFILE KEYWORD FOR PROCESSING**ORG_NAME = WITS;  
			subjectFile = subjectFile + _Category;              //this is the organization field in the comments in the PDF
			subjectFile = subjectFile + " ";
			subjectFile = subjectFile + getClipJobName(_StartTime);
			subjectFile = subjectFile + "\n";
            
			string subject = "";
            
			try
			{
				subject = _TPC.Web.callCgi(Properties.Settings.Default.CGI_SendToHub, "?W=" + _WellID, Properties.Settings.Default.WebTimeout);
				// The loop keeps elements 2 through Length-3, dropping two leading and two
				// trailing pieces. An 11-element reply keeps indexes 2 to 8, which is seven lines.
				// A reply with fewer than five pieces adds nothing.
				string[] arrSubject = subject.Split('\n');

				//ORG_NAME, WELL_NAME, LOCATION, OPERATOR, CONTRACTOR, RIG, and WELL_ID
				for (int i = 2; i < arrSubject.GetLength(0) - 2; i++)
				{
					subjectFile = subjectFile + arrSubject[i] + "\n";
				}

				// The access header is written only for a value other than "" or "Default".
				if(!_Access.Equals("") && !_Access.Equals("Default"))
				{
					subjectFile = subjectFile + "X-PSI-DOC-ACCESS: ";
					subjectFile = subjectFile + _Access;
					subjectFile = subjectFile + "\n";
				}

				subjectFile = subjectFile + "X-PSI-DOC-TITLE: ";
				subjectFile = subjectFile + _Title;
				subjectFile = subjectFile + "\n";
				subjectFile = subjectFile + "X-PSI-DOC-SENDER: ";
				subjectFile = subjectFile + _SenderName;
				subjectFile = subjectFile + "\n";
				subjectFile = subjectFile + "X-PSI-DOC-FILENAME: ";
				subjectFile = subjectFile + _Filename;
				subjectFile = subjectFile + "\n";
				subjectFile = subjectFile + "X-PSI-MIME-TYPE: ";
				subjectFile = subjectFile + _MIME;
				subjectFile = subjectFile + "\n";
			}
			catch (Exception e)
			{
				log.Error("Error retrieving the Well Information to create mail subject.", e);
				// Rethrown so that Send's handlers report the failure and no files are written.
				throw;
			}

		}

        /// <summary>
        /// Three uploads go in order to the settings' mail queue path: the document under the bare
        /// base name, then `.sub`, then `.ok`. Each one uses a new server object with the
        /// configured FTP credentials.
        /// </summary>
        private void sendFilesToTPC(string filename)
        {
            TpcServer tpcServer = new TpcServer(Properties.Settings.Default.server);
            tpcServer.Ftp.Username = Const.ftpUser;
            tpcServer.Ftp.Password = Const.ftpPassword;
            //send file with 'good' name to mail slot
            tpcServer.Ftp.SendFile(_FilePathnName, Properties.Settings.Default.ServerMailQ + filename, true);
            //send subject file with 'good' name to mail slot
            tpcServer.Ftp.SendFile(Const.TempDir + filename + ".sub", Properties.Settings.Default.ServerMailQ + filename + ".sub", true);
            //send ok file with 'good' name to mail slot
            tpcServer.Ftp.SendFile(Const.TempDir + filename + ".ok", Properties.Settings.Default.ServerMailQ + filename + ".ok", true);
        }

		private string getTempFilename()
		{
			string tempFilename = "M_" + DateTime.Now.ToString("HHmmss");  //this will be on the scheduling computer
			return tempFilename;
		}
        
		#region Event Handlers
		/// <summary>
		/// Start uploading the file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SendDoc_Load(object sender, System.EventArgs e)
		{
			// Sending starts as soon as the dialog is loaded, with no user action.
			startUpload();
		}

		/// <summary>
		/// Kill the thread sending the file/object
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bCancel_Click(object sender, System.EventArgs e)
		{
			// Abort raises a ThreadAbortException in Send. Its filtered catch skips logging, and
			// its finally still calls ThreadFinished.
			if (sendFileThread.IsAlive)
			{
				sendFileThread.Abort();
			}
			progTimer.Enabled = false;
			l_Status.Text = "Sending the file canceled by user.\n Click close to start over.";
			bCancel.Enabled = false;
			bOK.Text = "Close";
			bOK.Enabled = true;
		}

		/// <summary>
		/// Close the formclosed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#region Delegate Threads

		private void UpdateStausText(string statusText)
		{
			// An empty string leaves the label unchanged. Refresh repaints at once, without
			// waiting for the message loop.
			if (!statusText.Equals(""))
			{
				l_Status.Text = statusText;
				Refresh();
			}
		}
		
		#endregion

		#region Timer Code
		/// <summary>
		/// uotputs the ProgressBar Control Proprties. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Timer_ProgressBar(object sender, System.EventArgs e)
		{
			// With Step 1 and Maximum 100, the bar gains one unit per tick and jumps back to 0 on
			// reaching 100. It is an animation, not a measure of bytes sent.
			m_progress.PerformStep();
			if (m_progress.Value.Equals(m_progress.Maximum))
			{
				m_progress.Value = m_progress.Minimum;
			}
		}

		#endregion

		#endregion

		#region Thread Code

		private void startUpload()
		{
			try
			{
				// A new thread is a foreground thread by default, so a send still running keeps
				// the process alive.
				sendFileThread = new System.Threading.Thread(new ThreadStart(Send));
				sendFileThread.Start();
			}
			catch (Exception e)
			{
				throw e;
			}
			progTimer.Enabled = true;
			// The Tick handler is attached here instead of in the designer code. Ticks arrive on
			// the UI thread only after this method returns, so enabling first is harmless.
			progTimer.Tick += new EventHandler(Timer_ProgressBar);
		}

		private void ThreadFinished()
		{
			// Called through `Invoke` from the worker's finally block. It fills the bar and leaves
			// only OK usable.
			progTimer.Enabled = false;
			m_progress.Value = m_progress.Maximum;
			bOK.Enabled = true;
			bCancel.Enabled = false;
		}


		#endregion
	}
}
