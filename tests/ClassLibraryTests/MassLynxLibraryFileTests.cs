/*
 * Tests the MassLynx reader against the three-record file from TestLibrary.Write: Methane with
 * three peaks, Blank with none and Water with two. xUnit builds a new instance for each test, so
 * each test gets its own temporary file. That file is opened in the constructor and closed,
 * disposed and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using MassLynxClassLibrary;
using Xunit;

namespace ClassLibraryTests
{
    public class MassLynxLibraryFileTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the file already exists when the
        /// constructor opens it.
        /// </summary>
        private readonly string path = TestLibrary.Write();
        private readonly MassLynxLibraryFile file = new MassLynxLibraryFile();

        public MassLynxLibraryFileTests()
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
        public void OpenLibraryNamesTheFileAndRefusesAMissingOne()
        {
            Assert.Equal(Path.GetFileName(path), file.GetLibraryName());
            using (MassLynxLibraryFile missing = new MassLynxLibraryFile())
            {
                Assert.False(missing.OpenLibrary(path + ".missing", 0));
            }
        }

        [Fact]
        public void CreateRecordsAddsBlankRecords()
        {
            Assert.Equal(3, file.NumberOfRecords);
            // CreateRecords returns the new total: 3 records plus 2 gives 5, and the added record
            // at index 4 has an empty name.
            Assert.Equal(5, file.CreateRecords(2));
            Assert.Equal(5, file.NumberOfRecords);
            Assert.Equal("", file[4].Name);
        }

        [Fact]
        public void GetRecordsReadsFromTheStartAndThrowsPastTheCount()
        {
            Assert.Equal(new[] { "Methane", "Blank" }, file.GetRecords(2).Select(r => r.Name));
            // Asking for 4 of 3 records throws. Assert.Throws requires exactly System.Exception,
            // not a subclass.
            Assert.Throws<Exception>(() => file.GetRecords(4));
        }

        [Fact]
        public void GetRecordsBlockByBlockCutsTheCountAndGivesTheSameObjects()
        {
            // From start 1 with a maximum of 10, only 3 − 1 = 2 records exist, so the count is
            // cut. A later block call returns the very same object, and a start equal to the count
            // gives null.
            var block = file.GetRecordsBlockByBlock(1, 10);
            Assert.Equal(new[] { "Blank", "Water" }, block.Select(r => r.Name));
            Assert.Same(block[1], file.GetRecordsBlockByBlock(2, 1)[0]);
            Assert.Null(file.GetRecordsBlockByBlock(3, 1));
        }

        [Fact]
        public void IndexerGivesTheRecordAtIndexAndNullPastTheEnd()
        {
            Assert.Equal("Water", file[2].Name);
            Assert.Null(file[3]);
        }

        [Fact]
        public void RecordReadsItsDetails()
        {
            MassLynxLibraryRecord record = file[0];
            Assert.Equal("CH4", record.Formula);
            // The mass comes from the MW line and Info from the Text line.
            Assert.Equal(16f, record.Mass);
            Assert.Equal("from the test", record.Info);
            Assert.Equal("F1", record.Flags);
            Assert.Equal("none", record.Filter);
            Assert.Equal("Methane, 74-82-8, CH4, ", record.ToString());
            // This reader gives empty Synonyms and Comments even though the file has Synon and
            // Comments lines for Methane.
            Assert.Equal("", record.Synonyms);
            Assert.Equal("", record.Comments);
        }

        [Fact]
        public void SpectrumGivesPairsInFileOrderAndNullWhenEmpty()
        {
            MassLynxLibraryRecord record = file[0];
            Assert.Equal(3, record.SpectrumLength);
            var pairs = record.GetMassIntenstiyPairs(10);
            Assert.Equal(new[] { 12f, 15f, 16f }, pairs.Select(p => p.Mass));
            Assert.Equal(new[] { 30f, 880f, 999f }, pairs.Select(p => p.Intensity));
            // A maximum of 1 caps the result at one pair, and the peakless Blank record gives
            // null.
            Assert.Single(record.GetMassIntenstiyPairs(1));
            Assert.Null(file[1].GetMassIntenstiyPairs(10));
        }

        [Fact]
        public void ShowWritesRecordsAndPairsToTheDebugOutput()
        {
            // GetRecords logs a "Found" line. Show(false) logs only the record line, while
            // Show(true) also logs each peak as mass and intensity.
            string output = TestLibrary.DebugOutput(() => file.GetRecords(1));
            Assert.Contains("Found [1] MassLynx Library Records in [" + Path.GetFileName(path), output);
            output = TestLibrary.DebugOutput(() => file[0].Show(false));
            Assert.Contains("Methane, 74-82-8, CH4, ", output);
            Assert.DoesNotContain("15 880", output);
            output = TestLibrary.DebugOutput(() => { file[0].Show(true); file[1].Show(true); });
            Assert.Contains("15 880", output);
            Assert.Contains("Blank, , , ", output);
        }
    }
}
