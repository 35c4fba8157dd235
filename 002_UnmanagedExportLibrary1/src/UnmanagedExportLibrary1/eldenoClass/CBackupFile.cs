/*
 * Describes one backup file by its name, size, hash, backup type, notification flag and email
 * address. It also holds a list of CBackupFile entries for the file's chunks, so one type
 * describes both a whole file and its parts. The constructor sets every string to empty, the size
 * to zero, the flag to false and the chunk list to a new empty list, so callers such as
 * mReadBackupListFileNames can add chunks at once without a null check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnmanagedExportLibrary1.eldenoClass
{
    public class CBackupFile
    {
        private string fFileName;
        private double fFileSize;
        private string fFileHash;
        /// <summary>
        /// Each entry is a CBackupFile in its own right, but only its name and size are filled in
        /// by the shown code.
        /// </summary>
        private List<CBackupFile> fChunkList;
        private string fBackupType;
        private bool fBackupNotyfyeMail;
        private string fEmailAddress;


        public CBackupFile()
        {
            fFileName = string.Empty;
            fFileSize = 0;
            fFileHash = string.Empty;
            fChunkList = new List<CBackupFile>();
            fBackupType = string.Empty;
            fBackupNotyfyeMail = false;
            fEmailAddress = string.Empty;
        }

        [DataMemberAttribute()]
        public string pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        [DataMemberAttribute()]
        public double pFileSize
        {
            get { return fFileSize; }
            set { fFileSize = value; }
        }

        [DataMemberAttribute()]
        public string pFileHash
        {
            get { return fFileHash; }
            set { fFileHash = value; }
        }

        [DataMemberAttribute()]
        public List<CBackupFile> pChunkList
        {
            get { return fChunkList; }
            set { fChunkList = value; }
        }

        [DataMemberAttribute()]
        public string pBackupType
        {
            get { return fBackupType; }
            set { fBackupType = value; }
        }

        [DataMemberAttribute()]
        public bool pBackupNotyfyeMail
        {
            get { return fBackupNotyfyeMail; }
            set { fBackupNotyfyeMail = value; }
        }

        [DataMemberAttribute()]
        public string pEmailAddress
        {
            get { return fEmailAddress; }
            set { fEmailAddress = value; }
        }

    }
}
