namespace AppFramework.Task
{
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// A BackgroundWorker whose DoWork can be stopped by aborting the thread that runs it.
    /// </summary>
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread _workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Recorded so that Abort can target the thread running the work.
            _workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true; //We must set Cancel property to true!
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
            finally
            {
                // The pool thread goes on to other work, which Abort must not reach.
                _workerThread = null;
            }
        }


        /// <summary>
        /// Does nothing when no work is running. Thread.Abort is supported only on .NET Framework.
        /// </summary>
        public void Abort()
        {
            if (_workerThread == null || !_workerThread.IsAlive)
            {
                return;
            }

            // The work may have ended since the check above.
            _workerThread?.Abort();
            _workerThread = null;
        }
    }
}
