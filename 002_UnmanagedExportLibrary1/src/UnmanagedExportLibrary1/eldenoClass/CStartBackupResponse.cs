/*
 * Holds a started backup's hash, its chunk names as one string, its file name and its size in a
 * long. CBackupProccess stores one in pStartBackupResponse.
 */
using System.Security.Cryptography;

namespace UnmanagedExportLibrary1.eldenoClass
{
    public class CStartBackupResponse
    {
        private string fFileHash;
        private string fFileChunksNames;
        private string fFileName;
        private long fFileSize;

        public string pFileHash { get { return fFileHash; } set { fFileHash = value; } }
        public string pFileChunksNames { get { return fFileChunksNames; } set { fFileChunksNames = value; } }
        public string pFileName { get { return fFileName; } set { fFileName = value; } }
        public long pFileSize { get { return fFileSize; } set { fFileSize = value; } }
    }
}
