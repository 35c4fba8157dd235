/*
 * Describes a pending transaction as a data contract: an instance number, a transaction id and
 * type, a chunk size, a registry key and a list of CPendingInfoDetail entries. Only the strings
 * and the list get defaults, so an instance built in code serializes those without nulls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObbeZa.Class
{
    [DataContract(Name = "PendingInfo")]
    public class CPendingInfo
    {
        private int fInstance;
        private long fIdTransaction;                
        private string fTransactionType;
        private List<CPendingInfoDetail> fPendingInfoDetailList;
        private double fChunkSize;
        private string fRegistryKey;

        /// <summary>
        /// fInstance, fIdTransaction and fChunkSize are not set here and stay zero until assigned.
        /// </summary>
        public CPendingInfo() 
        {
            fTransactionType = string.Empty;                                            
            fPendingInfoDetailList = new List<CPendingInfoDetail>();            
            fRegistryKey = string.Empty;
        }

        [DataMember]
        public int pInstance
        {
            get { return fInstance; }
            set { fInstance = value; }
        }

        [DataMember]
        public long pIdTransaction
        {
            get { return fIdTransaction; }
            set { fIdTransaction = value; }
        }

        [DataMember]
        public string pTransactionType
        {
            get { return fTransactionType; }
            set { fTransactionType = value; }
        }

        [DataMember]
        public double pChunkSize
        {
            get { return fChunkSize; }
            set { fChunkSize = value; }
        }

        /// <summary>
        /// The setter replaces the list as a whole; assigning null leaves this property null
        /// despite the constructor's default.
        /// </summary>
        [DataMember]
        public List<CPendingInfoDetail> pPendingInfoDetailList
        {
            get { return fPendingInfoDetailList; }
            set { fPendingInfoDetailList = value; }
        }

        [DataMember]
        public string pRegistryKey
        {
            get { return fRegistryKey; }
            set { fRegistryKey = value; }
        }        
    }
}
