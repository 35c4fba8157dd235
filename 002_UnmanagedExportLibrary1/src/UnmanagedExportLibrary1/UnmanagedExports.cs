/*
 * Exposes backup helpers as native Cdecl entry points through DllExport, so unmanaged callers can
 * pass and receive wide strings. Encryption, hashing and splitting are handed to CCryptography and
 * CBackupProccess. Each exported call builds its own CBackupProccess, so no state carries between
 * calls. mSplitFile chains two of those steps: it splits a file, hashes each piece, and flattens
 * the results into strings.
 */
using System;
using System.Collections.Generic;
using RGiesecke.DllExport;
using System.Runtime.InteropServices;

namespace UnmanagedExportLibrary1
{
    public class UnmanagedExports
    {

        /// <summary>
        /// Has no DllExport attribute, so it is not a native entry point. It works on OLE
        /// Automation date numbers: 45000.5 plus 3 days gives 45003.5.
        /// </summary>
        public static double AddDays(double dateValue,
        int days)
        {
            DateTime value = DateTime.FromOADate(dateValue);
            value = value.AddDays(days);
            return value.ToOADate();
        }
            
        [DllExport("mEncrypt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string mEncrypt([MarshalAs(UnmanagedType.LPWStr)]string paramStringToEncrypt)
        {
            // Passes the string straight through; the marshalling attributes turn it into a wide
            // string for the native caller.
            return UnmanagedExportLibrary1.eldenoClass.CCryptography.mEncrypt(paramStringToEncrypt);
        }

        [DllExport("mCheckFileHash", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string mCheckFileHash([MarshalAs(UnmanagedType.LPWStr)]string paramFileName)
        {
            UnmanagedExportLibrary1.eldenoClass.CBackupProccess arlBP = new UnmanagedExportLibrary1.eldenoClass.CBackupProccess();
            string arlReturn = string.Empty;
            try
            {
                arlReturn = arlBP.mCheckFileHash(paramFileName);

            }
            catch (Exception exp)
            {
                // On failure the exception is rethrown, so the caller sees the error rather than
                // an empty result.
                arlReturn = string.Empty;
                throw exp;
            }
            return arlReturn;

        }

        [DllExport("mSplitFile", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public static string[] mSplitFile([MarshalAs(UnmanagedType.LPWStr)]string paramFileName, double paramNumberOfFiles)
        {
            string[] arlFileSplits;
            List<UnmanagedExportLibrary1.eldenoClass.CBackupFile> arlFileSplitsLst;
            UnmanagedExportLibrary1.eldenoClass.CBackupProccess arlBP = new UnmanagedExportLibrary1.eldenoClass.CBackupProccess();

            arlFileSplitsLst = arlBP.mSplitFile(paramFileName, paramNumberOfFiles);
            arlFileSplits = new string[arlFileSplitsLst.Count];


            for (int c = 0; c < arlFileSplits.Length; c++)
            {
                // Each piece is looked for in the source file's directory, joined with the piece's
                // own name.
                arlFileSplitsLst[c].pFileHash = arlBP.mCheckFileHash(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(paramFileName), arlFileSplitsLst[c].pFileName));
                // Builds one "hash,name,size" entry per piece, in the order the pieces were
                // returned. The array goes back to the caller as a SAFEARRAY of BSTR.
                arlFileSplits[c] = string.Format("{0},{1},{2}", arlFileSplitsLst[c].pFileHash,arlFileSplitsLst[c].pFileName, arlFileSplitsLst[c].pFileSize);
            }

            return arlFileSplits;
        }
        
    }

}
