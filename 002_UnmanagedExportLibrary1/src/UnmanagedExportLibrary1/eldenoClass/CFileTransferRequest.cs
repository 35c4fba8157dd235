/*
 * Carries one received file: its name, its raw bytes, an instance number and a registry key
 * string. mSetStream writes pData as pFileName inside a folder made from the backup path plus
 * pInstance.
 */
using System.Runtime.Serialization;

namespace UnmanagedExportLibrary1.eldenoClass
{
    public class CFileTransferRequest
    {
        string fFileName;
        byte[] fData;
        int fInstance;
        string fRegistryKey;


        [DataMemberAttribute()]
        public string pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        [DataMemberAttribute()]
        public byte[] pData
        {
            get { return fData; }
            set { fData = value; }
        }
        [DataMemberAttribute()]
        public int pInstance
        {
            get { return fInstance; }
            set { fInstance = value; }
        }
        [DataMemberAttribute()]
        public string pRegistryKey
        {
            get { return fRegistryKey; }
            set { fRegistryKey = value; }
        }

    }
}
