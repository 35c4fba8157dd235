/*
 * Holds a file's hash, name, size and its chunk names in one string. It has no data-contract
 * attributes, and each field starts null or zero.
 */
namespace ObbeZa.Class
{
    public class CStartBackupResponse
    {
        private string fFileHash;
        private string fFileChunksNames;
        private string fFileName;
        private long fFileSize;
    
        public string pFileHash
        {
            get { return fFileHash; }
            set { fFileHash = value; }
        }

        public string pFileChunksNames
        {
            get { return fFileChunksNames; }
            set { fFileChunksNames = value; }
        }

        public string pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }       

        /// <summary>
        /// Size is a long here, while CBackupFile stores size as a double.
        /// </summary>
        public long pFileSize
        {
            get { return fFileSize; }
            set { fFileSize = value; }
        }             
    }
}
