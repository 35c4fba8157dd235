/*
 * Checks that the export library agrees with the client library. Its encrypted text decrypts with
 * CCryptography and its file hash is identical. Its split entries give each chunk's hash, name and
 * size, and its own join rebuilds the file while leaving alone another backup's chunk and a chunk
 * it cannot read. AddDays works on OLE automation dates.
 */
using System.IO;
using System.Linq;
using UnmanagedExportLibrary1;
using Xunit;

namespace Tests
{
    public class UnmanagedExportsTests
    {
        [Fact]
        public void EncryptedTextIsReadBackByTheClientLibrary()
        {
            Assert.Equal("clave ñ", ObbeZa.Class.CCryptography.mDecrypt(UnmanagedExports.mEncrypt("clave ñ")));
        }

        [Fact]
        public void HashIsTheClientLibrarysHash()
        {
            string lFileName = TestFiles.mNewFolder() + "a.bak";
            TestFiles.mNewFile(lFileName, 1000);

            Assert.Equal(new ObbeZa.Class.CBackupProccess().mCheckFileHash(lFileName), UnmanagedExports.mCheckFileHash(lFileName));
        }

        [Fact]
        public void SplitGivesHashNameAndSizeOfEachChunk()
        {
            string lFolder = TestFiles.mNewFolder();
            string lFileName = lFolder + "Bk_X.bak";
            byte[] lData = TestFiles.mNewFile(lFileName, 170000);
            string lHash = UnmanagedExports.mCheckFileHash(lFileName);

            // Each entry is "hash,name,size" separated by commas.
            string[][] lEntries = UnmanagedExports.mSplitFile(lFileName, 2).Select(x => x.Split(',')).ToArray();

            Assert.Equal(new[] { "Bk_X.bak_0.hbk", "Bk_X.bak_1.hbk" }, lEntries.Select(x => x[1]));
            foreach (string[] lEntry in lEntries)
                Assert.Equal(UnmanagedExports.mCheckFileHash(lFolder + lEntry[1]), lEntry[0]);
            Assert.Equal(170000, lEntries.Sum(x => double.Parse(x[2])));

            // "Bk_X.bak2_0.hbk" starts like this backup's chunks, but the join must not take it.
            TestFiles.mNewFile(lFileName + "2", 1000); // another backup's chunk beside them is not joined
            UnmanagedExports.mSplitFile(lFileName + "2", 1);
            File.Delete(lFileName);
            Assert.True(new UnmanagedExportLibrary1.eldenoClass.CBackupProccess().mJoinFile(lFileName, lHash));
            Assert.Equal(lData, File.ReadAllBytes(lFileName));

            // a chunk that cannot be read is kept, and the join says false
            UnmanagedExports.mSplitFile(lFileName, 2);
            File.Delete(lFileName);
            // The chunk is held open with no sharing, so the join returns false and keeps the
            // chunk.
            using (new FileStream(lFileName + "_1.hbk", FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.False(new UnmanagedExportLibrary1.eldenoClass.CBackupProccess().mJoinFile(lFileName, lHash));
            Assert.True(File.Exists(lFileName + "_1.hbk"));
        }

        [Fact]
        public void AddDaysShiftsAnAutomationDate()
        {
            // Adding 2 days to 45000.5 gives 45002.5, so the fraction, here half a day, is kept.
            Assert.Equal(45002.5, UnmanagedExports.AddDays(45000.5, 2));
        }
    }
}
