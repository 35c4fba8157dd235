using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Net;
using ObbeZa.Properties;

namespace ObbeZa.Class
{
    /// <summary>
    /// The transaction fields are plain state, set through the properties or the four-argument
    /// constructor. None of the methods below read them, so each method works only from its
    /// arguments.
    /// </summary>
    public class CBackupProccess
    {
        #region Atributs

        /// <summary>
        /// The static EventLog.WriteEntry takes the event source as its first argument. The text
        /// built from this name, the method name and, in some methods, the XML data becomes the
        /// source name, and the exception message becomes the entry text.
        /// </summary>
        private const string THISNAMESPACE = "ObbeZa.Class : CBackupProccess";

        private long fTransactionId;
        private CStartBackupResponse fStartBackupResponse;
        private String fLocalFileHash;
        private int fFilesNumber;                
        private ManualResetEvent fFinishedProcces;
        private String fClientUrl;
        private String fClientUserCredentials;
        private String fClientPasswordCredentials;
        private String fPath;
        private long fTransactionDetailId;
        private int fTransactionRetries;

        #endregion

        #region Properties
        public long pTransactionId
        {
            get { return fTransactionId; }
            set { fTransactionId = value; }
        }

        public CStartBackupResponse pStartBackupResponse
        {
            get { return fStartBackupResponse; }
            set { fStartBackupResponse = value; }
        }

        public String pLocalFileHash
        {
            get { return fLocalFileHash; }
            set { fLocalFileHash = value; }
        }

        public int pFilesNumber
        {
            get { return fFilesNumber; }
            set { fFilesNumber = value; }
        }

        public ManualResetEvent pFinishedProcces
        {
            get { return fFinishedProcces; }
            set { fFinishedProcces = value; }
        }

        public String pClientUrl
        {
            get { return fClientUrl; }
            set { fClientUrl = value; }
        }

        public String pClientUserCredentials
        {
            get { return fClientUserCredentials; }
            set { fClientUserCredentials = value; }
        }

        public String pClientPasswordCredentials
        {
            get { return fClientPasswordCredentials; }
            set { fClientPasswordCredentials = value; }
        }

        public String pPath
        {
            get { return fPath; }
            set { fPath = value; }
        }

        public long pTransactionDetailId
        {
            get { return fTransactionDetailId; }
            set { fTransactionDetailId = value; }
        }

        public int pTransactionRetries
        {
            get { return fTransactionRetries; }
            set { fTransactionRetries = value; }
        }

        #endregion

        #region Default builder
        public CBackupProccess()
        {

        }

