/*
 * Backs one file up through a client and server library and checks that it comes back whole. The
 * client hashes the file and splits it into chunk files beside it. A thread manager runs one
 * upload job per chunk, at most two at a time, and each job writes its chunk into the backup
 * folder under instance 1. After all jobs finish, the chunks stored there are joined and checked
 * against the first hash. The local chunks are then deleted, and the exit code reports the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObbeZa.Class;

namespace BackupExample
{
    /// <summary>
    /// Backs FILE up as the client and the server do it: the client hashes and splits it, one
    /// thread a chunk uploads it into the server's BACKUPFOLDER, and the server joins the chunks.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("BackupExample.exe FILE BACKUPFOLDER CHUNKS");
                // Exit code 2 means a usage error, 1 means failure and 0 means the file came back
                // whole.
                return 2;
            }
            CBackupProccess lProcess = new CBackupProccess();
            try
            {
                string lFileName = Path.GetFullPath(args[0]);
                // Ends in a separator because chunk names are bare file names that are joined to
                // it by plain concatenation.
                string lFolder = Path.GetDirectoryName(lFileName) + Path.DirectorySeparatorChar;
                string lHash = lProcess.mCheckFileHash(lFileName);
                List<CBackupFile> lChunks = lProcess.mSplitFile(lFileName, Convert.ToDouble(args[2]));

                // Runs at most two upload jobs at once.
                CThreadManager<CBackupFile> lManager = new CThreadManager<CBackupFile>(2);
                // When any chunk runs out of retries, the jobs still waiting are cancelled and
                // pThreadPoolState ends up false.
                lManager.pCancelAllThreadsIfFailsOne = true;
                foreach (CBackupFile lChunk in lChunks)
                {
                    // The 2 is the job's total run limit: a chunk that keeps failing is tried
                    // twice, then given up.
                    lManager.mAdd(new CThread<CBackupFile>(lChunk.pFileName, (paramConfirm, paramCode, paramChunk) =>
                    {
                        try
                        {
                            lProcess.mSetStream(new CFileTransferRequest { pFileName = paramChunk.pFileName, pInstance = 1,
                                                                           pData = File.ReadAllBytes(lFolder + paramChunk.pFileName) }, args[1]);
                            Console.WriteLine("stored {0} ({1} bytes)", paramChunk.pFileName, paramChunk.pFileSize);
                            paramConfirm(CThread<CBackupFile>.EnumState.Done, paramCode);
                        }
                        catch (Exception eException)
                        {
                            Console.WriteLine(eException.Message);
                            // Retry makes the manager run this same job again while runs remain.
                            paramConfirm(CThread<CBackupFile>.EnumState.Retry, paramCode);
                        }
                    }, lChunk, 2, ThreadPriority.Normal));
                }
                lManager.mWaitAll();

                // Must match where the uploads were written: the backup folder, then the instance
                // folder "1", then the original file name.
                string lStoredFileName = args[1] + "1" + Path.DirectorySeparatorChar + Path.GetFileName(lFileName);
                // The && skips the join when any upload failed, so an incomplete chunk set is
                // never joined.
                bool lWhole = lManager.pThreadPoolState && lProcess.mJoinFile(lStoredFileName, lHash);
                Console.WriteLine(lWhole ? "{0} came back whole" : "{0} did not come back whole", lStoredFileName);
                // Runs whether or not the join worked, so the local chunks never outlive the run.
                lProcess.mDeleteFiles(lChunks, lFolder);
                return lWhole ? 0 : 1;
            }
            catch (Exception eException)
            {
                Console.WriteLine(eException.Message);
                return 1;
            }
        }
    }
}
