/*
 * Carries one progress value from a worker to ProgressUI, which sets its 0 to 100 bar to it.
 */
using System;

namespace SendToHub5
{
    public class ProgressEventArgs : EventArgs
    {
        private int _progress;

        public ProgressEventArgs(int progress)
        {
            _progress = progress;
        }

        public int Progress
        {
            get { return _progress; }
        }
    }
}
