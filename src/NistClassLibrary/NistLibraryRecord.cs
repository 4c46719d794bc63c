/*
 * Managed view of one native Nist record that fulfils ILibraryRecord. Its getters call
 * NistLibraryInterface with the parent file's InstanceHandle and this record's pointer. Fields
 * with no native getter return fixed values, Info repeats Comments, and Show writes the record,
 * and optionally its peaks, to the debug output.
 */
using System;
using System.Collections.Generic;
using MassLynxClassLibrary.Library;

namespace NistClassLibrary
{
    /// <summary>
    /// Wraps one native Nist record pointer, in MassLynxLibraryRecord's pattern. Each property makes a fresh
    /// native call through the parent's current instance handle, and nothing is cached.
    /// </summary>
    public class NistLibraryRecord : MassLynxClassLibrary.ILibraryRecord
    {
        private readonly NistLibraryFile parentLibraryFile;
        private readonly IntPtr recordHandle = IntPtr.Zero;

        public NistLibraryRecord(IntPtr recordHandle, NistLibraryFile parentLibraryFile)
        {
            this.recordHandle = recordHandle;
            this.parentLibraryFile = parentLibraryFile;
        }

        /// <summary>
        /// Returns null for a zero pointer rather than a record whose every getter would pass that
        /// zero pointer to the native side.
        /// </summary>
        public static NistLibraryRecord CreateNistRecord(IntPtr ptrRecord, NistLibraryFile parentNistLibraryFile)
        {
            NistLibraryRecord nistRecord = null;
            if (ptrRecord != IntPtr.Zero)
            {
                nistRecord = new NistLibraryRecord(ptrRecord, parentNistLibraryFile);
            }
            return nistRecord;
        }

        public string Name { get { return NistLibraryInterface.GetName(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Formula { get { return NistLibraryInterface.GetFormula(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string CAS { get { return NistLibraryInterface.GetCAS(parentLibraryFile.InstanceHandle, recordHandle); } }
        /// <summary>
        /// Reading Info makes the same native call as Comments, so a record with "Comments:
        /// simplest alkane" gives that text for both.
        /// </summary>
        public string Info { get { return Comments; } }
        /// <summary>
        /// CompoundMass and CV make no native call: CompoundMass is always empty and CV is always
        /// zero.
        /// </summary>
        public string CompoundMass { get { return ""; } }
        public float CV { get { return 0; } }
        /// <summary>
        /// The native double is narrowed to float; for example, 16.0 becomes 16f.
        /// </summary>
        public float Mass { get { return (float)NistLibraryInterface.GetMass(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Synonyms { get { return NistLibraryInterface.GetSynonyms(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Comments { get { return NistLibraryInterface.GetComments(parentLibraryFile.InstanceHandle, recordHandle); } }
        public int SpectrumLength { get { return NistLibraryInterface.GetSpectrumLength(parentLibraryFile.InstanceHandle, recordHandle); } }
        /// <summary>
        /// Returns null when the spectrum is empty.
        /// </summary>
        public List<MassIntensityPair> GetMassIntenstiyPairs(int maxNumber)
        {
            // Arrays of maxNumber floats go in. They are replaced by arrays of the returned length
            // only when at least one pair was read.
            float[] pfMasses = new float[maxNumber];
            float[] pfIntensities = new float[maxNumber];
            // A count of zero or less, as for a record with "Num Peaks: 0", returns null rather
            // than an empty list.
            if (NistLibraryInterface.GetMassIntenstiyPairs(parentLibraryFile.InstanceHandle, recordHandle, ref pfMasses, ref pfIntensities, maxNumber) > 0)
            {
                return MassIntensityPair.CreateList(pfMasses, pfIntensities);
            }
            return null;
        }
        public override string ToString()
        {
            // Always four segments with a trailing ", ": Methane gives "Methane, 74-82-8, CH4, ",
            // and a record with no CAS or formula gives "Blank, , , ".
            return Name + ", " + CAS + ", " + Formula + ", ";
        }
        public void Show(bool detailed)
        {
            UtilityClassLibrary.QPDebug.WriteLine("{0}", ToString());
            if (detailed)
            {
                // The detailed form asks for SpectrumLength pairs, so the whole spectrum is shown
                // rather than a capped part of it.
                MassIntensityPair.Show(GetMassIntenstiyPairs(SpectrumLength));
            }
        }
    }
}
