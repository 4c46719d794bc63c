/*
 * Command-line lister that opens the one given path with both the MassLynx and the Nist reader.
 * For each reader it prints the library name, the record count, and every record with its mass,
 * info and peaks. Main reads every record from the start with GetRecords(NumberOfRecords) and
 * passes each list to Print, which writes it all to the console.
 */
using System;
using System.Collections.Generic;
using MassLynxClassLibrary;
using MassLynxClassLibrary.Library;
using NistClassLibrary;

namespace ListLibrary
{
    /// <summary>
    /// ListLibrary FILE: prints the library's name, its number of records and each record with its details and peaks,
    /// read through MassLynxLibraryFile and then through NistLibraryFile.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (MassLynxLibraryFile file = new MassLynxLibraryFile())
            using (NistLibraryFile nistFile = new NistLibraryFile())
            {
                // The || chain short-circuits: args[0] is read only when there is exactly one
                // argument, and the Nist reader is opened only after the MassLynx one succeeds. On
                // the early return the using blocks still dispose both readers.
                if (args.Length != 1 || !file.OpenLibrary(args[0], 0) || !nistFile.OpenLibrary(args[0], 0))
                {
                    Console.WriteLine("Cannot open the library file [{0}]: usage ListLibrary FILE", string.Join(" ", args));
                    return 1;
                }
                Print("MassLynx", file.GetLibraryName(), file.NumberOfRecords, file.GetRecords(file.NumberOfRecords));
                Print("Nist", nistFile.GetLibraryName(), nistFile.NumberOfRecords, nistFile.GetRecords(nistFile.NumberOfRecords));
                file.CloseLibrary();
                nistFile.CloseLibrary();
            }
            return 0;
        }

        private static void Print(string kind, string libraryName, int numberOfRecords, List<ILibraryRecord> records)
        {
            Console.WriteLine("{0} library {1}: {2} records", kind, libraryName, numberOfRecords);
            // A null record list is treated as empty, and so is a null pair list, which
            // GetMassIntenstiyPairs gives for an empty spectrum. So a record with no peaks prints
            // only its own line.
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
