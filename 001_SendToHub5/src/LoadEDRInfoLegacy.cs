/*
 * Loads well and trace lists from a server CGI in a line-based text format. A well download has
 * two phases: an async list request fills Wells with names and raises
 * CurrentWellDownloadFinishedEvent, then a worker thread fetches each well's details by position
 * and raises WellDownloadFinishedEvent. A trace download makes the same list request, fills Traces
 * and sets the metric flag before raising TraceDownloadFinishedEvent. Every event is delivered by
 * invoking each subscriber asynchronously, so handlers run off the calling thread.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using SendToHub5.Interfaces;
using Server;
using Server.Interfaces;

namespace SendToHub5
{
    public class LoadEDRInfoLegacy : ILoadInfo
    {
        private ArrayList _wells;
        private ArrayList _traces;
        private IServer _TPC;
        /// <summary>
        /// Tokens returned by callCgiAsync, kept so the Stop methods can cancel the matching
        /// pending request.
        /// </summary>
        private Guid _wellDownloadGuid;
        private Guid _traceDownloadGuid;
        private WebClient DownloadTraces;
        private WebClient DownloadWellNames;
        private WebClient DownloadWellInfoClient;
        /// <summary>
        /// Worker for the per-well detail phase; StopWellDownload joins it or aborts it.
        /// </summary>
        private Thread DownloadAllInfoThread;
        
        private bool _metric;
        public bool Metric
        {
            get { return _metric; }
            set { _metric = value; }
        }

        #region Events/Handlers

        public event EventHandler<DownloadWellsEventArgs> WellDownloadFinishedEvent;
        public event EventHandler<DownloadTraceEventArgs> TraceDownloadFinishedEvent;
        public event EventHandler<DownloadWellsEventArgs> CurrentWellDownloadFinishedEvent;
        #endregion

        public ArrayList Wells 
        {
            get { return _wells; }
            set { _wells = value; }
        }

        public ArrayList Traces
        {
            get { return _traces; }
            set { _traces = value; }
        }

        public LoadEDRInfoLegacy()
        {
            Wells = new ArrayList();
            Traces = new ArrayList();

            _TPC = new TpcServer(Properties.Settings.Default.server);
        }

        public void StartWellDownload()
        { 
            // Sends the same query as StartTraceDownload; each completion handler parses only its
            // own marked section of the reply.
            _wellDownloadGuid = _TPC.Web.callCgiAsync(Properties.Settings.Default.CGI_SendToHub, "?W=", DownloadWellNamesComplete, null);
        }

        void DownloadWellNamesComplete(object sender, DownloadStringCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                ParseWellNames(e.Result);
            }

            // The event is raised and the detail thread started even after an error or cancel;
            // Wells then still holds whatever an earlier download left in it, or nothing.
            OnDownloadWellnamesComplete(e.Error);
            DownloadAllWellInfo();
        }

        private void OnDownloadWellnamesComplete(Exception error)
        {
            OnDownloadWellnamesComplete(CurrentWellDownloadFinishedEvent, error);
        }
        private void OnDownloadWellnamesComplete(EventHandler<DownloadWellsEventArgs> handler, Exception error)
        {
            if (handler != null)
            {
                DownloadWellsEventArgs e = new DownloadWellsEventArgs(Wells);
                e.Error = error;

                // Each subscriber is started separately with BeginInvoke, so one slow handler does
                // not hold up the others or this thread; all of them share one args object.
                foreach (EventHandler<DownloadWellsEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, e, null, null);
            }
        }
           
        public void StopWellDownload()
        {
            _TPC.Web.cancelCgiAsync(_wellDownloadGuid);

            if(DownloadAllInfoThread != null && DownloadAllInfoThread.IsAlive)
            {
                // Gives the detail loop two seconds to finish its current request before aborting
                // it. An abort ends the thread without raising WellDownloadFinishedEvent, because
                // the abort exception is rethrown after the catch in DownloadWellInfo.
                if(!DownloadAllInfoThread.Join(2000))
                {
                    DownloadAllInfoThread.Abort();
                }
            }
        }

        public void OnWellDownloadFinished(Exception error)
        {
            OnWellDownloadFinished(WellDownloadFinishedEvent, error);
        }

        private void OnWellDownloadFinished(EventHandler<DownloadWellsEventArgs> handler, Exception error)
        {
            if (handler != null)
            {
                DownloadWellsEventArgs e = new DownloadWellsEventArgs(Wells);
                e.Error = error;

                foreach (EventHandler<DownloadWellsEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, e, null, null);
            }
        }

        private void ParseWellNames(string result)
        {
            string[] allLines = result.Split(new char[]{'\n'});
            bool found = false;
            // A line counts only when it exactly equals a marker; between the markers each line is
            // one well name, and list order fixes each well's number for the detail phase.
            Wells.Clear();

            for (int i = 0; i < allLines.Length; i++)
            {
                if(allLines[i].Equals("@1WELL LIST"))
                {
                    found = true;
                }
                else if(allLines[i].Equals("@1END WELL LIST"))
                {
                    found = false;
                }
                else if(found)
                {
                    WellInfo wellInfo = new WellInfo();
                    wellInfo.wellName = allLines[i];
                    Wells.Add(wellInfo);
                }
            }
        }

        private void DownloadAllWellInfo()
        {
            DownloadAllInfoThread = new Thread(DownloadWellInfo);
            DownloadAllInfoThread.Name = "DownloadAllInfoThread";
            DownloadAllInfoThread.Start();
        }

        private void DownloadWellInfo()
        {
            Exception e = null;

            try
            {
                // Wells are numbered from 1 by list position, so the third name is requested with
                // ?W=3 and its details are written to index 2.
                for (int i = 1; i <= _wells.Count; i++)
                {
                    string result = _TPC.Web.callCgi(Properties.Settings.Default.CGI_SendToHub, "?W=" + i,
                                              Properties.Settings.Default.WebTimeout);
                    ParseWellINfo(result, i);
                }
            }
            catch(Exception ex)
            {
                // The first failing request ends the loop; the remaining wells keep only their
                // names, and the error goes out with the finished event.
                e = ex;
            }

            OnWellDownloadFinished(e);
        }

        private void ParseWellINfo(string info, int wellnum)
        {
            // Splitting on both ':' and '\n' turns each KEY: value line into two tokens, and the
            // loop starts at 1, which skips the first line. For example, head then X-PSI-RIG: 12
            // gives the tokens head, X-PSI-RIG and " 12", and the rig becomes 12. A value that
            // holds its own ':' shifts every later pair, and a recognized key left last with no
            // value throws into the caller's catch.
            string[] allLines = info.Split(new char[] {':', '\n'});

            WellInfo currentWellInfo = (WellInfo)Wells[wellnum - 1];
            // wellID is the 1-based list position as text, not a value read from the reply.
            currentWellInfo.wellID = wellnum.ToString();
            for (int i = 1; i < allLines.GetLength(0); i += 2)
            {
                if(allLines[i].Equals("X-PSI-OPERATOR"))
                {
                    currentWellInfo.wellOperator = allLines[i + 1].Trim();
                }
                else if(allLines[i].Equals("X-PSI-CONTRACTOR"))
                {
                    currentWellInfo.contractor = allLines[i + 1].Trim();
                }
                else if(allLines[i].Equals("X-PSI-RIG"))
                {
                    currentWellInfo.rigNum = allLines[i + 1].Trim();
                }
                else if(allLines[i].Equals("X-PSI-UWI"))
                {
                    currentWellInfo.apiWellNum = allLines[i + 1].Trim();
                }
                else if(allLines[i].Equals("X-PSI-LSD"))
                {
                    currentWellInfo.location = allLines[i + 1].Trim();
                }
                else if (allLines[i].Equals("X-PSI-GUID"))
                {
                    currentWellInfo.guid = allLines[i + 1].Trim();
                }
                else if (allLines[i].Equals("X-PSI-CREATIONTIME"))
                {
                    currentWellInfo.creationTime = allLines[i + 1].Trim();
                }
                else if (allLines[i].Equals("X-PSI-EFFTIME"))
                    currentWellInfo.starttime = allLines[i + 1].Trim();
            }
        }

        // ----------------------------------- TRACES -------------------------------------- //

        public void StartTraceDownload()
        {
            _traceDownloadGuid = _TPC.Web.callCgiAsync(Properties.Settings.Default.CGI_SendToHub, "?W=", DownloadTracesCompleted, null);
        }

        private void DownloadTracesCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                ParseTraceList(e.Result);

                // Set only on success; after an error or cancel the event reports the previous
                // flag.
                _metric = isMetric(e.Result);
            }

            OnTraceDownloadFinished(e.Error);
        }

        public void StopTraceDownload()
        {
            _TPC.Web.cancelCgiAsync(_traceDownloadGuid);
        }

        public void OnTraceDownloadFinished(Exception error)
        {
            OnTraceDownloadFinished(TraceDownloadFinishedEvent, error);
        }

        private void OnTraceDownloadFinished(EventHandler<DownloadTraceEventArgs> handler, Exception error)
        {
            if(handler != null)
            {
                DownloadTraceEventArgs e = new DownloadTraceEventArgs(_traces, _metric);
                e.Error = error;
                
                foreach (EventHandler<DownloadTraceEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, e, null, null);
            }
        }

        private void ParseTraceList(string result)
        {
            string[] allLines = result.Split(new char[] { '\n' });
            bool found = false;
            Traces.Clear();

            for (int i = 0; i < allLines.Length; i++)
            {
                if (allLines[i].Equals("@2TRACE LIST"))
                {
                    found = true;
                }
                else if (allLines[i].Equals("@2END TRACE LIST"))
                {
                    found = false;
                }
                else if (found)
                {
                    // Each line needs at least one tab; the second column is passed to EDRTrace
                    // first and the first column second.
                    string[] curLine = allLines[i].Split(new char[] { '\t' });
                    EDRTrace edrTrace = new EDRTrace(curLine[1], curLine[0], false);                    
                    Traces.Add(edrTrace);
                }
            }
        }
        
        static bool isMetric(string result)
        {
            string[] allLines = result.Split(new char[] { '\n' });

            // Only a first line exactly equal to #METRIC:no gives false; any other first line,
            // including one ending in '\r', counts as metric.
            if (allLines[0].Equals("#METRIC:no"))
                return false;
            else
                return true;
        }
    }
}
