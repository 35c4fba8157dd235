/*
 * xUnit tests of the backup library. They cover reading request XML, hashing, splitting files into
 * chunks and joining them, storing and reading files on the server, deleting, the internet check
 * and string encryption. They also check that the records serialize under their contract names.
 * The file tests work on fresh temp folders from TestFiles, so no test sees another's files. The
 * internet test changes the process-wide default web proxy and puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using ObbeZa.Class;
using Xunit;

namespace Tests
{
    static class TestFiles
    {
        public static string mNewFolder()
        {
            // The "N" form of a new GUID makes the folder name unique on every call. The folder is
            // returned with a trailing separator so that callers can append file names directly.
            string lFolder = Path.Combine(Path.GetTempPath(), "obbeza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            return lFolder + Path.DirectorySeparatorChar;
        }

        public static byte[] mNewFile(string paramFileName, int paramLength)
        {
            byte[] lData = new byte[paramLength];
            // The generator is seeded with the length, so files of equal length get identical
            // bytes, and a test can rebuild the expected content.
            new Random(paramLength).NextBytes(lData);
            File.WriteAllBytes(paramFileName, lData);
            return lData;
        }
    }

    public class BackupRequestTests
    {
        /// <summary>
        /// Usuario and Instancia are attributes and the rest are child elements; BackupNotifyeMail
        /// "S" is read as true.
        /// </summary>
        private const string REQUEST = "<Backup Usuario=\"ana\" Instancia=\"7\"><BackUpName>Bk_1_App_Co.bak</BackUpName>" +
                                       "<BackupType>F</BackupType><BackupNotifyeMail>S</BackupNotifyeMail>" +
                                       "<EmailAddress>ana@example.org</EmailAddress><DownloadBackupPath>/srv/down</DownloadBackupPath></Backup>";

        [Fact]
        public void XmlRequestGivesItsFields()
        {
            CBackupProccess lProcess = new CBackupProccess();
            CBackupFields lFields = lProcess.mGetXMLInformation(REQUEST);

            Assert.Equal("ana", lFields.pUser);
            Assert.Equal("7", lFields.pInstance);
            Assert.Equal("Bk_1_App_Co.bak", lFields.pFileName);
            Assert.Equal("F", lFields.pBackupType);
            Assert.True(lFields.pBackupNotifyeMail);
            Assert.Equal("ana@example.org", lFields.pEmailAddress);
            Assert.Equal("/srv/down", lProcess.mGetDownloadBackupPath(REQUEST));
            // Changing the flag to "N" makes it read as false.
            Assert.False(lProcess.mGetBackupNotifyeMail(REQUEST.Replace(">S<", ">N<")));
            // An unclosed element throws XmlException rather than giving partial fields.
            Assert.Throws<XmlException>(() => lProcess.mGetXMLInformation("<Backup Usuario=\"ana\">"));
        }

        [Fact]
        public void PendingListGivesTheFileAndItsChunks()
        {
            // iBackUp gives the backup's name and size, and each Chunk element gives one chunk
            // entry, kept in document order.
            CBackupFile lFile = new CBackupProccess().mReadBackupListFileNames(
                "<Pending><iBackUp><BackUpName>Bk_1.bak</BackUpName><BackUpSize>300</BackUpSize>" +
                "<Chunk><ChunkName>Bk_1.bak_0.hbk</ChunkName><ChunkSize>200</ChunkSize></Chunk>" +
                "<Chunk><ChunkName>Bk_1.bak_1.hbk</ChunkName><ChunkSize>100</ChunkSize></Chunk></iBackUp></Pending>");

            Assert.Equal("Bk_1.bak", lFile.pFileName);
            Assert.Equal(300, lFile.pFileSize);
            Assert.Equal(new[] { "Bk_1.bak_0.hbk", "Bk_1.bak_1.hbk" }, lFile.pChunkList.Select(x => x.pFileName));
            Assert.Equal(new double[] { 200, 100 }, lFile.pChunkList.Select(x => x.pFileSize));
        }

        [Fact]
        public void AppAndCompanyAreTheThirdAndFourthFields()
        {
            CBackupProccess lProcess = new CBackupProccess();

            // Fields are split on underscores: "Bk_1_App_Co_2024.bak" gives Bk, 1, App, Co and
            // 2024.bak, so index 2 is App and index 3 is Co.
            Assert.Equal("App", lProcess.mGetApp("Bk_1_App_Co_2024.bak"));
            Assert.Equal("Co", lProcess.mGetCompany("Bk_1_App_Co_2024.bak"));
            // "Bk_1_App" has only three fields, so there is no fourth field to take as the
            // company.
            Assert.ThrowsAny<Exception>(() => lProcess.mGetCompany("Bk_1_App"));
        }
    }

    public class FileTests
    {
        private readonly CBackupProccess fProcess = new CBackupProccess();

        [Fact]
        public void HashIsMd5InDashedForm()
        {
            string lFileName = TestFiles.mNewFolder() + "abc.bak";
            File.WriteAllText(lFileName, "abc");

            // Expects the 16 hash bytes as uppercase hex pairs joined by dashes. A missing file
            // throws instead of giving a hash.
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", fProcess.mCheckFileHash(lFileName));
            Assert.Throws<FileNotFoundException>(() => fProcess.mCheckFileHash(lFileName + ".missing"));
        }

        [Theory]
        [InlineData(150000, 3, false)] // the last chunk is added after the read loop
        [InlineData(200000, 2, true)] // the last chunk is closed inside the read loop; a relative folder
        public void SplitGivesChunksWithTheirSizes(int paramLength, int paramChunks, bool paramRelative)
        {
            // The relative case creates the folder under the current directory; Name gives only
            // the folder's own name, so the path stays relative.
            string lFolder = paramRelative ? Directory.CreateDirectory("split-" + Guid.NewGuid().ToString("N")).Name + "/" : TestFiles.mNewFolder();
            string lFileName = lFolder + "a.bak";
            TestFiles.mNewFile(lFileName, paramLength);

            List<CBackupFile> lChunks = fProcess.mSplitFile(lFileName, paramChunks);

            // Chunk names are the source name plus "_k.hbk", numbered from 0 with no gaps.
            Assert.Equal(Enumerable.Range(0, lChunks.Count).Select(k => "a.bak_" + k + ".hbk"), lChunks.Select(x => x.pFileName));
            foreach (CBackupFile lChunk in lChunks)
                Assert.Equal(new FileInfo(Path.GetDirectoryName(lFileName) + "/" + lChunk.pFileName).Length, lChunk.pFileSize);
            // The sizes add up to the source length, so no bytes are lost or doubled.
            Assert.Equal(paramLength, lChunks.Sum(x => x.pFileSize));
        }

        [Fact]
        public void JoinRebuildsTheFileAndChecksItsHash()
        {
            string lFileName = TestFiles.mNewFolder() + "a.bak";
            byte[] lData = TestFiles.mNewFile(lFileName, 300000);
            string lHash = fProcess.mCheckFileHash(lFileName);
            // "a.bak2" begins with "a.bak", so its chunk "a.bak2_0.hbk" lies where a loose name
            // match would pick it up.
            TestFiles.mNewFile(lFileName + "2", 1000); // another backup's chunk beside them is not joined
            fProcess.mSplitFile(lFileName + "2", 1);

            fProcess.mSplitFile(lFileName, 3);
            File.Delete(lFileName);
            Assert.True(fProcess.mJoinFile(lFileName, lHash));
            Assert.Equal(lData, File.ReadAllBytes(lFileName));
            // After a good join, only the other backup's chunk is left, so the joined chunks are
            // deleted.
            Assert.Equal(new[] { "a.bak2_0.hbk" }, Directory.GetFiles(Path.GetDirectoryName(lFileName), "*.hbk").Select(Path.GetFileName));

            fProcess.mSplitFile(lFileName, 3);
            File.Delete(lFileName);
            // A hash that does not match makes the join return false.
            Assert.False(fProcess.mJoinFile(lFileName, "00-00"));

            // a chunk that cannot be read is kept, and the join says false
            fProcess.mSplitFile(lFileName, 3);
            File.Delete(lFileName);
            // FileShare.None keeps chunk 1 open with no sharing, so the join cannot read it while
            // this block runs.
            using (new FileStream(lFileName + "_1.hbk", FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.False(fProcess.mJoinFile(lFileName, lHash));
            Assert.True(File.Exists(lFileName + "_1.hbk"));
        }

        [Fact]
        public void SplitThatCannotWriteAChunkThrowsAndLeavesNoChunk()
        {
            // both libraries' copies of mSplitFile
            foreach (Func<string, object> lSplit in new Func<string, object>[] { x => fProcess.mSplitFile(x, 2), x => UnmanagedExportLibrary1.UnmanagedExports.mSplitFile(x, 2) })
            {
                string lFileName = TestFiles.mNewFolder() + "a.bak";
                TestFiles.mNewFile(lFileName, 200000);
                // A directory with the second chunk's name makes writing that chunk fail partway
                // through the split.
                Directory.CreateDirectory(lFileName + "_1.hbk");

                Assert.ThrowsAny<Exception>(() => lSplit(lFileName));
                // The chunk already written before the failure must not be left behind.
                Assert.False(File.Exists(lFileName + "_0.hbk"));
            }
        }
    }

    public class ServerTests
    {
        private readonly CBackupProccess fProcess = new CBackupProccess();

        [Fact]
        public void UploadedChunkIsStoredUnderItsInstance()
        {
            string lBackupPath = TestFiles.mNewFolder();
            CFileTransferRequest lRequest = new CFileTransferRequest { pFileName = "a.bak_0.hbk", pData = new byte[] { 1, 2, 3 }, pInstance = 4 };

            Assert.True(fProcess.mSetStream(lRequest, lBackupPath));
            // The file is stored in a subfolder named after pInstance, here 4, under the backup
            // path.
            Assert.Equal(lRequest.pData, File.ReadAllBytes(lBackupPath + "4/a.bak_0.hbk"));

            lRequest.pFileName = "../escaped.bin";
            // A name that climbs out with ".." is refused with UnauthorizedAccessException, and
            // nothing is written outside the backup path.
            Assert.Throws<UnauthorizedAccessException>(() => fProcess.mSetStream(lRequest, lBackupPath));
            Assert.False(File.Exists(lBackupPath + "escaped.bin"));
        }

        [Fact]
        public void StoredFileIsReadForDownload()
        {
            string lBackupPath = TestFiles.mNewFolder();
            fProcess.mSetStream(new CFileTransferRequest { pFileName = "Bk_1.bak", pData = new byte[] { 9, 8, 7 }, pInstance = 2 }, lBackupPath);

            // The instance is passed as text here, and the bytes come from the same instance
            // folder that mSetStream wrote to.
            Assert.Equal(new byte[] { 9, 8, 7 }, fProcess.mGetStream("Bk_1.bak", lBackupPath, "2"));
        }

        [Fact]
        public void BackupFilesAreDeleted()
        {
            string lBackupPath = TestFiles.mNewFolder();
            File.WriteAllText(lBackupPath + "a.bak_0.hbk", "x");
            File.WriteAllText(lBackupPath + "a.bak_1.hbk", "y");
            Directory.CreateDirectory(lBackupPath + "3");
            File.WriteAllText(lBackupPath + "3/Bk_1.bak", "z");

            // The list overload deletes each named chunk directly in the given folder.
            Assert.True(fProcess.mDeleteFiles(new List<CBackupFile> { new CBackupFile { pFileName = "a.bak_0.hbk" }, new CBackupFile { pFileName = "a.bak_1.hbk" } }, lBackupPath));
            // The XML overload deletes BackUpName inside the Instancia subfolder, here 3.
            Assert.True(fProcess.mDeleteFiles("<Backup Usuario=\"ana\" Instancia=\"3\"><BackUpName>Bk_1.bak</BackUpName></Backup>", lBackupPath));
            // The recursive search checks that both overloads left no file anywhere under the
            // path.
            Assert.Empty(Directory.GetFiles(lBackupPath, "*", SearchOption.AllDirectories));
        }
    }

    public class InternetTests
    {
        [Fact]
        public void InternetIsThereWhenTheRequestAnswers200()
        {
            // DefaultWebProxy is process-wide, so it is saved here and restored in the finally
            // block.
            IWebProxy lProxy = WebRequest.DefaultWebProxy;
            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // port number can be reused below.
            TcpListener lFreePort = new TcpListener(IPAddress.Loopback, 0);
            lFreePort.Start();
            int lPort = ((IPEndPoint)lFreePort.LocalEndpoint).Port;
            lFreePort.Stop();
            try
            {
                // A proxy on a port with no listener makes the check's request fail, so
                // mCheckInternet must return false.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + lPort + "/");
                Assert.False(new CBackupProccess().mCheckInternet());

                using (HttpListener lListener = new HttpListener())
                {
                    // The "*" host matches any host, so the request sent through the proxy on this
                    // port is accepted.
                    lListener.Prefixes.Add("http://*:" + lPort + "/");
                    lListener.Start();
                    // The thread answers exactly one request, with status 200, which is all the
                    // check below needs.
                    new Thread(() =>
                    {
                        HttpListenerContext lContext = lListener.GetContext();
                        lContext.Response.StatusCode = 200;
                        lContext.Response.Close();
                    }).Start();
                    Assert.True(new CBackupProccess().mCheckInternet());
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = lProxy;
            }
        }
    }

    public class CryptographyTests
    {
        [Fact]
        public void StringsRoundTripAndBadTextThrows()
        {
            // The "ñ" checks that non-ASCII text survives the round trip.
            string lEncrypted = CCryptography.mEncrypt("clave secreta ñ");

            Assert.NotEqual("clave secreta ñ", lEncrypted);
            Assert.Equal("clave secreta ñ", CCryptography.mDecrypt(lEncrypted));
            // Empty text stays empty both ways.
            Assert.Equal(String.Empty, CCryptography.mEncrypt(String.Empty));
            Assert.Equal(String.Empty, CCryptography.mDecrypt(String.Empty));
            // Text that is not base64 throws, and the message names mDecrypt().
            Assert.Contains("mDecrypt()", Assert.ThrowsAny<Exception>(() => CCryptography.mDecrypt("not base64!")).Message);
        }
    }

    public class ContractTests
    {
        /// <summary>
        /// Serializes the record, checks the root element and the listed inner element names in the
        /// XML text, and reads the record back.
        /// </summary>
        private static T mRoundTrip<T>(T paramRecord, string paramContractName, params string[] paramInnerNames)
        {
            DataContractSerializer lSerializer = new DataContractSerializer(typeof(T));
            using (MemoryStream lStream = new MemoryStream())
            {
                lSerializer.WriteObject(lStream, paramRecord);
                string lXml = Encoding.UTF8.GetString(lStream.ToArray());
                Assert.StartsWith("<" + paramContractName + " ", lXml);
                foreach (string lName in paramInnerNames)
                    Assert.Contains("<" + lName + ">", lXml);
                // Writing leaves the stream at its end, so it is rewound before ReadObject.
                lStream.Position = 0;
                return (T)lSerializer.ReadObject(lStream);
            }
        }

        [Fact]
        public void RecordsTravelUnderTheirContractNames()
        {
            CBackupFile lFile = mRoundTrip(new CBackupFile { pFileName = "Bk_1.bak", pFileSize = 300, pFileHash = "AB", pBackupType = "F",
                                                             pBackupNotyfyeMail = true, pEmailAddress = "ana@example.org",
                                                             pChunkList = { new CBackupFile { pFileName = "Bk_1.bak_0.hbk", pFileSize = 300 } } }, "BackupFile", "BackupFile");
            // Boxed values compare by exact type, so the sizes must be written as 300.0 because
            // pFileSize is a double.
            Assert.Equal(new object[] { "Bk_1.bak", 300.0, "AB", "F", true, "ana@example.org", "Bk_1.bak_0.hbk", 300.0 },
                         new object[] { lFile.pFileName, lFile.pFileSize, lFile.pFileHash, lFile.pBackupType, lFile.pBackupNotyfyeMail,
                                        lFile.pEmailAddress, lFile.pChunkList.Single().pFileName, lFile.pChunkList.Single().pFileSize });

            CPendingInfo lPending = mRoundTrip(new CPendingInfo { pInstance = 3, pIdTransaction = 12, pTransactionType = "U", pChunkSize = 65536, pRegistryKey = "K",
                                                                  pPendingInfoDetailList = { new CPendingInfoDetail { pDataType = "B", pXMLData = "<x/>" } } }, "PendingInfo", "PendingInfoDetail");
            // 12L and 65536.0 match the long and double types of pIdTransaction and pChunkSize.
            Assert.Equal(new object[] { 3, 12L, "U", 65536.0, "K", "B", "<x/>" },
                         new object[] { lPending.pInstance, lPending.pIdTransaction, lPending.pTransactionType, lPending.pChunkSize, lPending.pRegistryKey,
                                        lPending.pPendingInfoDetailList.Single().pDataType, lPending.pPendingInfoDetailList.Single().pXMLData });

            CFileTransferRequest lRequest = mRoundTrip(new CFileTransferRequest { pFileName = "a.hbk", pData = new byte[] { 1, 2 }, pInstance = 5, pRegistryKey = "K" }, "FileTransferRequest");
            // The byte array is compared through base64: { 1, 2 } gives "AQI=".
            Assert.Equal(new object[] { "a.hbk", "AQI=", 5, "K" },
                         new object[] { lRequest.pFileName, Convert.ToBase64String(lRequest.pData), lRequest.pInstance, lRequest.pRegistryKey });
        }
    }
}
