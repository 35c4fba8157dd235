/*
 * A data-contract item pairing a data type name with an XML payload string. Both start as empty
 * strings.
 */
using System;
using System.Runtime.Serialization;

namespace ObbeZa.Class
{
    /// <summary>
    /// The contract name is "PendingInfoDetail", and only the two [DataMember] properties go on the
    /// wire, under the names pDataType and pXMLData.
    /// </summary>
    [DataContract(Name = "PendingInfoDetail")]
    public class CPendingInfoDetail
    {
        #region Atributs

        private String fDataType;
        private String fXMLData;

        #endregion

        #region Default builder

        public CPendingInfoDetail()
        {
            fDataType = String.Empty;
            fXMLData = String.Empty;
        }

        #endregion

        #region Properties

        [DataMember]
        public String pDataType
        {
            get { return fDataType; }
            set { fDataType = value; }
        }

        [DataMember]
        public String pXMLData
        {
            get { return fXMLData; }
            set { fXMLData = value; }
        }
        #endregion
    }
}
