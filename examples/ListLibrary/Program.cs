using System;
using System.Collections.Generic;
using MassLynxClassLibrary;
using MassLynxClassLibrary.Library;

namespace ListLibrary
{
    /// <summary>
    /// ListLibrary FILE: prints the library's name, its number of records and each record with its details and peaks.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (MassLynxLibraryFile file = new MassLynxLibraryFile())
            {
                if (args.Length != 1 || !file.OpenLibrary(args[0], 0))
                {
                    Console.WriteLine("Cannot open the library file [{0}]: usage ListLibrary FILE", string.Join(" ", args));
                    return 1;
                }
                Print(file.GetLibraryName(), file.NumberOfRecords, file.GetRecords(file.NumberOfRecords));
                file.CloseLibrary();
            }
            return 0;
        }

        private static void Print(string libraryName, int numberOfRecords, List<ILibraryRecord> records)
        {
            Console.WriteLine("{0}: {1} records", libraryName, numberOfRecords);
            foreach (ILibraryRecord record in records ?? new List<ILibraryRecord>())
            {
                Console.WriteLine("{0} mass {1}, {2}", record, record.Mass, record.Info);
                foreach (MassIntensityPair pair in record.GetMassIntenstiyPairs(record.SpectrumLength) ?? new List<MassIntensityPair>())
                {
                    Console.WriteLine("  {0} {1}", pair.Mass, pair.Intensity);
                }
            }
        }
    }
}
