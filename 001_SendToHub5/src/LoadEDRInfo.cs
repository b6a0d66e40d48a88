/*
 * Fetches the trace list and the well list from a server through asynchronous CGI calls, turns
 * each XML reply into objects in the shared `_traces` or `_wells` list, and tells subscribers when
 * each request ends. A Start method sends the request and keeps the returned Guid, so the matching
 * Stop method can cancel it. The completion callback parses the reply only when it arrived without
 * error or cancellation, and always raises the finished event with any error attached. Parsing
 * traces also sets `_metric` from the first trace's unit. Listeners are started asynchronously,
 * one per subscribed delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Net;
using log4net;
using System.Reflection;
using Server.Interfaces;
using Server;
using SendToHub5.Interfaces;

namespace SendToHub5
{
    public class LoadEDRInfo : ILoadInfo
    {
        /// <summary>
        /// Logger named after this class; both parsers log failures here at Fatal level.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        // TPC Server Object
        private TpcServer _TPC;

        /// <summary>
        /// Handle returned by `callCgiAsync` for the latest well request. Starting again overwrites
        /// it, so StopWellDownload cancels only the most recent request.
        /// </summary>
        private Guid _wellDownloadGuid;
        /// <summary>
        /// Same handle for the latest trace request, used by StopTraceDownload.
        /// </summary>
        private Guid _traceDownloadGuid;

        // BB Events
        public event EventHandler<DownloadWellsEventArgs> WellDownloadFinishedEvent;
        /// <summary>
        /// Raised once per finished trace request, whether it parsed, failed or was cancelled.
        /// </summary>
        public event EventHandler<DownloadTraceEventArgs> TraceDownloadFinishedEvent;
        public event EventHandler<DownloadWellsEventArgs> CurrentWellDownloadFinishedEvent;

        /// <summary>
        /// False until a trace list has parsed, then derived by isMetric from the first trace. It
        /// travels with the traces in the event arguments.
        /// </summary>
        bool _metric;
        /// <summary>
        /// Holds `WellInfo` objects. Each well parse clears it and refills it.
        /// </summary>
        ArrayList _wells;
        /// <summary>
        /// Holds `EDRTrace` objects. Each trace parse clears it and refills it.
        /// </summary>
        ArrayList _traces;


        public bool Metric
        {
            get { return _metric; }
            set { _metric = value; }
        }
        /// <summary>
        /// The setter swaps the list object. Later parses clear and fill whichever list is set at
        /// that time.
        /// </summary>
        public ArrayList Wells 
        { 
            get { return _wells; } 
            set { _wells = value; } 
        }

        public ArrayList Traces 
        {
            get { return _traces; }
            set { _traces = value;}
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadEDRInfo()
        {
            _wells = new ArrayList();
            _traces = new ArrayList();
            _metric = false;

            // The server address comes from application settings. This single object serves both
            // downloads.
            _TPC = new TpcServer(Properties.Settings.Default.server);
        }

        #region Traces
        /// <summary>
        /// Starts BB to TPC request for a list of Traces
        /// </summary>
        public void StartTraceDownload()
        {
            // Returns at once. DownloadTracesCompleted runs when the reply arrives. The query
            // string is empty.
            _traceDownloadGuid = _TPC.Web.callCgiAsync(Properties.Settings.Default.CGI_GetTraces, "",
                DownloadTracesCompleted, null);
        }

        /// <summary>
        /// Event handler for the trace download request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DownloadTracesCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // On cancellation or error the list is left unparsed, but the finish event is still
            // raised so that listeners are not left waiting. A reply that fails to parse is
            // reported as the error.
            Exception error = e.Error;
            // `e.Result` is read only on this path, because reading it on a failed or cancelled
            // DownloadStringCompletedEventArgs throws.
            if (!e.Cancelled && e.Error == null)
            {
                error = ParseTraceXML(e.Result);
            }

            // Let the BB know we are finished
            OnTraceDownloadFinished(error);
        }

        /// <summary>
        /// Stop trace download
        /// </summary>
        public void StopTraceDownload()
        {
            // If the callback then fires with `Cancelled` set, parsing is skipped, but the finish
            // event is still raised.
            _TPC.Web.cancelCgiAsync(_traceDownloadGuid);
        }

        /// <summary>
        /// Public, so a caller can raise the finish event with its own error.
        /// </summary>
        public void OnTraceDownloadFinished(Exception error)
        {
            OnTraceDownloadFinished(TraceDownloadFinishedEvent, error);
        }

        /// <summary>
        /// Because the event is passed in as a parameter, the delegate reference is copied at call
        /// time. A listener that unsubscribes after the null check therefore cannot make the
        /// invocation fail.
        /// </summary>
        private void OnTraceDownloadFinished(EventHandler<DownloadTraceEventArgs> handler, Exception error)
        {
            if (handler != null)
            {
                // One arguments object is shared by every listener.
                DownloadTraceEventArgs args = new DownloadTraceEventArgs(_traces, _metric);
                args.Error = error;
                // A delegate's BeginInvoke accepts only a single target, so each listener in the
                // invocation list is started separately on a pool thread. This method returns
                // without waiting, and exceptions thrown by listeners do not come back here.
                foreach (EventHandler<DownloadTraceEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, args, null, null);
            }
        }

        /// <summary>
        /// Replaces the trace list with the reply's traces. Gives the parse error, or null.
        /// </summary>
        private Exception ParseTraceXML(string xml)
        {
            // This object is reused until a trace is accepted. If a trace element is rejected, its
            // values carry into the next element, and only the tags present there overwrite them.
            EDRTrace trace = new EDRTrace();
            try
            {
                // Cleared before reading, so after a parse error the list holds only the traces
                // accepted before the failure.
                _traces.Clear();
                using (var reader = new XmlTextReader(new StringReader(xml)))
                {
                    // With no resolver, external resources such as DTDs are not fetched.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Tags are matched by local name only, with no check of nesting. A
                                // `traceid` anywhere in the reply fills the current trace.
                                switch (reader.LocalName)
                                {
                                    case "trace":
                                        break;
                                    case "traceid":
                                        // ReadString returns the element's text and leaves the
                                        // reader on its closing tag, which the next Read skips.
                                        // For example, `<traceid>12</traceid>` gives "12".
                                        trace.traceID = reader.ReadString();
                                        break;
                                    case "name":
                                        trace.traceLabel = reader.ReadString();
                                        break;
                                    case "viewunit":
                                        trace.Units = reader.ReadString();
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                switch (reader.LocalName)
                                {
                                    case "trace":
                                        // A trace is accepted only when both its id and its label
                                        // are non-empty. Its unit may be empty.
                                        if (!trace.traceID.Equals("") && !trace.traceLabel.Equals(""))
                                        {
                                            _traces.Add(trace);
                                            trace = new EDRTrace();
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                        }
                    }
                }
                // This requires at least one trace. With an empty list, _traces[0] throws, and the
                // exception is logged and given back by the catch below.
                _metric = isMetric();
            }
            catch (Exception e)
            {
                // The error is returned instead of thrown, so the callback still raises the finish
                // event and passes the error along.
                log.Fatal("Error parsing trace XML", e);
                return e;
            }
            return null;
        }
        #endregion

        #region Wells

        /// <summary>
        /// Starts the BB to TPC request for a list of wells
        /// </summary>
        public void StartWellDownload()
        {
            // Works like StartTraceDownload. DownloadWellsCompleted handles the reply.
            _wellDownloadGuid = _TPC.Web.callCgiAsync(Properties.Settings.Default.CGI_GetWellList, "",
                DownloadWellsCompleted, null);
        }

        /// <summary>
        /// Event Handler for the Well List request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Events Argurments</param>
        public void DownloadWellsCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            Exception error = e.Error;
            // As with traces, `e.Result` is touched only after a successful, uncancelled call.
            if (!e.Cancelled && e.Error == null)
            {
                error = ParseWellXML(e.Result);
            }

            // Let event listeners know the load has finished
            OnWellDownloadFinished(error);
        }


        /// <summary>
        /// Stop the well download
        /// </summary>
        public void StopWellDownload()
        {
            _TPC.Web.cancelCgiAsync(_wellDownloadGuid);
        }

        public void OnWellDownloadFinished(Exception error)
        {
            OnWellDownloadFinished(WellDownloadFinishedEvent, error);
        }

        private void OnWellDownloadFinished(EventHandler<DownloadWellsEventArgs> handler, Exception error)
        {
            if (handler != null)
            {
                // Built from the Wells property, so a list assigned through the setter is the one
                // reported.
                DownloadWellsEventArgs args = new DownloadWellsEventArgs(Wells);
                args.Error = error;
                foreach (EventHandler<DownloadWellsEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, args, null, null);
            }
        }

        /// <summary>
        /// Replaces the well list with the reply's wells. Gives the parse error, or null.
        /// </summary>
        private Exception ParseWellXML(string xml)
        {
            try
            {
                Wells.Clear();
                // Same reuse rule as for traces: a rejected well's fields carry into the next
                // `well` element.
                WellInfo well = new WellInfo();
                using (var reader = new XmlTextReader(new StringReader(xml)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.LocalName)
                                {
                                    case "well":
                                        break;
                                    case "location":
                                        well.location = reader.ReadString();
                                        break;
                                    case "wellid":
                                        well.wellID = reader.ReadString();
                                        break;
                                    case "wellname":
                                        well.wellName = reader.ReadString();
                                        break;
                                    case "creationtime":
                                        well.creationTime = reader.ReadString();
                                        break;
                                    case "starttime":
                                        well.starttime = reader.ReadString();
                                        break;
                                    case "contractor":
                                        well.contractor = reader.ReadString();
                                        break;
                                    case "operator":
                                        well.wellOperator = reader.ReadString();
                                        break;
                                    case "endtime":
                                        // The element is matched, but its text is not read. The
                                        // following text node is ignored, so no end time is
                                        // stored.
                                        break;
                                    case "rignamenum":
                                        well.rigNum = reader.ReadString();
                                        break;
                                    case "guid":
                                        well.guid = reader.ReadString();
                                        break;
                                    case "apiwellnum":
                                        well.apiWellNum = reader.ReadString();
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                switch (reader.LocalName)
                                {
                                    case "well":
                                        // A well is kept only when both its id and its contractor
                                        // are non-empty. A well with no contractor is dropped.
                                        if (!well.wellID.Equals("") && !well.contractor.Equals(""))
                                        {
                                            Wells.Add(well);
                                            well = new WellInfo();
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Fatal("Error parsing well XML", e);
                return e;
            }
            return null;
        }
        #endregion

        public WellInfo GetCurrentWell()
        {
            throw new Exception("not implemented");
        }

        /// <summary>
        /// Only the first trace decides the flag. A unit of "ft_per_hr" gives false, and any other
        /// unit, including an empty one, gives true. An empty list throws here.
        /// </summary>
        private bool isMetric()
        {
            EDRTrace et = (EDRTrace)_traces[0];
            if (et.Units.Equals("ft_per_hr"))
            {
                //"X-feet" unit Set Metric to false
                return false;
            }
            else
                return true;
        }
    }
}
