using System;
using System.Collections;

namespace SendToHub5
{
    /// <summary>
    /// Carries the loader's trace list, its units, and the error of a failed download.
    /// </summary>
    public class DownloadTraceEventArgs : EventArgs
    {
        private ArrayList _traces;
        private bool _metric;
        private Exception _error;

        public DownloadTraceEventArgs(ArrayList traces, bool metric)
        {
            _traces = traces;
            _metric = metric;
        }

        public ArrayList Traces
        {
            get { return _traces; }
        }

        public bool Metric
        {
            get { return _metric; }
        }

        public Exception Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
