/*
 * Runs a queue of CThread jobs, letting at most a set number be in Processing at once. mAdd puts a
 * job in the queue and wires its completion callback to mConfirm. mWaitAll then polls every five
 * seconds under a lock on the queue: it counts the Processing jobs and starts pending ones through
 * mExecute until the queue is empty. While it runs, jobs leave the queue through mConfirm. Done
 * removes them. Retry marks them for another run, or after the last retry removes the job or, if
 * pCancelAllThreadsIfFailsOne is set, clears the queue and sets pThreadPoolState to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using ObbeZa.Properties;

namespace ObbeZa.Class
{
    public class CThreadManager<T>
    {
        //****************************  Class Vars *******************************//   
        private List<CThread<T>> fQueue;
        private int fNumberOfThreadExecute;
        /// <summary>
        /// When true, one job running out of retries empties the whole queue instead of dropping
        /// just that job.
        /// </summary>
        private bool fCancelAllThreadsIfFailsOne = false;
        private bool fThreadPoolState = true;
        //******************************* Methods *********************************//
        public void mAdd(CThread<T> paramThread)
        {
            // If pQueue was set to null, the job is silently not added.
            if (fQueue != null)
            {
                // The callback must be attached before the job runs, since the thread passes it to
                // the operation when it starts.
                paramThread.pConfirmFinishThreadDelegate = new CThread<T>.ConfirmFinishThreadDelegate(mConfirm);
                fQueue.Add(paramThread);
            }
        }

        public List<CThread<T>> pQueue
        {
            get { return fQueue; }
            set { fQueue = value; }
        }

        public bool pCancelAllThreadsIfFailsOne
        {
            get { return fCancelAllThreadsIfFailsOne; }
            set { fCancelAllThreadsIfFailsOne = value; }
        }

        public bool pThreadPoolState
        {
            get { return fThreadPoolState; }
            set { fThreadPoolState = value; }
        }
        
        //***********  Accion de iniciar la cola de multi threads  ***************//
        public CThreadManager(int paramNumberOfThreadExecute) 
        {
            fQueue = new List<CThread<T>>();
            fNumberOfThreadExecute = paramNumberOfThreadExecute;
            fThreadPoolState = true;
        }

        public void mWaitAll()
        {
            try
            {
                int oThreadCountExecute = 0;
                // Blocks the caller; the loop ends only when the queue has been emptied, so a job
                // that stays Processing keeps it polling.
                while (fQueue.Count > 0)
                {
                    // mConfirm takes the same lock, so counting and starting do not interleave
                    // with callbacks from worker threads.
                    lock (fQueue)
                    {
                        //*********** contar los Threads en ejecucion ************************** //
                        oThreadCountExecute = fQueue
                                                .FindAll(
                                                    delegate(CThread<T> x)
                                                    {
                                                        return x.pEnumState == CThread<T>.EnumState.Processing;
                                                    }
                                                    ).Count;
                        // ***** Correr las nuevas secuencias hasta completar la capacidad del Threadpool ***** // 
                        mExecute(fNumberOfThreadExecute - oThreadCountExecute,
                                    fQueue.FindIndex(delegate(CThread<T> x)
                                                        {
                                                            // && binds tighter than ||, so this matches any New
                                                            // job, or a Retry job that still has attempts left;
                                                            // -1 means nothing is pending.
                                                            return x.pEnumState == CThread<T>.EnumState.New ||
                                                                    x.pEnumState == CThread<T>.EnumState.Retry &&
                                                                    x.pRetrys < x.pMaxRetries;
                                                        })
                                    );
                    }
                    // The sleep sits outside the lock so workers can report through mConfirm
                    // meanwhile.
                    Thread.Sleep(5000); // Dormir por 5 segundos
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Eldeno®", "mListening : " + ex.Message, EventLogEntryType.Error);
            }
            // The queue is cleared even after a logged exception, so no job survives mWaitAll.
            fQueue.Clear();
        }

        /// <summary>
        /// Walks the queue from paramIndex while the index stays below fNumberOfThreadExecute and
        /// runs each New or Retry job it meets. With capacity 3, five jobs and the first pending at
        /// 1, positions 1 and 2 are checked and positions 3 and 4 wait. A paramIndex of -1 skips
        /// the loop.
        /// </summary>
        private void mExecute(int paramNumberOfThreadExecute, int paramIndex) 
        {         
            try
            {
                while (paramIndex >= 0 && paramIndex < fNumberOfThreadExecute)
                {
                    if (paramIndex < fQueue.Count)
                    {
                        if (fQueue[paramIndex].pEnumState == CThread<T>.EnumState.New || fQueue[paramIndex].pEnumState == CThread<T>.EnumState.Retry)
                        {
                            // State goes to Processing before mRun, so a failed start can set it
                            // back through mConfirm. That call runs on this thread while the lock
                            // is held, and because Monitor locks are re-entrant it does not
                            // deadlock.
                            fQueue[paramIndex].pEnumState = CThread<T>.EnumState.Processing;
                            fQueue[paramIndex].mRun();
                        }
                        paramIndex++;
                    }
                    else
                    {
                        // Past the end of the queue, jumping the index to the capacity ends the
                        // loop.
                        paramIndex = fNumberOfThreadExecute;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Eldeno®", "mExecute : " + ex.Message, EventLogEntryType.Error);
            }
        }
        
        private void mConfirm(CThread<T>.EnumState paramEnumState, string paramCode)
        {
            CThread<T> oMyThread;
            lock (fQueue)
            {
                try
                {
                    // Callbacks that arrive after the queue was emptied are ignored.
                    if (fQueue.Count > 0)
                    {
                        switch (paramEnumState)
                        {
                            case CThread<T>.EnumState.Done:
                                // Every job with this code is removed, so duplicate codes all go
                                // at once.
                                fQueue.RemoveAll(x => x.pCode == paramCode);                                
                                break;
                            case CThread<T>.EnumState.Retry:                                
                                // Find returns null for an unknown code; the next line then
                                // throws, and the catch below logs it.
                                oMyThread = fQueue.Find(x => x.pCode == paramCode);
                                // With pMaxRetries 2, the first failed mRun leaves pRetrys at 1
                                // and the job is marked Retry. A second failure makes it 2, and
                                // the job is dropped.
                                if (oMyThread.pRetrys < oMyThread.pMaxRetries)
                                {
                                    oMyThread.pEnumState = paramEnumState;
                                }
                                else
                                {

                                    if (fCancelAllThreadsIfFailsOne)
                                    {
                                        fThreadPoolState = false;
                                        fQueue.Clear();
                                    }
                                    else
                                    {
                                        fQueue.RemoveAll(x => x.pCode == paramCode);
                                    }
                                    paramEnumState = CThread<T>.EnumState.Cancel;
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("Eldeno®", "mConfirm : " + ex.Message, EventLogEntryType.Error);
                }
            }
        }
    }
}
