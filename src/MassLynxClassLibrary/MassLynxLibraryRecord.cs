/*
 * Presents one native library record as an ILibraryRecord by keeping the record's address and its
 * parent file. Every querying property calls MassLynxLibraryInterface again with the parent's
 * current handle. Nothing is cached, and each read follows that handle, which is zero after the
 * parent's Dispose. Several members return fixed values instead of querying.
 */
using System;
using System.Collections.Generic;

namespace MassLynxClassLibrary
{
	public class MassLynxLibraryRecord : ILibraryRecord
    {
        private readonly MassLynxLibraryFile parentLibraryFile;
        private readonly IntPtr recordHandle = IntPtr.Zero;

        public MassLynxLibraryRecord(IntPtr recordHandle, MassLynxLibraryFile parentLibraryFile)
        {
            this.recordHandle = recordHandle;
            this.parentLibraryFile = parentLibraryFile;
        }

        /// <summary>
        /// Returns null for a zero address, so a block entry with no record yields null rather than
        /// a wrapper.
        /// </summary>
        public static MassLynxLibraryRecord CreateLibraryRecord(IntPtr ptrRecord, MassLynxLibraryFile parentMassLynxLibraryFile)
        {
            MassLynxLibraryRecord lynxRecord = null;
            if (ptrRecord != IntPtr.Zero)
            {
                lynxRecord = new MassLynxLibraryRecord(ptrRecord, parentMassLynxLibraryFile);
            }
            return lynxRecord;
        }
        
        public string Name { get { return MassLynxLibraryInterface.GetName(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Formula { get { return MassLynxLibraryInterface.GetFormula(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string CAS { get { return MassLynxLibraryInterface.GetCAS(parentLibraryFile.InstanceHandle, recordHandle); } }
		public string Info { get { return Text; } }
		/// <summary>
		/// These are fixed answers: CompoundMass, Synonyms and Comments give empty strings and CV
		/// gives zero, while Info reuses Text.
		/// </summary>
		public string CompoundMass { get { return ""; } }
		public float Mass { get { return (float)MassLynxLibraryInterface.GetMass(parentLibraryFile.InstanceHandle, recordHandle); } }
		public float CV { get { return 0; } }
		public string Synonyms { get { return ""; } }
		public string Comments { get { return ""; } }
        public string Filter { get { return MassLynxLibraryInterface.GetFilter(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Flags { get { return MassLynxLibraryInterface.GetFlags(parentLibraryFile.InstanceHandle, recordHandle); } }
        public string Text { get { return MassLynxLibraryInterface.GetText(parentLibraryFile.InstanceHandle, recordHandle); } }
		public int SpectrumLength { get { return MassLynxLibraryInterface.GetSpectrumLength(parentLibraryFile.InstanceHandle, recordHandle); } }
        /// <summary>
        /// Returns null when no pairs are delivered. Otherwise the interface call has replaced both
        /// arrays with arrays of the delivered length, so CreateList receives matching lengths and
        /// does not return null.
        /// </summary>
        public List<MassLynxClassLibrary.Library.MassIntensityPair> GetMassIntenstiyPairs(int maxNumber)
		{
			float[] pfMasses = new float[maxNumber];
			float[] pfIntensities = new float[maxNumber];
            if (MassLynxLibraryInterface.GetMassIntenstiyPairs(parentLibraryFile.InstanceHandle, recordHandle, ref pfMasses, ref pfIntensities, maxNumber) > 0)
			{
				return MassLynxClassLibrary.Library.MassIntensityPair.CreateList(pfMasses, pfIntensities);
			}
			return null;
		}
        /// <summary>
        /// Joins the fields with a trailing separator, so name A, CAS B and formula C give "A, B,
        /// C, ", and each part is a separate native query.
        /// </summary>
        public override string ToString()
        {
            return Name + ", " + CAS + ", " + Formula + ", ";
        }
        public void Show(bool detailed)
        {
            UtilityClassLibrary.QPDebug.WriteLine("{0}", ToString());
            if (detailed)
            {
                // Sizes the request by SpectrumLength, which costs one more native query before
                // the spectrum read.
                MassLynxClassLibrary.Library.MassIntensityPair.Show(GetMassIntenstiyPairs(SpectrumLength));
            }
        }
    }
}
