/*
 * Contract for loading a server's well list with per-well details, and its trace list. Each load
 * has a start call, a stop call and a finished event that carries any error. Metric reports the
 * unit system found with the traces.
 */
using System;
using System.Collections;
using log4net;
using Microsoft.Win32;
using SendToHub5.UI;
using log4net.Appender;
using log4net.Layout;

namespace SendToHub5.Interfaces
{
    public interface ILoadInfo
    {
        event EventHandler<DownloadWellsEventArgs> WellDownloadFinishedEvent;
        event EventHandler<DownloadTraceEventArgs> TraceDownloadFinishedEvent;
        event EventHandler<DownloadWellsEventArgs> CurrentWellDownloadFinishedEvent;
        bool Metric { get; set; }
        ArrayList Wells { get; set; }
        ArrayList Traces { get; set; }

        void StartWellDownload();
        void StopWellDownload();        
        void StartTraceDownload();
        void StopTraceDownload();
        void OnWellDownloadFinished(Exception Error);
        void OnTraceDownloadFinished(Exception Error);
    }
}
