/*
 * Describes one backed-up file as a data contract: name, size, hash, backup type and e-mail
 * notification settings. It also holds a list of the same type for the file's chunks, so a whole
 * file and its pieces share one shape. The constructor gives each string an empty value, the size
 * zero, the flag false and the chunk list a new empty list, so a fresh instance has no nulls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObbeZa.Class
{
    [DataContract(Name = "BackupFile")]
    public class CBackupFile
    {
        private string fFileName, fFileHash, fBackupType, fEmailAddress;
        private List<CBackupFile> fChunkList;
        private double fFileSize;
        private bool fBackupNotyfyeMail;

        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults hold only for
        /// objects built in code, not for deserialized ones.
        /// </summary>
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

        [DataMember]
        public string pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        [DataMember]
        public double pFileSize
        {
            get { return fFileSize; }
            set { fFileSize = value; }
        }

        [DataMember]
        public string pFileHash
        {
            get { return fFileHash; }
            set { fFileHash = value; }
        }

        /// <summary>
        /// Each chunk is itself a CBackupFile and may carry its own chunk list; nothing here limits
        /// the depth.
        /// </summary>
        [DataMember]
        public List<CBackupFile> pChunkList
        {
            get { return fChunkList; }
            set { fChunkList = value; }
        }

        [DataMember]
        public string pBackupType
        {
            get { return fBackupType; }
            set { fBackupType = value; }
        }

        [DataMember]
        public bool pBackupNotyfyeMail
        {
            get { return fBackupNotyfyeMail; }
            set { fBackupNotyfyeMail = value; }
        }

        [DataMember]
        public string pEmailAddress
        {
            get { return fEmailAddress; }
            set { fEmailAddress = value; }
        }
    }
}
