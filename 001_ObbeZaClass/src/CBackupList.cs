/*
 * Holds one row describing a stored backup file: its id, name, size, type, application, company,
 * status and client id.
 */
using System;

namespace ObbeZa.Class
{
    /// <summary>
    /// There is no constructor, so fFileName, fApplication and fCompany start as null and the
    /// numeric fields start as 0. CBackupFields differs here: its strings start empty.
    /// </summary>
    public class CBackupList
    {
        #region Atributs

        private Int32 fId;
        private String fFileName;
        /// <summary>
        /// This is a double, not an integer, so the size can be assigned from the double size
        /// values used elsewhere without a cast.
        /// </summary>
        private double fFileSize;
        private Int32 fType;
        private String fApplication;
        private String fCompany;
        private Int32 fStatus;
        private Int32 fClientId;
        #endregion

        #region Properties

        public Int32 pId
        {
            get { return fId; }
            set { fId = value; }
        }

        public String pFileName
        {
            get { return fFileName; }
            set { fFileName = value; }
        }

        public double pFileSize
        {
            get { return fFileSize; }
            set { fFileSize = value; }
        }

        public Int32 pType
        {
            get { return fType; }
            set { fType = value; }
        }

        public String pApplication
        {
            get { return fApplication; }
            set { fApplication = value; }
        }

        public String pCompany
        {
            get { return fCompany; }
            set { fCompany = value; }
        }

        public Int32 pStatus
        {
            get { return fStatus; }
            set { fStatus = value; }
        }

        public Int32 pClientId
        {
            get { return fClientId; }
            set { fClientId = value; }
        }
        #endregion
    }
}