        /// <summary>
        /// Copies only these four values. The URL, credentials, path, detail id and retry count
        /// keep their defaults (null or 0).
        /// </summary>
        public CBackupProccess(long paramTransactionId, 
                               CStartBackupResponse paramStartBackupResponse, 
                               String paramLocalFileHash,
                               int paramFilesNumber)
        {
            fTransactionId = paramTransactionId;
            fStartBackupResponse = paramStartBackupResponse;
            fLocalFileHash = paramLocalFileHash;
            fFilesNumber = paramFilesNumber;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the content of the last BackUpName element anywhere in the document, or "" when
        /// there is none. InnerXml keeps markup as written, so "a&amp;amp;b" comes back escaped
        /// rather than as "a&amp;b".
        /// </summary>
        public string mGetFileName(string paramXMLData)
        {
            string lFileName = String.Empty;
            try
            {
                XmlDocument lXMLData = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities. Malformed
                // XML still throws an XmlException, which is logged and rethrown.
                lXMLData.XmlResolver = null;
                lXMLData.LoadXml(paramXMLData);
                XmlNodeList lNodes = lXMLData.GetElementsByTagName("BackUpName");
                foreach (XmlElement lNode in lNodes)
                {
                    lFileName = lNode.InnerXml;
                }
            }
            catch (Exception eException)
            {
                lFileName = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetFileName() : XmlData: {1}", THISNAMESPACE, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lFileName;
        }

        /// <summary>
        /// Follows the same last-element-wins rule as mGetFileName, applied to DownloadBackupPath.
        /// mGetXMLInformation does not call this reader.
        /// </summary>
        public string mGetDownloadBackupPath(string paramXMLData)
        {
            string lDownloadBackupPath = String.Empty;
            try
            {
                XmlDocument lXMLData = new XmlDocument();
                lXMLData.XmlResolver = null;
                lXMLData.LoadXml(paramXMLData);
                XmlNodeList lNodes = lXMLData.GetElementsByTagName("DownloadBackupPath");
                foreach (XmlElement lNode in lNodes)
                {
                    lDownloadBackupPath = lNode.InnerXml;
                }
            }
            catch (Exception eException)
            {
                lDownloadBackupPath = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetDownloadBackupPath() : XmlData: {1}", THISNAMESPACE, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lDownloadBackupPath;
        }

        /// <summary>
        /// Returns the MD5 of the file as upper-case hex pairs joined by dashes, for example
        /// "3F-A0-…". That is 16 bytes in 47 characters. mJoinFile compares the caller's hash
        /// against this exact text, so both sides must use this format.
        /// </summary>
        public String mCheckFileHash(String paramFileName)
        {
            const string METHOD_NAME = "mCheckFileHash()";
            String lFileHash = String.Empty;
            try
            {
                MD5CryptoServiceProvider lMD5Hash = new MD5CryptoServiceProvider();
                //Obtenemos los bytes del archivo
                byte[] lHash;
                // FileShare.Read lets other readers open the file while it is hashed. The
                // 2,048,000-byte buffer only sets how much is read per call, not the result.
                using (FileStream lFileStream = new FileStream(paramFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 2048000))
                {
                    lHash = lMD5Hash.ComputeHash(lFileStream);

                    lFileStream.Close();
                }

                if (lHash != null)
                    lFileHash = BitConverter.ToString(lHash);
                else
                    lFileHash = String.Empty;
            }
            catch (Exception eException)
            {
                lFileHash = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : {1}", THISNAMESPACE, METHOD_NAME), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lFileHash;
        }

        /// <summary>
        /// Cuts the file into chunk files next to it and returns one CBackupFile (name and size)
        /// per chunk. A chunk is closed only once it grows past the target size, so chunks
        /// overshoot the target by up to one 64 KB read and there can be fewer chunks than
        /// requested. Example: 300,000 bytes split into 2 gives a target of 150,000. Chunk 0 closes
        /// after three reads at 196,608 bytes. Chunk 1 gets 65,536 bytes plus a final short read of
        /// 37,856 bytes, for 103,392.
        /// </summary>
        public List<CBackupFile> mSplitFile(String paramFileName, double paramNumberOfFiles)
        {
            const string METHODNAME = "mSplitFile(param 2)";
            List<CBackupFile> lList = new List<CBackupFile>();
            long lCounter = 0;
            int lSourceBytes = 0;
            int lCurrentFileSize = 0;
            byte[] lBuffer = new byte[65536];
            FileStream lDestinationStream = null;

            try
            {
                long lSourceFileLength = new FileInfo(paramFileName).Length;
                // Target size per chunk, rounded up. For example, 1,000,001 bytes in 4 files gives
                // ceil(250,000.25) = 250,001.
                int lMaximumFileSize = (int)Math.Ceiling(lSourceFileLength / paramNumberOfFiles);

                if (File.Exists(paramFileName))
                {
                    CBackupFile lCBackupFile = null;

                    using (FileStream lSourceStream = new FileStream(paramFileName, FileMode.Open, FileAccess.Read))
                    {
                        try
                        {
                            // Each pass reads up to 65,536 bytes. A destination of null means the
                            // previous chunk was closed, or none has been opened yet.
                            while ((lSourceBytes = lSourceStream.Read(lBuffer, 0, lBuffer.Length)) != 0)
                            {
                                if (lDestinationStream == null)
                                {
                                    lCBackupFile = new CBackupFile();
                                    lCurrentFileSize = 0;
                                    // The counter is left-padded to the digit count of the
                                    // requested number of files. For example, "db.bak" split into
                                    // 10 gives "db.bak_00" through "db.bak_09", each followed by
                                    // the chunk extension. The padding is what lets the ordinal
                                    // sort in mJoinFile put chunks back in order.
                                    string lFileName = Path.Combine(Path.GetDirectoryName(paramFileName),
                                                                    String.Format("{0}_{1}" + Settings.Default.oChunkExtensions,
                                                                                    Path.GetFileName(paramFileName),
                                                                                    lCounter.ToString().
                                                                                        PadLeft(Convert.ToInt32(paramNumberOfFiles).
                                                                                            ToString().Length, '0')));

                                    lCBackupFile.pFileName = Path.GetFileName(lFileName);
                                    lDestinationStream = new FileStream(lFileName, FileMode.Create, FileAccess.Write);

                                    lCounter++;
                                }

                                // A read shorter than the buffer can only be the last one.
                                // Lowering the limit to that read's size forces the current chunk
                                // past it, so the chunk is closed and listed inside the loop.
                                if (lSourceBytes != lBuffer.Length)
                                    lMaximumFileSize = lSourceBytes;

                                lDestinationStream.Write(lBuffer, 0, lSourceBytes);
                                lCurrentFileSize += lSourceBytes;
                                lCBackupFile.pFileSize = lCurrentFileSize;

                                // Closing happens only after the size exceeds the target, never on
                                // reaching it exactly. A chunk that ends exactly at the target
                                // stays open until after the loop.
                                if (lCurrentFileSize > lMaximumFileSize)
                                {
                                    lDestinationStream.Close();
                                    lDestinationStream.Dispose();
                                    lDestinationStream = null;
                                    lList.Add(lCBackupFile);
                                }
                            }


                        }
                        catch
                        {
                            // The chunk being written is added to the list first, so the loop
                            // below deletes its partial file along with the chunks already
                            // finished. The exception is then rethrown to the outer catch, which
                            // logs it.
                            if (lDestinationStream != null)
                            {
                                lDestinationStream.Dispose();
                                lList.Add(lCBackupFile);
                            }
                            foreach (CBackupFile lChunk in lList)
                                File.Delete(Path.Combine(Path.GetDirectoryName(paramFileName), lChunk.pFileName));
                            throw;
                        }
                        finally
                        {
                            if (lDestinationStream != null)
                                lDestinationStream.Dispose();
                        }
                    }
                    // Adds the last chunk when the loop ended without closing it. That happens
                    // when its size never exceeded the limit, for example a file of 10,000 bytes
                    // read in one go. A chunk already closed in the loop has a size above the
                    // limit and is not added twice.
                    if ((lCBackupFile != null) && lCurrentFileSize <= lMaximumFileSize)
                        lList.Add(lCBackupFile);

                    if (lDestinationStream != null)
                    {
                        lDestinationStream.Close();
                        lDestinationStream.Dispose();
                    }
                }
            }
            catch (Exception eException)
            {
                // The partial list is dropped and the exception is logged and rethrown, so callers
                // never receive a half-built chunk list.
                lList = new List<CBackupFile>();
                EventLog.WriteEntry(String.Format("{0} : {1}", THISNAMESPACE, METHODNAME), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            finally
            {
                if (lDestinationStream != null)
                {
                    lDestinationStream.Close();
                    lDestinationStream.Dispose();
                }
            }
            return lList;
        }

        /// <summary>
        /// Returns the text of the last BackupType element, or "" when there is none.
        /// </summary>
        public string mGetBackupType(string paramXMLData)
        {
            const string METHODNAME = "mGetBackupType()";
            string lBackupType = String.Empty;
            try
            {
                XmlDocument lXMLData = new XmlDocument();
                lXMLData.XmlResolver = null;
                lXMLData.LoadXml(paramXMLData);
                XmlNodeList lNodes = lXMLData.GetElementsByTagName("BackupType");
                foreach (XmlElement lNode in lNodes)
                {
                    lBackupType = lNode.InnerXml;
                }
            }
            catch (Exception eException)
            {
                lBackupType = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : {1}: XmlData: {2}", THISNAMESPACE, METHODNAME, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lBackupType;
        }

        /// <summary>
        /// True only when the last BackupNotifyeMail element holds exactly "S" (case-sensitive). A
        /// missing element, "s" and "Y" all give false.
        /// </summary>
        public bool mGetBackupNotifyeMail(string paramXMLData)
        {
            const string METHODNAME = "mGetBackupNotifyeMail()";
            string lNotifyEmail = String.Empty;
            try
            {
                XmlDocument lXMLData = new XmlDocument();
                lXMLData.XmlResolver = null;
                lXMLData.LoadXml(paramXMLData);
                XmlNodeList lNodes = lXMLData.GetElementsByTagName("BackupNotifyeMail");
                foreach (XmlElement lNode in lNodes)
                {
                    lNotifyEmail = lNode.InnerXml;
                }
            }
            catch (Exception eException)
            {
                lNotifyEmail = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : {1}: XmlData: {2}", THISNAMESPACE, METHODNAME, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lNotifyEmail.Equals("S");
        }

        /// <summary>
        /// Rebuilds paramFileName from every file in its folder that matches
        /// "&lt;name&gt;_*&lt;chunk extension&gt;", appending them in sorted order into a single
        /// output stream. The returned value ignores copy failures: it is only whether the MD5 of
        /// the rebuilt file equals paramFileHash.
        /// </summary>
        public bool mJoinFile(String paramFileName, String paramFileHash)
        {
            const string METHODNAME = "mJoinFile(param 2)";
            bool lFlag = true;
            FileStream lDestinationStream = null;
            try
            {
                string lPath = Path.GetDirectoryName(paramFileName);

                string lCompressedFileWithoutExtension = String.Empty;
                string lExtension = String.Empty;
                // The pattern uses the full file name including its extension, matching the names
                // mSplitFile produces for the same file.
                string[] lChunkFiles = Directory.GetFiles(lPath, String.Format("{0}_*" + Settings.Default.oChunkExtensions, Path.GetFileName(paramFileName)));
                // An ordinal sort works here because mSplitFile zero-pads the counter. "_02" sorts
                // before "_10" only because both have the same width.
                Array.Sort(lChunkFiles, StringComparer.Ordinal);
                string lBufferCompressedFileName = String.Empty;
                int lSourceBytes = 0;

                lCompressedFileWithoutExtension = Path.GetFileNameWithoutExtension(paramFileName);
                lExtension = Path.GetExtension(paramFileName);

                foreach (String lChunkFile in lChunkFiles)
                {
                    // The buffer name starts empty and is set after the first chunk, so this block
                    // runs only once: the target is deleted and opened before the first chunk, and
                    // every later chunk is appended to the same stream.
                    if (!lBufferCompressedFileName.Equals(lCompressedFileWithoutExtension))
                    {
                        //Si viene un archivo anterior lo cerramos
                        if (lDestinationStream != null)
                        {
                            lDestinationStream.Flush();
                            lDestinationStream.Close();
                        }

                        // The existing file is deleted first because OpenOrCreate does not
                        // truncate. A longer old file would otherwise keep its trailing bytes
                        // after the new data.
                        if (File.Exists(paramFileName))
                            File.Delete(paramFileName);

                        lDestinationStream = new FileStream(Path.Combine(lPath, lCompressedFileWithoutExtension + lExtension),
                                                            FileMode.OpenOrCreate, FileAccess.Write);
                    }

                    lSourceBytes = 0;
                    byte[] lBuffer = new byte[65536];
                    FileStream lChunkStream = null;

                    try
                    {
                        lChunkStream = new FileStream(lChunkFile, FileMode.OpenOrCreate, FileAccess.Read);

                        while ((lSourceBytes = lChunkStream.Read(lBuffer, 0, lBuffer.Length)) > 0)
                        {
                            lDestinationStream.Write(lBuffer, 0, lSourceBytes);
                        }
                    }
                    catch (Exception eException)
                    {
                        // A failed chunk is logged but not rethrown. Later chunks are still
                        // appended, and the hash check at the end then decides the result.
                        lFlag = false;
                        EventLog.WriteEntry(String.Format("{0} : {1}", THISNAMESPACE, METHODNAME), eException.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (lChunkStream != null)
                            lChunkStream.Close();

                        // Chunk files are deleted only while no chunk has failed. After the first
                        // failure, that chunk and all later ones stay on disk.
                        if (lFlag && File.Exists(lChunkFile))
                            File.Delete(lChunkFile);

                        lBufferCompressedFileName = lCompressedFileWithoutExtension;
                    }
                }
            }
            catch (Exception eException)
            {
                lFlag = false;
                EventLog.WriteEntry(String.Format("{0} : {1}", THISNAMESPACE, METHODNAME), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            finally
            {
                if(lDestinationStream != null)
                    lDestinationStream.Close();
            }
            // When no chunk matched, the target was neither deleted nor rewritten, so this hashes
            // whatever file is already there. If there is none, mCheckFileHash throws.
            lFlag = paramFileHash == mCheckFileHash(paramFileName);
            return lFlag;
        }

        public bool mSetStream(CFileTransferRequest paramFileTransferRequest, string paramBackupPath)
        {
            string lCompletePath = String.Empty;

            // The path is built by string concatenation, so paramBackupPath needs its trailing
            // separator. For example, "D:\Backups\" + "7" gives "D:\Backups\7"; without the
            // separator it would give "D:\Backups7".
            if (!Directory.Exists(paramBackupPath + paramFileTransferRequest.pInstance.ToString()))
                Directory.CreateDirectory(paramBackupPath + paramFileTransferRequest.pInstance.ToString());

            lCompletePath = Path.Combine(paramBackupPath + paramFileTransferRequest.pInstance.ToString(), paramFileTransferRequest.pFileName);

            // Path.Combine returns a rooted file name unchanged, and ".." segments can climb out
            // of the folder. This check rejects any name that resolves outside the instance
            // folder, before anything is opened.
            if (!mIsInsideFolder(paramBackupPath + paramFileTransferRequest.pInstance.ToString(), lCompletePath))
                throw new UnauthorizedAccessException(String.Format("{0} : mSetStream() : Invalid file name: {1}", THISNAMESPACE, paramFileTransferRequest.pFileName));

            bool lFlag = false;
            MemoryStream lMemoryStream = null;
            FileStream lFileStream = null;
            try
            {
                // Open a FileStream object for the file you want to write to.
                lFileStream = File.Open(lCompletePath,
                    FileMode.Create, FileAccess.Write);
                // The data is copied in 64 KB slices. File.Open with FileMode.Create above has
                // already truncated any existing file of that name.
                byte[] lData = new byte[65536];
                int lSourceBytes = 0;

                // pData must not be null, because the MemoryStream constructor throws
                // ArgumentNullException on null.
                lMemoryStream = new MemoryStream(paramFileTransferRequest.pData);

                while ((lSourceBytes = lMemoryStream.Read(lData, 0, lData.Length)) > 0)
                {
                    lFileStream.Write(lData, 0, lSourceBytes);
                }
            }
            catch (Exception eException)
            {
                lFlag = false;
                throw eException;
            }
            finally
            {
                if (lMemoryStream != null)
                {
                    lMemoryStream.Flush();
                    lMemoryStream.Close();
                    lMemoryStream.Dispose();
                }

                if (lFileStream != null)
                {
                    lFileStream.Close();
                    lFileStream.Dispose();
                }

                // This runs in finally, but it only becomes the return value when no exception was
                // thrown, since the catch rethrows.
                lFlag = File.Exists(lCompletePath);
            }
            return lFlag;
        }

        /// <summary>
        /// Deletes each chunk at paramBackupPath + chunk name. Plain concatenation means the path
        /// must end with a separator. Missing files are skipped. The result is false if any file
        /// still exists after its delete.
        /// </summary>
        public bool mDeleteFiles(List<CBackupFile> paramChunkList, string paramBackupPath)
        {
            bool lFlag = true;
            try
            {
                foreach (CBackupFile lFile in paramChunkList)
                {
                    if (File.Exists(paramBackupPath + lFile.pFileName))
                    {
                        File.Delete(paramBackupPath + lFile.pFileName);
                        if (File.Exists(paramBackupPath + lFile.pFileName))
                            lFlag = false;
                    }
                }
            }
            catch (Exception eException)
            {
                lFlag = false;
                EventLog.WriteEntry(String.Format("{0} : mDeleteFiles(param 2)", THISNAMESPACE), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lFlag;
        }

        /// <summary>
        /// Builds one CBackupFile with its chunk list for each iBackUp element. Each new one
        /// replaces the previous, so only the last iBackUp is returned. With no iBackUp elements,
        /// the empty object created above is returned.
        /// </summary>
        public CBackupFile mReadBackupListFileNames(string paramPendingInfoXMLData)
        {
            const string METHODNAME = "mReadBackupListFileNames()";
            CBackupFile lCBackupFile = new CBackupFile();

            try
            {
                var lPendingInfoXML = new XmlDocument();
                lPendingInfoXML.XmlResolver = null;
                lPendingInfoXML.LoadXml(paramPendingInfoXMLData);
                var lNodes = lPendingInfoXML.GetElementsByTagName("iBackUp");

                foreach (XmlElement lNode in lNodes)
                {
                    lCBackupFile = new CBackupFile();
                    // A missing BackUpName or BackUpSize makes [0] null, and the resulting
                    // NullReferenceException is logged and rethrown. Chunk elements likewise need
                    // both ChunkName and ChunkSize.
                    lCBackupFile.pFileName = lNode.GetElementsByTagName("BackUpName")[0].InnerText;
                    lCBackupFile.pFileSize = Convert.ToDouble(lNode.GetElementsByTagName("BackUpSize")[0].InnerText);
                    var lChunkNodes = lNode.GetElementsByTagName("Chunk");

                    foreach (XmlElement lChunkNode in lChunkNodes)
                    {
                        lCBackupFile.pChunkList.Add(new CBackupFile()
                                                    {
                                                        pFileName = lChunkNode.GetElementsByTagName("ChunkName")[0].InnerText,
                                                        pFileSize = Convert.ToDouble(lChunkNode.GetElementsByTagName("ChunkSize")[0].InnerText)
                                                    });
                    }
                }
            }
            catch (Exception eException)
            {
                lCBackupFile = new CBackupFile();
                EventLog.WriteEntry(String.Format("{0} : {1}: XmlData: {2}", THISNAMESPACE, METHODNAME, paramPendingInfoXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lCBackupFile;
        }

        /// <summary>
        /// Reads a whole file into memory and returns its bytes. Only the bare name of
        /// paramFileName matters when the backup path is rooted.
        /// </summary>
        public byte[] mGetStream(string paramFileName, string paramBackupPath, string paramInstance)
        {
            byte[] lFileBytes = null;
            FileStream lFileStream = null;
            BinaryReader lBinaryReader = null;
            try
            {
                // When the second argument is rooted, Path.Combine discards paramFileName. For
                // example, "D:\Backups\" + "3" + "\" + "db.bak" gives "D:\Backups\3\db.bak". A
                // file longer than Int32.MaxValue bytes makes the Convert.ToInt32 below throw an
                // OverflowException.
                string lCompletePath = Path.Combine(paramFileName, paramBackupPath + paramInstance + "\\" + new FileInfo(paramFileName).Name);
                // Open a FileStream object for the file you want to read from.
                lFileStream = new FileStream(lCompletePath,
                    FileMode.Open, FileAccess.Read);

                // Create a new BinaryReader object
                // to wrap the FileStream object.
                lBinaryReader = new BinaryReader(lFileStream);

                // Create a byte array large enough to hold
                // the entire data file, based on the length of the
                // file, and read the bytes into that array.
                lFileBytes = lBinaryReader.ReadBytes(Convert.ToInt32(lBinaryReader.BaseStream.Length));
            }
            catch (Exception eException)
            {
                lFileBytes = null;
                EventLog.WriteEntry(String.Format("{0} : mGetStream(param 3)", THISNAMESPACE), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            finally
            {
                if (lFileStream != null)
                {
                    lFileStream.Close();
                    lFileStream.Dispose();
                }

                if (lBinaryReader != null)
                    lBinaryReader.Close();
            }
            return lFileBytes;
        }

        /// <summary>
        /// Returns the third '_'-separated field, for example "App" from "x_y_App_Co_z.bak". A null
        /// or empty name gives "". A name with fewer than three fields throws
        /// IndexOutOfRangeException, which is logged and rethrown.
        /// </summary>
        public String mGetApp(String paramFileName)
        {
            String lApp = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(paramFileName))
                    lApp = paramFileName.Split('_').GetValue(2).ToString();
            }
            catch (Exception eException)
            {
                lApp = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetApp() : FileName: {1}", THISNAMESPACE, paramFileName), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lApp;            
        }

        /// <summary>
        /// Returns the fourth '_'-separated field, for example "Co" from "x_y_App_Co_z.bak", with
        /// the same empty and short-name rules as mGetApp.
        /// </summary>
        public String mGetCompany(String paramFileName)
        {
            String lCompany = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(paramFileName))
                    lCompany = paramFileName.Split('_').GetValue(3).ToString();
            }
            catch (Exception eException)
            {
                lCompany = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetCompany() : FileName: {1}", THISNAMESPACE, paramFileName), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lCompany;
        }

        /// <summary>
        /// Reads the Usuario attribute of the root element. A missing attribute is null, so .Value
        /// throws and the error is logged and rethrown.
        /// </summary>
        public String mGetUser(String paramXML)
        {
            String lUser = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(paramXML))
                {
                    XDocument xmlData = XDocument.Parse(paramXML);
                    lUser = xmlData.Root.Attribute("Usuario").Value;
                }
            }
            catch (Exception eException)
            {
                lUser = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetUser() : XmlData: {1}", THISNAMESPACE, paramXML), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lUser;

        }

        /// <summary>
        /// Deletes the file named by the last BackUpName element inside &lt;backup
        /// path&gt;&lt;Instancia attribute&gt;. Returns true when that file is absent afterwards,
        /// including when it never existed.
        /// </summary>
        public bool mDeleteFiles(string paramXmlData, string paramPathBackup)
        {
            bool lFlag = false;
            string lFileName = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(paramXmlData))
                {
                    XDocument xmlData = XDocument.Parse(paramXmlData);
                    var lInstance = xmlData.Root.Attribute("Instancia").Value;

                    XmlDocument lPendingInfoXML = new XmlDocument();
                    lPendingInfoXML.XmlResolver = null;
                    lPendingInfoXML.LoadXml(paramXmlData);
                    var lBackupName = String.Empty;
                    var lNodes = lPendingInfoXML.GetElementsByTagName("BackUpName");

                    foreach (XmlElement lNode in lNodes)
                    {
                        lBackupName = lNode.InnerXml;
                    }

                    // The instance folder is joined by concatenation, so paramPathBackup needs a
                    // trailing separator, as in mSetStream.
                    lFileName = System.IO.Path.Combine(paramPathBackup + lInstance, lBackupName) ;
                    if (System.IO.File.Exists(lFileName))
                    {
                        // The folder check runs only when the file exists. It stops a BackUpName
                        // such as "..\other.bak" from deleting outside the instance folder.
                        if (!mIsInsideFolder(paramPathBackup + lInstance, lFileName))
                            throw new UnauthorizedAccessException(String.Format("{0} : mDeleteFiles() : Invalid file name: {1}", THISNAMESPACE, lBackupName));
                        System.IO.File.Delete(lFileName);
                    }
                }
                lFlag = !System.IO.File.Exists(lFileName);
            }
            catch (Exception eException)
            {
                lFlag = false;
                EventLog.WriteEntry(String.Format("{0} : mDeleteFiles(param 2)", THISNAMESPACE), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lFlag;
        }

        /// <summary>
        /// Reads the Instancia attribute of the root element, with the same null and
        /// missing-attribute rules as mGetUser.
        /// </summary>
        public string mGetInstance(string paramXML)
        {
            String lInstance = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(paramXML))
                {
                    XDocument xmlData = XDocument.Parse(paramXML);
                    lInstance = xmlData.Root.Attribute("Instancia").Value;
                }
            }
            catch (Exception eException)
            {
                lInstance = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetInstance() : XmlData: {1}", THISNAMESPACE, paramXML), eException.Message, EventLogEntryType.Error);
                throw eException;
            }

            return lInstance;
        }

        /// <summary>
        /// Returns the text of the last EmailAddress element, or "" when there is none.
        /// </summary>
        public string mGetEmailAddress(string paramXMLData)
        {
            string lEmailAddress = String.Empty;
            try
            {
                XmlDocument lXMLData = new XmlDocument();
                lXMLData.XmlResolver = null;
                lXMLData.LoadXml(paramXMLData);
                XmlNodeList lNodes = lXMLData.GetElementsByTagName("EmailAddress");
                foreach (XmlElement lNode in lNodes)
                {
                    lEmailAddress = lNode.InnerXml;
                }
            }
            catch (Exception eException)
            {
                lEmailAddress = String.Empty;
                EventLog.WriteEntry(String.Format("{0} : mGetEmailAddress() : XmlData: {1}", THISNAMESPACE, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lEmailAddress;
        }

        /// <summary>
        /// Fills a CBackupFields by calling six readers in turn, so the same XML is parsed six
        /// times. If any reader throws, its error is logged there and again here, and then
        /// rethrown. The caller never gets a partly filled object.
        /// </summary>
        public CBackupFields mGetXMLInformation(string paramXMLData)
        {
            CBackupFields lField = new CBackupFields();
            try
            {
                lField.pBackupNotifyeMail = mGetBackupNotifyeMail(paramXMLData);
                lField.pBackupType = mGetBackupType(paramXMLData);
                lField.pEmailAddress = mGetEmailAddress(paramXMLData);
                lField.pFileName = mGetFileName(paramXMLData);
                lField.pInstance = mGetInstance(paramXMLData);
                lField.pUser = mGetUser(paramXMLData);
            }
            catch (Exception eException)
            {
                lField = new CBackupFields();
                EventLog.WriteEntry(String.Format("{0} : mGetXMLInformation() : XmlData: {1}", THISNAMESPACE, paramXMLData), eException.Message, EventLogEntryType.Error);
                throw eException;
            }
            return lField;
        }

        /// <summary>
        /// Tests whether paramPath resolves inside paramFolder, after ".." segments and relative
        /// parts are resolved against the current directory. The comparison ignores case.
        /// </summary>
        private static bool mIsInsideFolder(string paramFolder, string paramPath)
        {
            string lFolder = Path.GetFullPath(String.IsNullOrEmpty(paramFolder) ? "." : paramFolder);
            // The trailing separator stops a sibling with a longer name from matching. For
            // example, "D:\B\7\" is not a prefix of "D:\B\70\x.bak", although "D:\B\7" would be.
            if (!lFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                lFolder += Path.DirectorySeparatorChar;
            return Path.GetFullPath(paramPath).StartsWith(lFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Requests each site in turn and stops at the first 200 OK. GetResponse throws
        /// WebException for failures such as DNS errors, timeouts and 4xx/5xx statuses. Any such
        /// exception ends the loop and returns false, so the second site is tried only after a
        /// non-OK response that did not throw.
        /// </summary>
        public bool mCheckInternet()
        {
            bool lFlag = false;

            try
            {
                var lSites = new List<string>();
                lSites.Add("www.google.com");
                lSites.Add("www.microsoft.com");

                int i = 0;

                while (!lFlag && i < lSites.Count)
                {
                    // Create a Request to the server
                    HttpWebRequest lHttpWebRequest =
                        (HttpWebRequest)WebRequest.Create("http://" + lSites[i]);
                    // Timeout is in milliseconds: 50,000 ms is 50 seconds per request.
                    // MaximumResponseHeadersLength is measured in kilobytes.
                    lHttpWebRequest.Timeout = 50000;

                    //Define credentials use in this request

                    lHttpWebRequest.Credentials = CredentialCache.DefaultNetworkCredentials;

                    //Override automatic redirection
                    lHttpWebRequest.MaximumAutomaticRedirections = 4;

                    //Set the maximum size of HTTP Head
                    lHttpWebRequest.MaximumResponseHeadersLength = 4;

                    // Sends the HttpWebRequest, and waits for a response.

                    HttpWebResponse lHttpWebResponse = (HttpWebResponse)lHttpWebRequest.GetResponse();
                    // i moves on before the status is checked, so a 200 from the first site leaves
                    // i at 1 and the loop condition ends the loop.
                    i++;
                    //If Statuscode is OK. Internet Connection is OK. Otherwise Fail
                    lFlag = lHttpWebResponse.StatusCode.Equals(HttpStatusCode.OK);

                    // Close the response.
                    lHttpWebResponse.Close();
                }
            }
            catch (Exception eException)
            {
                lFlag = false;
                EventLog.WriteEntry(String.Format("{0} : mCheckInternet", THISNAMESPACE), eException.Message, EventLogEntryType.Error);
            }
            return lFlag;
        }
        #endregion
    }
}
