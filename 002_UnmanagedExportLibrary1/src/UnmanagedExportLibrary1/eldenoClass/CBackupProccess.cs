/*
 * Provides the file and XML helpers for a backup transfer. It reads request settings from an XML
 * string and splits a local file into numbered .hbk chunk files, which mJoinFile later finds by
 * the same name pattern, joins and checks against an MD5 hash from mCheckFileHash. It writes
 * received byte payloads into a per-instance folder and reads files back as byte arrays. It also
 * deletes backup files and probes a short list of web hosts for connectivity. mSetStream and the
 * XML overload of mDeleteFiles build their paths through mCombineInFolder, which refuses names
 * that leave the target folder. Most methods log a failure to the Windows event log and then
 * rethrow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;

namespace UnmanagedExportLibrary1.eldenoClass
{
    public class CBackupProccess
    {
        private long fTransactionId;
        private CStartBackupResponse fStartBackupResponse;
        private string fLocalFileHash;
        private int fFilesNumber;
        private ManualResetEvent fFinishedProcces;
        private string fClientUrl;
        private string fClientUserCredentials;
        private string fClientPasswordCredentials;
        private string fPath;
        private long fTransactionDetailId;
        private int fTransactionRetries;




        public long pTransactionId { get { return fTransactionId; } set { fTransactionId = value; } }
        public CStartBackupResponse pStartBackupResponse { get { return fStartBackupResponse; } set { fStartBackupResponse = value; } }
        public string pLocalFileHash { get { return fLocalFileHash; } set { fLocalFileHash = value; } }
        public int pFilesNumber { get { return fFilesNumber; } set { fFilesNumber = value; } }
        public ManualResetEvent pFinishedProcces { get { return fFinishedProcces; } set { fFinishedProcces = value; } }
        public string pClientUrl { get { return fClientUrl; } set { fClientUrl = value; } }
        public string pClientUserCredentials { get { return fClientUserCredentials; } set { fClientUserCredentials = value; } }
        public string pClientPasswordCredentials { get { return fClientPasswordCredentials; } set { fClientPasswordCredentials = value; } }
        public string pPath { get { return fPath; } set { fPath = value; } }
        public long pTransactionDetailId { get { return fTransactionDetailId; } set { fTransactionDetailId = value; } }
        public int pTransactionRetries { get { return fTransactionRetries; } set { fTransactionRetries = value; } }


        public CBackupProccess()
        {
        }


        public CBackupProccess(long paramTransactionId, CStartBackupResponse paramStartBackupResponse, string paramLocalFileHash, int paramFilesNumber)
        {
            fTransactionId = paramTransactionId;
            fStartBackupResponse = paramStartBackupResponse;
            fLocalFileHash = paramLocalFileHash;
            fFilesNumber = paramFilesNumber;
        }


        /// <summary>
        /// GetElementsByTagName matches the tag at any depth, and the loop keeps the InnerXml of
        /// the last match, so markup inside that element is returned as-is. With no match the
        /// result is empty, and malformed XML raises an XmlException that is logged and rethrown.
        /// </summary>
        public string mGetFileName(string paramXMLData)
        {
            string returnValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("BackUpName");
                foreach (XmlElement elem in elemList)
                {
                    returnValue = elem.InnerXml;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetFileName() : XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Uses the same last-match rule as mGetFileName, but for the DownloadBackupPath element.
        /// </summary>
        public string mGetDownloadBackupPath(string paramXMLData)
        {
            string returnValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("DownloadBackupPath");
                foreach (XmlElement elem in elemList)
                {
                    returnValue = elem.InnerXml;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetDownloadBackupPath() : XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Returns the MD5 of the whole file as uppercase hex byte pairs joined by hyphens, for
        /// example bytes 0x0A,0xFF give "0A-FF". mJoinFile compares this string directly, so
        /// expected hashes must use the same format.
        /// </summary>
        public string mCheckFileHash(string paramFileName)
        {
            string returnValue = string.Empty;
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] hashValue;
                // A 2,048,000-byte buffer cuts down on disk reads for large backups, and
                // FileShare.Read lets other readers open the file while it is hashed.
                using (FileStream file = new FileStream(paramFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read, 2048000))
                {
                    hashValue = md5.ComputeHash(file);
                    file.Close();
                }
                if (hashValue != null)
                    returnValue = BitConverter.ToString(hashValue);
                else
                    returnValue = string.Empty;
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mCheckFileHash()", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Writes the file's bytes into consecutive chunk files next to the source and returns one
        /// CBackupFile per chunk with its name and byte count. A chunk is closed after the 64 KB
        /// read that pushes it past chunkSize, so chunks are usually larger than fileSize /
        /// paramNumberOfFiles. The number of chunks can therefore differ from paramNumberOfFiles.
        /// </summary>
        public List<CBackupFile> mSplitFile(string paramFileName, double paramNumberOfFiles)
        {
            List<CBackupFile> fileList = new List<CBackupFile>();
            long chunkCount = 0;
            Int32 bytesRead = 0;
            Int32 currChunkSize = 0;
            byte[] buffer = new byte[1024 * 64];
            FileStream destFileWriter = null;
            try
            {
                long fileSize = new FileInfo(paramFileName).Length;
                // paramNumberOfFiles is a double, so this is floating division rounded up: 204800
                // bytes into 2 parts gives a chunkSize of 102400.
                Int32 chunkSize = (int)Math.Ceiling(fileSize / paramNumberOfFiles);
                if (File.Exists(paramFileName))
                {
                    CBackupFile chunk = null;
                    using (FileStream srcFileReader = new FileStream(paramFileName, FileMode.Open, FileAccess.Read))
                    {
                        try
                        {
                            //~ Break file into chunks
                            while ((bytesRead = srcFileReader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // A null writer means the previous chunk was closed, or no chunk
                                // exists yet, so a new chunk file is started.
                                if (destFileWriter == null)
                                {
                                    chunk = new CBackupFile();
                                    currChunkSize = 0;
                                    // The index is zero-padded to the digit count of
                                    // paramNumberOfFiles: for "C:\bk\db.bak" and 12 parts the
                                    // chunks are db.bak_00.hbk, db.bak_01.hbk and so on. The
                                    // padding lets mJoinFile's ordinal sort follow numeric order.
                                    String chunkPath = Path.Combine(Path.GetDirectoryName(paramFileName), String.Format("{0}_{1}.hbk", Path.GetFileName(paramFileName), chunkCount.ToString().PadLeft(System.Convert.ToInt32(paramNumberOfFiles).ToString().Length, '0')));
                                    chunk.pFileName = Path.GetFileName(chunkPath);
                                    destFileWriter = new FileStream(chunkPath, FileMode.Create, FileAccess.Write);
                                    chunkCount++;
                                }
                                // A short read replaces chunkSize with that read's count, so the
                                // current chunk then exceeds it and is closed. Trace for 204800
                                // bytes and 2 parts: reads of 65536 and 65536 close chunk 0 at
                                // 131072 bytes. Then 65536 and 8192 close chunk 1 at 73728 bytes.
                                if (bytesRead != buffer.Length)
                                    chunkSize = bytesRead;
                                destFileWriter.Write(buffer, 0, bytesRead);
                                currChunkSize += bytesRead;
                                chunk.pFileSize = currChunkSize;
                                if (currChunkSize > chunkSize)
                                {
                                    destFileWriter.Close();
                                    destFileWriter.Dispose();
                                    destFileWriter = null;
                                    fileList.Add(chunk);
                                }
                            }
                        }
                        catch
                        {
                            // On a read or write failure the partly written chunk joins the list,
                            // and every chunk file created so far is deleted, so no partial set is
                            // left on disk before the exception is rethrown.
                            if (destFileWriter != null)
                            {
                                destFileWriter.Dispose();
                                fileList.Add(chunk);
                            }
                            foreach (CBackupFile writtenChunk in fileList)
                                File.Delete(Path.Combine(Path.GetDirectoryName(paramFileName), writtenChunk.pFileName));
                            throw;
                        }
                        finally
                        {
                            if (destFileWriter != null)
                                destFileWriter.Dispose();
                        }
                    }
                    // This picks up a last chunk still open when reading ended. A chunk already
                    // closed in the loop has currChunkSize above chunkSize, so it is not added
                    // twice.
                    if (chunk != null && currChunkSize <= chunkSize)
                        fileList.Add(chunk);
                    if (destFileWriter != null)
                    {
                        destFileWriter.Close();
                        destFileWriter.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                if (destFileWriter != null)
                {
                    destFileWriter.Close();
                    destFileWriter.Dispose();
                }
                // The returned list is reset, but the exception is still rethrown, so callers
                // never receive it.
                fileList = new List<CBackupFile>();
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mSplitFile(param 2)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return fileList;
        }


        /// <summary>
        /// Uses the same last-match rule as mGetFileName, but for the BackupType element.
        /// </summary>
        public string mGetBackupType(string paramXMLData)
        {
            string returnValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("BackupType");
                foreach (XmlElement elem in elemList)
                {
                    returnValue = elem.InnerXml;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetBackupType(): XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Gives true only when the last BackupNotifyeMail element's InnerXml is exactly "S", with
        /// case and surrounding whitespace counting. A missing element gives false.
        /// </summary>
        public bool mGetBackupNotifyeMail(string paramXMLData)
        {
            string returnValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("BackupNotifyeMail");
                foreach (XmlElement elem in elemList)
                {
                    returnValue = elem.InnerXml;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetBackupNotifyeMail(): XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue.Equals("S");
        }


        /// <summary>
        /// Rebuilds paramFileName from its "&lt;name&gt;_*.hbk" chunks in the same directory. It
        /// deletes each chunk after copying it, then returns whether the MD5 of the result equals
        /// paramFileHash.
        /// </summary>
        public bool mJoinFile(string paramFileName, string paramFileHash)
        {
            bool returnValue = true;
            FileStream destFileWriter = null;
            string directoryName;
            string fileNameWithoutExtension = string.Empty;
            string originalExtension = string.Empty;
            try
            {
                directoryName = Path.GetDirectoryName(paramFileName);
                string[] filesToJoin = Directory.GetFiles(directoryName, string.Format("{0}_*.hbk", Path.GetFileName(paramFileName)));
                // An ordinal sort of zero-padded indices, such as _00, _01 … _11, puts the chunks
                // in the order mSplitFile wrote them.
                Array.Sort(filesToJoin, StringComparer.Ordinal);
                string lastPart = string.Empty;
                int bytesRead = 0;
                fileNameWithoutExtension = Path.GetFileNameWithoutExtension(paramFileName);
                originalExtension = Path.GetExtension(paramFileName);
                foreach (var chunkFile in filesToJoin)
                {
                    // lastPart is set after the first chunk, so this branch runs only once. It
                    // deletes any existing target and opens a fresh writer, and every later chunk
                    // is appended to that same writer.
                    if (!lastPart.Equals(fileNameWithoutExtension))
                    {
                        if (destFileWriter != null)
                        {
                            destFileWriter.Flush();
                            destFileWriter.Close();
                        }
                        if (File.Exists(paramFileName))
                            File.Delete(paramFileName);
                        destFileWriter = new FileStream(Path.Combine(directoryName, fileNameWithoutExtension + originalExtension), FileMode.OpenOrCreate, FileAccess.Write);
                    }
                    bytesRead = 0;
                    byte[] buffer = new byte[1024 * 64];
                    FileStream srcFileReader = null;
                    try
                    {
                        srcFileReader = new FileStream(chunkFile, FileMode.OpenOrCreate, FileAccess.Read);
                        while ((bytesRead = srcFileReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destFileWriter.Write(buffer, 0, bytesRead);
                        }
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mJoinFile(param 2)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                    }
                    finally
                    {
                        if (srcFileReader != null)
                            srcFileReader.Close();
                        // Once any chunk fails to copy, that chunk and all later ones are kept on
                        // disk, so the join can be retried.
                        if (returnValue && File.Exists(chunkFile))
                            File.Delete(chunkFile);
                        lastPart = fileNameWithoutExtension;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mJoinFile(param 2)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            finally
            {
                if (destFileWriter != null)
                    destFileWriter.Close();
            }
            // The hash check replaces any earlier false from a failed chunk copy. With no chunk
            // files found, no writer is opened and the hash is taken from whatever file already
            // exists at paramFileName.
            returnValue = paramFileHash == this.mCheckFileHash(paramFileName);
            return returnValue;
        }


        /// <summary>
        /// Writes the request's bytes to a file named pFileName inside paramBackupPath followed
        /// directly by pInstance, for example "D:\bk\" and 3 give "D:\bk\3". paramBackupPath
        /// therefore needs its own trailing separator.
        /// </summary>
        public bool mSetStream(CFileTransferRequest paramFileTransferRequest, string paramBackupPath)
        {
            string filePath = string.Empty;
            if (!Directory.Exists(paramBackupPath + paramFileTransferRequest.pInstance.ToString()))
                Directory.CreateDirectory(paramBackupPath + paramFileTransferRequest.pInstance.ToString());
            // mCombineInFolder throws before any file is opened if pFileName points outside the
            // instance folder.
            filePath = mCombineInFolder(paramBackupPath + paramFileTransferRequest.pInstance.ToString(), paramFileTransferRequest.pFileName);
            MemoryStream canalStream = null;
            FileStream fileStream = null;
            bool result = false;
            try
            {
                fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write);
                byte[] data = new byte[1024 * 64];
                int bytesRead = 0;
                canalStream = new MemoryStream(paramFileTransferRequest.pData);
                while ((bytesRead = canalStream.Read(data, 0, data.Length)) > 0)
                {
                    fileStream.Write(data, 0, bytesRead);
                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            finally
            {
                if (canalStream != null)
                {
                    canalStream.Flush();
                    canalStream.Close();
                    canalStream.Dispose();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                // The result is only whether the file exists afterwards, not whether every byte
                // was written; exceptions are rethrown after cleanup.
                result = File.Exists(filePath);
            }
            return result;
        }


        /// <summary>
        /// Paths are joined by plain concatenation, so paramBackupPath must end with a separator.
        /// Files that are already missing are skipped and do not lower the result.
        /// </summary>
        public bool mDeleteFiles(List<CBackupFile> paramChunkList, string paramBackupPath)
        {
            bool returnValue = true;
            try
            {
                foreach (CBackupFile chunk in paramChunkList)
                {
                    if (File.Exists(paramBackupPath + chunk.pFileName))
                    {
                        File.Delete(paramBackupPath + chunk.pFileName);
                        // A file that still exists after File.Delete, for example one held open
                        // elsewhere, makes the result false, and the loop continues with the
                        // remaining chunks.
                        if (File.Exists(paramBackupPath + chunk.pFileName))
                            returnValue = false;
                    }
                }
            }
            catch(Exception ex)
            {
                returnValue = false;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mDeleteFiles(param 2)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Each iBackUp element replaces returnValue, so only the last one's name, size and nested
        /// Chunk entries are returned. With no iBackUp element an empty CBackupFile comes back.
        /// </summary>
        public CBackupFile mReadBackupListFileNames(string paramPendingInfoXMLData)
        {
            CBackupFile returnValue = new CBackupFile();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramPendingInfoXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("iBackUp");
                foreach (XmlElement uploadFile in elemList)
                {
                    returnValue = new CBackupFile();
                    returnValue.pFileName = uploadFile.GetElementsByTagName("BackUpName")[0].InnerText;
                    returnValue.pFileSize = System.Convert.ToDouble(uploadFile.GetElementsByTagName("BackUpSize")[0].InnerText);
                    XmlNodeList chunkElemList = uploadFile.GetElementsByTagName("Chunk");
                    foreach (XmlElement chunkFile in chunkElemList)
                    {
                        returnValue.pChunkList.Add(new CBackupFile()
                        {
                            pFileName = chunkFile.GetElementsByTagName("ChunkName")[0].InnerText,
                            pFileSize = System.Convert.ToDouble(chunkFile.GetElementsByTagName("ChunkSize")[0].InnerText)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = new CBackupFile();
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mReadBackupListFileNames(): XmlData: " + paramPendingInfoXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Reads a whole backup file into memory, so the file length must fit in an int for the
        /// ReadBytes count.
        /// </summary>
        public byte[] mGetStream(string paramFileName, string paramBackupPath, string paramInstance)
        {
            byte[] returnValue = null;
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                // Only the name part of paramFileName is kept and appended after paramBackupPath +
                // paramInstance and a backslash. Path.Combine returns that second argument
                // unchanged when it is rooted, and otherwise places it under paramFileName.
                string strFileName = Path.Combine(paramFileName, paramBackupPath + paramInstance + "\\" + new FileInfo(paramFileName).Name);
                fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);
                returnValue = br.ReadBytes(System.Convert.ToInt32(br.BaseStream.Length));
            }
            catch (Exception ex)
            {
                returnValue = null;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetStream(param 3)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (br != null)
                    br.Close();
            }
            return returnValue;
        }


        /// <summary>
        /// Returns the third '_'-separated field: "a_b_c_d" gives "c". A name with fewer fields
        /// throws IndexOutOfRangeException from GetValue, which is logged and rethrown, while null
        /// or empty gives an empty string.
        /// </summary>
        public string mGetApp(string paramFileName)
        {
            string returnValue = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(paramFileName))
                    returnValue = paramFileName.Split(new char[] { '_' }).GetValue(2).ToString();
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetApp() : FileName: " + paramFileName, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Returns the fourth '_'-separated field: "a_b_c_d" gives "d". It throws on fewer fields,
        /// like mGetApp.
        /// </summary>
        public string mGetCompany(string paramFileName)
        {
            string returnValue = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(paramFileName))
                    returnValue = paramFileName.Split(new char[] { '_' }).GetValue(3).ToString();
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetCompany() : FileName: " + paramFileName, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Reads the Usuario attribute of the root element. A missing attribute makes Attribute
        /// return null, and the resulting exception is logged and rethrown.
        /// </summary>
        public string mGetUser(string paramXML)
        {
            string returnValue = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(paramXML))
                {
                    System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse(paramXML);
                    returnValue = xml.Root.Attribute("Usuario").Value;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetUser() : XmlData: " + paramXML, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Deletes the file named by the last BackUpName element, inside paramPathBackup followed
        /// by the root's Instancia attribute. It reports whether that file is gone afterwards. When
        /// paramXmlData is null or empty, nothing is parsed or deleted.
        /// </summary>
        public bool mDeleteFiles(string paramXmlData, string paramPathBackup)
        {
            bool returnValue = false;
            string path = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(paramXmlData))
                {
                    System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse(paramXmlData);
                    string instanceName = xml.Root.Attribute("Instancia").Value;
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(paramXmlData);
                    string nameFile = string.Empty;

                    XmlNodeList elemList = doc.GetElementsByTagName("BackUpName");
                    foreach (XmlElement elem in elemList)
                    {
                        nameFile = elem.InnerXml;
                    }

                    path = mCombineInFolder(paramPathBackup + instanceName, nameFile);

                    if (File.Exists(path))
                        File.Delete(path);
                }

                returnValue = !File.Exists(path);
            }
            catch (Exception ex)
            {
                returnValue = false;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mDeleteFiles(param 2)", ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Resolves paramFileName against paramFolder and returns the absolute path, or throws
        /// UnauthorizedAccessException when the result leaves that folder. For example, folder
        /// "C:\bk\1" with name "..\x" resolves to "C:\bk\x" and is refused.
        /// </summary>
        private static string mCombineInFolder(string paramFolder, string paramFileName)
        {
            // An empty folder means the current directory. Trailing separators are trimmed so that
            // "C:\bk\" and "C:\bk" compare equal.
            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(paramFolder) ? "." : paramFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, paramFileName ?? string.Empty));
            string trimmedPath = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The folder itself is allowed, and so is anything under the folder plus a separator.
            // The separator keeps a sibling such as "C:\bk10" from matching "C:\bk1", and the
            // match ignores case.
            if (!trimmedPath.Equals(baseFolder, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(baseFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The file name refers to a location outside the backup folder: " + paramFileName);
            return fullPath;
        }


        /// <summary>
        /// Reads the Instancia attribute of the root element, with the same null handling as
        /// mGetUser.
        /// </summary>
        public string mGetInstance(string paramXML)
        {
            string returnValue = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(paramXML))
                {
                    System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse(paramXML);
                    returnValue = xml.Root.Attribute("Instancia").Value;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetInstance() : XmlData: " + paramXML, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Uses the same last-match rule as mGetFileName, but for the EmailAddress element.
        /// </summary>
        public string mGetEmailAddress(string paramXMLData)
        {
            string returnValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(paramXMLData);
                XmlNodeList elemList = doc.GetElementsByTagName("EmailAddress");
                foreach (XmlElement elem in elemList)
                {
                    returnValue = elem.InnerXml;
                }
            }
            catch (Exception ex)
            {
                returnValue = string.Empty;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetEmailAddress() : XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Parses the same XML once per getter and fills one CBackupFields. If any getter fails,
        /// the error is logged twice (once by that getter and once here) and rethrown, so no
        /// partial result is returned.
        /// </summary>
        public CBackupFields mGetXMLInformation(string paramXMLData)
        {
            CBackupFields returnValue = new CBackupFields();
            try
            {
                returnValue.pBackupNotifyeMail = this.mGetBackupNotifyeMail(paramXMLData);
                returnValue.pBackupType = this.mGetBackupType(paramXMLData);
                returnValue.pEmailAddress = this.mGetEmailAddress(paramXMLData);
                returnValue.pFileName = this.mGetFileName(paramXMLData);
                returnValue.pInstance = this.mGetInstance(paramXMLData);
                returnValue.pUser = this.mGetUser(paramXMLData);
            }
            catch (Exception ex)
            {
                returnValue = new CBackupFields();
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mGetXMLInformation() : XmlData: " + paramXMLData, ex.Message, System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
            return returnValue;
        }


        /// <summary>
        /// Requests each host over plain HTTP in list order and stops at the first OK response.
        /// Returns false when every host fails or times out, and each failure is written to the
        /// event log. Nothing is rethrown.
        /// </summary>
        public bool mCheckInternet()
        {
            bool returnValue = false;
            try
            {
                List<string> listUrls = new List<string>();
                listUrls.Add("www.backup-vendor.example");
                listUrls.Add("www.microsoft.com");

                int index = 0;
                while (!returnValue && index < listUrls.Count)
                {
                    System.Net.HttpWebResponse response = null;
                    try
                    {
                        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://" + listUrls[index]);
                        // The timeout is 50,000 ms per host, so with both hosts unreachable a call
                        // can block for about 100 seconds.
                        request.Timeout = 50000;
                        request.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        request.MaximumAutomaticRedirections = 4;
                        // This property is counted in kilobytes, so response headers over 4 KB
                        // make the request fail for that host.
                        request.MaximumResponseHeadersLength = 4;
                        response = (System.Net.HttpWebResponse)request.GetResponse();
                        // The index moves on before the status check, so a non-OK status also
                        // leads to the next host.
                        index++;
                        returnValue = response.StatusCode.Equals(System.Net.HttpStatusCode.OK);
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mCheckInternet on While:", listUrls[index] + " " + ex.Message + " " + ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
                        index++;
                    }
                    finally
                    {
                        if (response != null)
                            response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                System.Diagnostics.EventLog.WriteEntry("ObbeZa.Class : CBackupProccess : mCheckInternet", ex.Message + " " + ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
            return returnValue;
        }



    }
}
