/*
 * Carries the values read from one backup request XML (instance, email address, user, notify flag,
 * backup type and file name). CBackupProccess.mGetXMLInformation fills it in.
 */
using System;

namespace ObbeZa.Class
{
    public class CBackupFields
    {
        #region Atributs
        
        private String fInstance;
        private String fEmailAddress;
        private String fUser;
        private Boolean fBackupNotifyeMail;
        private String fBackupType;
        private String fFileName;

        #endregion

        #region Properties

        public String pInstance
        {
            get { return fInstance; }
            set { fInstance = value; }
        }

        public String pEmailAddress
        {
            get { return fEmailAddress; }
            set { fEmailAddress = value; }
        }

        public String pUser
        {
            get { return fUser; }
            set { fUser = value; }
        }

        public Boolean pBackupNotifyeMail
        {
            get { return fBackupNotifyeMail; }
            set { fBackupNotifyeMail = value; }
        }

        public String pBackupType
        {
            get { return fBackupType; }
            set { fBackupType = value; }
        }

        public String pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }
        #endregion

        #region Default builder

        /// <summary>
        /// Every string starts as String.Empty and the flag as false. A field whose reader returned
        /// nothing therefore reads as "" and never as null.
        /// </summary>
        public CBackupFields()
        {
            fInstance = String.Empty;
            fEmailAddress = String.Empty;
            fUser = String.Empty;
            fBackupNotifyeMail = false;
            fBackupType = String.Empty;
            fFileName = String.Empty;
        }
        #endregion
    }
}
