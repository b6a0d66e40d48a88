/*
 * Contract for a startable, stoppable background job that reports status text, progress and
 * completion through events.
 */
using System;

namespace SendToHub5
{
    public interface IProgressListener
    {
        event EventHandler ThreadFinishedEvent;
        event EventHandler<StatusEventArgs> UpdateStatusEvent;
        event EventHandler<ProgressEventArgs> UpdateProgressEvent;
        void Start();
        void Stop();
    }
}
