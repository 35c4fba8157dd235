/*
 * Carries a file name, a byte array, an instance number and a registry key as a data contract;
 * with no constructor, each field starts as null or zero until set.
 */
using System.Runtime.Serialization;

namespace ObbeZa.Class
{
    [DataContract(Name="FileTransferRequest")]
    public class CFileTransferRequest
    {
        private string fFileName;
        private byte[] fData;
        private int fInstance;
        private string fRegistryKey;
    
        [DataMember]
        public string pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        /// <summary>
        /// The getter returns the stored array itself, so callers share it rather than get a copy.
        /// </summary>
        [DataMember]
        public byte[] pData
        {
            get { return fData; }
            set { fData = value; }
        }

        [DataMember]
        public int pInstance
        {
            get { return fInstance; }
            set { fInstance = value; }
        }

        [DataMember]
        public string pRegistryKey
        {
            get { return fRegistryKey; }
            set { fRegistryKey = value; }
        }        
    }
}
