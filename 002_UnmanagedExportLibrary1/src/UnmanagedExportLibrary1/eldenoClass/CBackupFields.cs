/*
 * Holds the settings for one backup request as plain properties over private fields, with no
 * validation: instance, user, e-mail address, e-mail notification choice, backup type and file
 * name.
 */
using System;

namespace UnmanagedExportLibrary1.eldenoClass
{
    public class CBackupFields
    {
        private string fInstance;
        private string fEmailAddress;
        private string fUser;
        private Boolean fBackupNotifyeMail;
        private string fBackupType;
        private string fFileName;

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

        public string pBackupType
        {
            get { return fBackupType; }
            set { fBackupType = value; }
        }

        public String pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        /// <summary>
        /// Starts every string as empty rather than null and turns notification off, so reading an
        /// unset property returns an empty string. The setters still accept null and overwrite
        /// these defaults.
        /// </summary>
        public CBackupFields()
        {
            fInstance = string.Empty;
            fEmailAddress = string.Empty;
            fUser = string.Empty;
            fBackupNotifyeMail = false;
            fBackupType = string.Empty;
            fFileName = string.Empty;
        }    
    }
}
