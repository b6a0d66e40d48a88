/*
 * Carries one status text from a worker to ProgressUI, which shows it in its status label.
 */
using System;

namespace SendToHub5
{
    public class StatusEventArgs : EventArgs
    {
        private string _status;

        public StatusEventArgs(string status)
        {
            _status = status;
        }

        public string Status
        {
            get { return _status; }
        }
    }
}
