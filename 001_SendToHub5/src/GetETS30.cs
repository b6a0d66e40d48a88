/*
 * Downloads one ETS 3.0 tour sheet per day for a well from the data gateway CGI and saves each one
 * as an XML file named by its date. GetTours runs DownloadEtsFiles on the worker thread, reports
 * progress through OnUpdateStatus and ends with OnThreadFinished in every case. Each day's reply
 * is split on newlines. ValidateResults requires an OK status line and a parsable fifth line.
 * saveXmlFile writes that same fifth line to disk, asking the user first before it overwrites an
 * existing file.
 */
using System;
using System.IO;
using System.Xml;
using SendToHub5.UI;
using Server.Interfaces;

namespace SendToHub5
{
    public class GetETS30 : GetETS
    {
        /// <summary>
        /// Positions of the reply's newline-separated lines; only Status and XML are read, and the
        /// XML body is taken as a single line, so anything after the next newline is dropped.
        /// </summary>
        private enum GatewayResponse : int { Status=0, Content=1, Version=2, BlankLine=3, XML=4 };

        public GetETS30(DateTime StartDate, DateTime EndDate, string saveDir, WellInfo well, IServer tpc)
            : base(StartDate, EndDate, saveDir, well, tpc) { }

        public override void GetTours()
        {
            try
            {
                if (DownloadEtsFiles())
                {
                    log.Info("Retrieved tours through HTTP successfully");
                }
            }
            catch (Exception) when ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
            {
                // UserCanceled aborted the worker and reports the cancel.
            }
            catch (Exception e)
            {
                log.Error("Exception trying to retrieve ETS 3.0 tours", e);
                OnUpdateStatus("Error while trying to retrieve ETS 3.0 tours.\n" + Const.HelpdeskMsg);
            }
            finally
            {
                OnThreadFinished();
            }
        }

        protected override bool DownloadEtsFiles()
        {
            bool success = true;
            int totalRetrieved = 0;
            // Both ends are inclusive: a start and end two days apart give three requests, one per
            // calendar day.
            for (DateTime tdate = _StartDate; tdate <= _EndDate; tdate = tdate.AddDays(1))
            {
                try
                {
                    OnUpdateStatus("Attempting to retrieve ETS exports for " + tdate.ToString("yyyy-MM-dd"));
                    string retStr = TPC.Web.callCgi(Properties.Settings.Default.CGI_DataGateway, buildRequest(Well.guid, tdate), Properties.Settings.Default.WebTimeout);                   
                    
                    if (ValidateResults(retStr))
                    {                                                                        
                        saveXmlFile(retStr, SaveDir, tdate.ToString("yyyy-MM-dd"));                        
                        totalRetrieved++;
                    }
                    else
                    {
                        log.Info("Invalid return for ETS  " + tdate.ToString("yyyy-MM-dd") + ". Most likely none available:\n" + retStr);
                    }
                }
                catch (Exception ex)
                {
                    // A day that throws is logged and makes the whole run return false, but the
                    // loop goes on to the remaining days; a day with no valid export is logged
                    // only and does not count as a failure.
                    log.Error("Error retrieving ETS " + tdate.ToString("yyyy-MM-dd"), ex);
                    success = false;
                    continue;
                }
            }
            OnUpdateStatus("Retrieved " + totalRetrieved + " ETS export file(s)");

            return success;
        }

        private static string buildRequest(string GUID, DateTime Date)
        {
            return string.Format("?DATA_TYPE=TOUR_SHEET&QUERY=INDIVIDUAL&GUID={0}&DATE={1}&VERSION=1", GUID, Date.ToString("yyyy-MM-dd"));            
        }

        private static bool ValidateResults(string results)
        {
            bool isValid = false;
            try
            {
                string[] tokens = splitResult(results);
                // The split is on '\n' only, so a CRLF reply keeps the '\r' on the status line and
                // the comparison has to include it.
                if (tokens[(int)GatewayResponse.Status].Equals("OK Success\r"))
                {
                    isValid = true;                    
                }
                else
                {
                    isValid = false;
                }
                XmlDocument xmlDoc = new XmlDocument();
                // Throws when the reply has fewer than five lines or the fifth is not well-formed
                // XML; the catch turns either case into false, even after an OK status.
                xmlDoc.LoadXml(tokens[(int)GatewayResponse.XML]);
            }
            catch(Exception)
            {
                isValid = false;
            }

            return isValid;
        }

        private static string[] splitResult(string result)
        {
            return 
                result.Split(new char[] { '\n' });
        }

        private void saveXmlFile(string Data, string SaveDirectory, string FilenameFormat)
        {
            if (!Directory.Exists(SaveDirectory))
                Directory.CreateDirectory(SaveDirectory);
            // append .xml to the filename

            string savePath = Path.Combine(SaveDirectory, FilenameFormat + ".xml");
            
            OnUpdateStatus("Saving ETS to " + savePath);           

            string[] tokens = splitResult(Data);
            // When the user answers no, the day is skipped here, but the caller still counts it as
            // retrieved.
            if (File.Exists(savePath))
            {
                PromptUserYesNoUI prompt =
                    new PromptUserYesNoUI("File already Exists", "Do you want to save over the existing file?\n" + savePath);
                bool save = prompt.ShowPrompt();
                if (!save)
                {
                    log.Info("Skipping file " + savePath + " because it already exists and user clicked no");
                    return;
                }
                else
                    File.SetAttributes(savePath, FileAttributes.Normal);
            }

            // The attributes were reset to Normal above so that a read-only existing file can be
            // replaced; false means overwrite rather than append.
            using (StreamWriter sw = new StreamWriter(savePath, false))
            {
                sw.Write(tokens[(int)GatewayResponse.XML]);
            }

            File.SetAttributes(savePath, FileAttributes.Normal);
        }
    }
}
