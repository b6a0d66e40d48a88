using System;
using System.Collections;

namespace SendToHub5
{
    /// <summary>
    /// Carries the loader's live well list, and the error of a failed download.
    /// </summary>
    public class DownloadWellsEventArgs : EventArgs
    {
        private ArrayList _wells;
        private Exception _error;

        public DownloadWellsEventArgs(ArrayList wells)
        {
            _wells = wells;
        }

        public ArrayList Wells
        {
            get { return _wells; }
        }

        public Exception Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
