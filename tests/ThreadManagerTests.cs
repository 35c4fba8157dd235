/*
 * Tests CThreadManager with scripted jobs. The base class builds jobs that each return a preset
 * sequence of states and records how often each job ran and how many jobs ran at once. One test
 * checks the concurrency limit and the retry counts. The other checks that a job running out of
 * retries cancels the jobs still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using ObbeZa.Class;
using Xunit;
using EnumState = ObbeZa.Class.CThread<string>.EnumState;

namespace Tests
{
    /// <summary>
    /// Each job reports the states it is given in turn (the last one over and over), after a short
    /// pause, and counts how often it ran and how many jobs ran at once.
    /// </summary>
    public abstract class ThreadManagerTestsBase
    {
        /// <summary>
        /// Counts runs per job code; the dictionary is also the lock object that guards
        /// fMostRunning.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> fRuns = new ConcurrentDictionary<string, int>();
        private int fRunning;
        protected int fMostRunning;

        protected CThread<string> mJob(string paramCode, int paramMaxRetries, params EnumState[] paramStates)
        {
            return new CThread<string>(paramCode, (paramConfirm, paramThreadCode, paramT) =>
            {
                // AddOrUpdate returns the new count, so the first run gives 1.
                int lRun = fRuns.AddOrUpdate(paramThreadCode, 1, (paramKey, paramOld) => paramOld + 1);
                int lRunning = Interlocked.Increment(ref fRunning);
                // The read, compare and write of Max is not atomic, so it is done under a lock.
                lock (fRuns)
                    fMostRunning = Math.Max(fMostRunning, lRunning);
                // The pause keeps jobs overlapping long enough for the peak count to reach the
                // manager's limit.
                Thread.Sleep(300);
                Interlocked.Decrement(ref fRunning);
                // Picks the state for this run, repeating the last one: with { Retry, Done }, run
                // 1 gets Retry and run 2 or later gets Done.
                paramConfirm(paramStates[Math.Min(lRun, paramStates.Length) - 1], paramThreadCode);
            }, paramCode, paramMaxRetries, ThreadPriority.Normal);
        }

        protected int mRuns(string paramCode)
        {
            int lRuns;
            return fRuns.TryGetValue(paramCode, out lRuns) ? lRuns : 0;
        }
    }

    public class ThreadManagerTests : ThreadManagerTestsBase
    {
        [Fact]
        public void BatchRunsWithinTheLimitAndRetries()
        {
            CThreadManager<string> lManager = new CThreadManager<string>(2);
            lManager.mAdd(mJob("always-retry", 2, EnumState.Retry));
            lManager.mAdd(mJob("retry-once", 3, EnumState.Retry, EnumState.Done));
            lManager.mAdd(mJob("done", 3, EnumState.Done));

            lManager.mWaitAll();

            Assert.Equal(2, fMostRunning);
            // A limit of 2 counts every run, so a job that always retries stops after two runs.
            Assert.Equal(2, mRuns("always-retry"));
            Assert.Equal(2, mRuns("retry-once"));
            Assert.Equal(1, mRuns("done"));
            Assert.Empty(lManager.pQueue);
            // The state stays true even though one job gave up, because cancel-on-failure is off
            // here.
            Assert.True(lManager.pThreadPoolState);
        }
    }

    public class ThreadManagerCancelTests : ThreadManagerTestsBase
    {
        [Fact]
        public void JobOutOfRetriesCancelsTheBatch()
        {
            // With only one slot, "never-run" waits behind the failing job and is cancelled before
            // it can start.
            CThreadManager<string> lManager = new CThreadManager<string>(1);
            lManager.pCancelAllThreadsIfFailsOne = true;
            lManager.mAdd(mJob("always-retry", 2, EnumState.Retry));
            lManager.mAdd(mJob("never-run", 2, EnumState.Done));

            lManager.mWaitAll();

            Assert.Equal(2, mRuns("always-retry"));
            Assert.Equal(0, mRuns("never-run"));
            Assert.Empty(lManager.pQueue);
            Assert.False(lManager.pThreadPoolState);
        }
    }
}
