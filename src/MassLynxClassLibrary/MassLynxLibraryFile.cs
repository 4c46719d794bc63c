/*
 * Wraps one native library-reading instance. The constructor creates it, every method passes its
 * handle to MassLynxLibraryInterface, and Dispose destroys it and zeroes the handle, so all calls
 * belong between construction and Dispose. Records come back from the native side as one
 * contiguous block. Copy turns the block's start and element size into one address per record, and
 * each address is wrapped as a MassLynxLibraryRecord. A dictionary keyed by address keeps those
 * wrappers, so reading the same native record again returns the same managed object.
 */
using System;
using System.Collections.Generic;

namespace MassLynxClassLibrary
{
    public class MassLynxLibraryFile : IDisposable
    {
        public const int PROCESSBLOCK = 500;
        public IntPtr InstanceHandle { get { return instanceHandle; } }

        protected IntPtr instanceHandle = IntPtr.Zero;

        private readonly Dictionary<IntPtr, MassLynxLibraryRecord> LibraryRecordMap =
            new Dictionary<IntPtr, MassLynxLibraryRecord>();

        public MassLynxLibraryFile()
        {
            instanceHandle = MassLynxLibraryInterface.CreateInstance();
        }

        #region IDisposable Members

        /// <summary>
        /// After this the handle is zero, and any later call passes that zero to the native side.
        /// Records created earlier read the handle from this object, so they see the zero too.
        /// </summary>
        public virtual void Dispose()
        {
            MassLynxLibraryInterface.DestroyInstance(instanceHandle);
            instanceHandle = IntPtr.Zero;
        }

        #endregion

        public bool OpenLibrary(string lpszFileName, uint nOpenFlags)
        {
            return MassLynxLibraryInterface.OpenLibrary(instanceHandle, lpszFileName, nOpenFlags);
        }

        public bool CloseLibrary()
        {
            return MassLynxLibraryInterface.CloseLibrary(instanceHandle);
        }

        public string GetLibraryName()
        {
            return MassLynxLibraryInterface.GetLibraryName(instanceHandle);
        }

        /// <summary>
        /// Asks the native side on each read and caches nothing, so the value follows whatever the
        /// instance currently holds.
        /// </summary>
        public int NumberOfRecords
        {
            get
            {
                return MassLynxLibraryInterface.GetLength(instanceHandle);
            }
        }

        public int CreateRecords(int numRecords)
        {
            return MassLynxLibraryInterface.CreateRecords(instanceHandle, numRecords);
        }

        /// <summary>
        /// Reads numRecords records from startIndex, first capping the count at the library's
        /// length. Asking for 900 from a 600-record library therefore asks the native side for 600.
        /// Returns null when the native call reports no records.
        /// </summary>
        public List<ILibraryRecord> GetRecordsBlockByBlock(int startIndex, int numRecords)
        {
            // Limit to the number of records available
            if (numRecords > NumberOfRecords)
            {
                numRecords = NumberOfRecords;
            }
            IntPtr pRecords = IntPtr.Zero;
            int sizeOfObject = 0;
            int nReturned = MassLynxLibraryInterface.GetRecordsBlockByBlock(instanceHandle, out pRecords, startIndex, numRecords, out sizeOfObject);
            if (nReturned > 0)
            {
                // Prepare the new list of records
                List<ILibraryRecord> rec = new List<ILibraryRecord>(nReturned);
                IntPtr[] intPtrRecords = new IntPtr[nReturned];
                // The native call hands back only the first record's address and the record size;
                // Copy expands these into nReturned addresses.
                Copy(pRecords, intPtrRecords, nReturned, sizeOfObject);
                UtilityClassLibrary.QPDebug.WriteLine("Found [{0}] MassLynx Library Records in [{1}]", nReturned, MassLynxLibraryInterface.GetLibraryName(instanceHandle) + "]");
                for (int n = 0; n < nReturned; n++)
                {
                    rec.Add(GetLibraryRecordUsingIntPtr(intPtrRecords[n]));
                }
                return rec;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetRecordsBlockByBlock, a count above the library's length throws rather than
        /// being capped, and no start index is passed to the native call.
        /// </summary>
        public List<ILibraryRecord> GetRecords(int numRecords)
        {
            // Fail if more records are requested than available
            if (numRecords > NumberOfRecords)
            {
                throw new System.Exception("Error : Request for Maximum number of MassLynx Library records exceeded in library" + 
                    MassLynxLibraryInterface.GetLibraryName(instanceHandle));
            }
            IntPtr pRecords = IntPtr.Zero;
            int sizeOfObject = 0;
            int nReturned = MassLynxLibraryInterface.GetRecords(instanceHandle, out pRecords, numRecords, out sizeOfObject);
            if (nReturned > 0)
            {
                // Prepare the new list of records
                List<ILibraryRecord> rec = new List<ILibraryRecord>(numRecords);
                IntPtr[] intPtrRecords = new IntPtr[nReturned];
                Copy(pRecords, intPtrRecords, nReturned, sizeOfObject);
                UtilityClassLibrary.QPDebug.WriteLine("Found [{0}] MassLynx Library Records in [{1}]", nReturned, MassLynxLibraryInterface.GetLibraryName(instanceHandle) + "]");
                for (int n = 0; n < nReturned; n++)
                {
                    rec.Add(GetLibraryRecordUsingIntPtr(intPtrRecords[n]));
                }
                return rec;
            }
            return null;
        }

        /// <summary>
        /// Steps from the first address by sizeOfObject bytes per record, so a start of 4000 with
        /// size 40 and three records gives 4000, 4040 and 4080. Index 0 is written without a check,
        /// so numRecords must be at least one, which both callers ensure by testing nReturned
        /// first.
        /// </summary>
        private static void Copy(IntPtr sourcePtr, IntPtr[] destinationPtrList, int numRecords, int sizeOfObject)
        {
            IntPtr pRec = sourcePtr;
            destinationPtrList[0] = pRec;
            for (int n = 1; n < numRecords; n++)
            {
                pRec = new IntPtr(pRec.ToInt64() + sizeOfObject);
                destinationPtrList[n] = pRec;
            }

        }

        /// <summary>
        /// Returns the record at index, read through GetRecordsBlockByBlock, or null past the end.
        /// </summary>
        public MassLynxLibraryRecord this[int index]
        {
            get
            {
                if (index >= NumberOfRecords)
                {
                    // Not great practice but avoid exceptions
                    return null;
                }
                // Reads a block of one record at index. The cast holds because every wrapper this
                // class builds is a MassLynxLibraryRecord.
                return (MassLynxLibraryRecord)GetRecordsBlockByBlock(index, 1)[0];
            }
        }

        /// <summary>
        /// A zero address gives a null record from CreateLibraryRecord, and that null is cached
        /// under the zero key like any other entry.
        /// </summary>
        private MassLynxLibraryRecord GetLibraryRecordUsingIntPtr(IntPtr intPtrRec)
        {
            MassLynxLibraryRecord massLynxLibraryRecord;
            // Check to see if intPtr has already been used ?
            if (!LibraryRecordMap.TryGetValue(intPtrRec, out massLynxLibraryRecord))
            {
                // Store this new MassLynxLibraryRecord
                massLynxLibraryRecord = MassLynxLibraryRecord.CreateLibraryRecord(intPtrRec, this);
                LibraryRecordMap.Add(intPtrRec, massLynxLibraryRecord);
            }
            return massLynxLibraryRecord;
        }
    }
}
