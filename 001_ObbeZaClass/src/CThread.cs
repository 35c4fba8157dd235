/*
 * Runs one job of type T on its own named thread with a set priority, and tracks a state and an
 * attempt count that a manager reads and writes. The constructor stores the job delegate and
 * payload and builds an unstarted Thread. Each mRun counts an attempt, builds a fresh Thread if
 * the current one was already started, and starts it. The thread calls the ExecuteOperation
 * delegate with the completion callback, the code and the payload, so the job can report its
 * outcome. Errors are written to the Windows event log instead of being thrown.
 */
using System;
using System.Threading;
using System.Diagnostics;
using ObbeZa.Properties;
using ThreadState = System.Threading.ThreadState;

namespace ObbeZa.Class
{
    public class CThread<T>
    {
        /// <summary>
        /// New means never run and Processing means started by the manager. Retry marks a failed
        /// attempt that may run again, and Done and Cancel are outcomes the manager acts on.
        /// </summary>
        public enum EnumState
        {
            Processing,
            New,
            Done,
            Cancel,
            Retry
        }

        public delegate void ConfirmFinishThreadDelegate(EnumState paramEnumState, string paramCode);
        /// <summary>
        /// The operation gets the callback and its own code so it can report back under the same
        /// key the manager looks it up by.
        /// </summary>
        public delegate void ExecuteOperation(ConfirmFinishThreadDelegate paramConfirmFinishThreadDelegate, string paramCodeThread, T paramT);
        //****************************  Class Delegates ****************************//
        private ExecuteOperation fExecuteOperation;
        private ConfirmFinishThreadDelegate fConfirmFinishThreadDelegate;
        //****************************  Class Vars *******************************//
        private T fT;                                
        private EnumState fEnumState;
        private string fCode;
        /// <summary>
        /// This default is overwritten by the constructor's paramMaxRetries.
        /// </summary>
        private int fMaxRetries = 2;
        /// <summary>
        /// Counts calls to mRun; it is raised before the start, so after the first attempt it is 1.
        /// </summary>
        private int fRetrys;
        private ThreadPriority fThreadPriority;
        private Thread fThread;

        //****************************  Class Get/Set Vars *******************************//

        public ConfirmFinishThreadDelegate pConfirmFinishThreadDelegate
        {
            get { return fConfirmFinishThreadDelegate; }
            set { fConfirmFinishThreadDelegate = value; }
        }

        private Thread oThread
        {
            get { return this.fThread; }
            set { this.fThread = value; }
        }

        public int pMaxRetries
        {
            get { return fMaxRetries; }
            set { this.fMaxRetries = value; }
        }

        public int pRetrys
        {
            get { return fRetrys; }
            set { this.fRetrys = value; }
        }

        public string pCode
        {
            get { return this.fCode; }
            set { this.fCode = value; }
        }

        public EnumState pEnumState
        {
            get { return this.fEnumState; }
            set { this.fEnumState = value; }
        }

        public T PT
        {
            get { return fT; }
            set { this.fT = value; }
        }        
        //****************************  Class Methodes *******************************//
        public CThread(string paramThreadName, ExecuteOperation paramThreadStart, T paramMyClass, int paramMaxRetries, ThreadPriority paramThreadPriority)            
        {
            try
            {
                fT = paramMyClass;                         
                fExecuteOperation = paramThreadStart;
                fCode = paramThreadName;
                fEnumState = EnumState.New;
                fRetrys = 0;   
                fMaxRetries = paramMaxRetries;
                fThreadPriority = paramThreadPriority;
                // The first Thread is built now so that the first mRun can start it without
                // rebuilding.
                mGenerateInstance();

            }
            catch (Exception ex)
            {
                // A failure here is only logged; the object is returned in whatever state it
                // reached.
                EventLog.WriteEntry("Eldeno®", "CThread : " + ex.Message, EventLogEntryType.Error);
            }
        }
        private void mGenerateInstance()
        {
            try
            {                
                // The lambda reads the fields when the thread runs, not when it is built, so a
                // callback set later (as CThreadManager.mAdd does) is still passed in.
                oThread = new Thread(() => fExecuteOperation(fConfirmFinishThreadDelegate, fCode, fT));
                oThread.Name = fCode;
                oThread.Priority = fThreadPriority;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Eldeno®", "mGenerateInstance : " + ex.Message, EventLogEntryType.Error);
            }
        }

        public void mRun()
        {
            try
            {
                fRetrys++;
                // A .NET Thread can be started only once; any state other than Unstarted (for
                // example Stopped after a finished run) needs a new Thread before starting again.
                if (!(oThread.ThreadState == ThreadState.Unstarted))
                {
                    mGenerateInstance();
                }
                this.oThread.Start();
            }
            catch (Exception ex)
            {
                // A failed start is reported to the manager as Retry, which runs the job again
                // while retries are left and drops it after the last.
                if (fRetrys < fMaxRetries)
                    fEnumState = EnumState.Retry;
                else
                    fEnumState = EnumState.Cancel;
                EventLog.WriteEntry("Eldeno®", "mRun : Thread name " + this.fCode + "  " + ex.Message, EventLogEntryType.Error);
                // The callback runs on the caller's thread, and the manager's handler may then
                // overwrite the state just chosen or remove this job.
                if (fConfirmFinishThreadDelegate != null)
                    fConfirmFinishThreadDelegate(EnumState.Retry, fCode);
            }
        }
        /// <summary>
        /// Maps a ThreadState to its name. Combined flag values such as Background with
        /// WaitSleepJoin match no case and give an empty string.
        /// </summary>
        private string mState(ThreadState paramThreadState)
        {
            string oThreadState = string.Empty;
            switch (paramThreadState)
            {
                case ThreadState.AbortRequested:
                    oThreadState = "AbortRequested";
                    break;
                case ThreadState.Aborted:
                    oThreadState = "Aborted";
                    break;
                case ThreadState.Background:
                    oThreadState = "Background";
                    break;            
                case ThreadState.Running:
                    oThreadState = "Running";
                    break;
                case ThreadState.StopRequested:
                    oThreadState = "StopRequested";
                    break;
                case ThreadState.Stopped:
                    oThreadState = "Stopped";
                    break;
                case ThreadState.SuspendRequested:
                    oThreadState = "SuspendRequested";
                    break;
                case ThreadState.Suspended:
                    oThreadState = "Suspended";
                    break;
                case ThreadState.Unstarted:
                    oThreadState = "Unstarted";
                    break;
                case ThreadState.WaitSleepJoin:
                    oThreadState = "WaitSleepJoin";
                    break;
            }
            return oThreadState;
        }
    }
}
