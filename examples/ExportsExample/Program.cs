using System;
using UnmanagedExportLibrary1;

namespace ExportsExample
{
    /// <summary>
    /// Does the native caller's part: calls each export of UnmanagedExports as a plain static
    /// method, since no native export table is made here.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("ExportsExample.exe FILE TEXT");
                return 2;
            }
            try
            {
                Console.WriteLine("mEncrypt: {0}", UnmanagedExports.mEncrypt(args[1]));
                Console.WriteLine("mCheckFileHash: {0}", UnmanagedExports.mCheckFileHash(args[0]));
                foreach (string lEntry in UnmanagedExports.mSplitFile(args[0], 3))
                    Console.WriteLine("mSplitFile: {0}", lEntry);
                Console.WriteLine("AddDays: {0}", UnmanagedExports.AddDays(DateTime.Today.ToOADate(), 1));
                return 0;
            }
            catch (Exception eException)
            {
                Console.WriteLine(eException.Message);
                return 1;
            }
        }
    }
}
