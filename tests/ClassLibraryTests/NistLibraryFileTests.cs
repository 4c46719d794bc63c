/*
 * Runs the Nist reader over the same kind of per-test temporary file as the MassLynx tests. Unlike
 * that reader, this one returns synonyms and comments. Its GetRecords(start, count) overload clips
 * at the end of the library and writes each record, with its peaks, to the debug output.
 */
using System;
using System.IO;
using System.Linq;
using MassLynxClassLibrary;
using NistClassLibrary;
using Xunit;

namespace ClassLibraryTests
{
    public class NistLibraryFileTests : IDisposable
    {
        private readonly string path = TestLibrary.Write();
        private readonly NistLibraryFile file = new NistLibraryFile();

        public NistLibraryFileTests()
        {
            Assert.True(file.OpenLibrary(path, 0));
        }

        public void Dispose()
        {
            file.CloseLibrary();
            file.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void OpensNamesCountsAndCreatesRecords()
        {
            Assert.Equal(Path.GetFileName(path), file.GetLibraryName());
            using (NistLibraryFile missing = new NistLibraryFile())
            {
                Assert.False(missing.OpenLibrary(path + ".missing", 0));
            }
            Assert.Equal(3, file.NumberOfRecords);
            Assert.Equal(5, file.CreateRecords(2));
            Assert.Equal("", file[4].Name);
        }

        [Fact]
        public void ReadsRecordsFromTheStartByBlockAndByIndex()
        {
            Assert.Equal(new[] { "Methane", "Blank" }, file.GetRecords(2).Select(r => r.Name));
            var block = file.GetRecordsBlockByBlock(1, 10);
            Assert.Equal(new[] { "Blank", "Water" }, block.Select(r => r.Name));
            // The indexer and a block read hand back the same object for index 2.
            Assert.Same(block[1], file[2]);
            Assert.Null(file.GetRecordsBlockByBlock(3, 1));
            Assert.Null(file[3]);
        }

        [Fact]
        public void GetRecordsFromAStartShowsEachRecord()
        {
            // Reading from start 1 logs each record in detail, so Water's peak "18 999" appears.
            string output = TestLibrary.DebugOutput(() => Assert.Equal(new[] { "Blank", "Water" }, file.GetRecords(1, 2).Select(r => r.Name)));
            Assert.Contains("Blank, , , ", output);
            Assert.Contains("Water, , H2O, ", output);
            Assert.Contains("18 999", output);
            // A count of 5 from start 2 is clipped to the one remaining record. GetRecords(0)
            // gives an empty list, not null.
            Assert.Equal(new[] { "Water" }, file.GetRecords(2, 5).Select(r => r.Name));
            Assert.Empty(file.GetRecords(0));
            output = TestLibrary.DebugOutput(() => file.GetRecordsBlockByBlock(0, 1));
            Assert.Contains("Found [1] Nist Library Records in [" + Path.GetFileName(path), output);
        }

        [Fact]
        public void RecordReadsItsDetailsAndSpectrum()
        {
            ILibraryRecord record = file[0];
            Assert.Equal("Methane, 74-82-8, CH4, ", record.ToString());
            Assert.Equal(16f, record.Mass);
            // The two Synon lines come back joined by "; ".
            Assert.Equal("Marsh gas; R 50", record.Synonyms);
            Assert.Equal("simplest alkane", record.Comments);
            Assert.Equal("simplest alkane", record.Info);
            Assert.Equal(3, record.SpectrumLength);
            Assert.Equal(new[] { 12f, 15f, 16f }, record.GetMassIntenstiyPairs(10).Select(p => p.Mass));
            // The Blank record's empty spectrum gives null.
            Assert.Null(file[1].GetMassIntenstiyPairs(10));
        }
    }
}
