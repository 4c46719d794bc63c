/*
 * Wraps one native Nist library instance in the same way as the MassLynx file class. The
 * constructor creates the instance, each method forwards its handle to NistLibraryInterface, and
 * Dispose destroys it and zeroes the handle. Records arrive as a contiguous native block. Copy
 * expands the first address and record size into one address per record, and GetRecordUsingIntPtr
 * wraps each address once, caching by address so repeated reads return the same object. The lists
 * it returns are typed as the MassLynx library's ILibraryRecord.
 */
using System;
using System.Collections.Generic;

namespace NistClassLibrary
{
    public class NistLibraryFile : IDisposable
    {
        public const int PROCESSBLOCK = 500;
        public IntPtr InstanceHandle { get { return instanceHandle; } }

        protected IntPtr instanceHandle = IntPtr.Zero;

        private readonly Dictionary<IntPtr, NistLibraryRecord> nistRecordMap =
            new Dictionary<IntPtr, NistLibraryRecord>();

        public NistLibraryFile()
        {
            instanceHandle = NistLibraryInterface.CreateInstance();
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
            NistLibraryInterface.DestroyInstance(instanceHandle);
            instanceHandle = IntPtr.Zero;
        }

        #endregion

        public bool OpenLibrary(string lpszFileName, uint nOpenFlags)
        {
            return NistLibraryInterface.OpenLibrary(instanceHandle, lpszFileName, nOpenFlags);
        }

        public bool CloseLibrary()
        {
            return NistLibraryInterface.CloseLibrary(instanceHandle);
        }

        public string GetLibraryName()
        {
            return NistLibraryInterface.GetLibraryName(instanceHandle);
        }

        /// <summary>
        /// Reads from the start of the library by passing index 0 to the two-argument overload.
        /// </summary>
        public List<MassLynxClassLibrary.ILibraryRecord> GetRecords(int numRecords)
        {
            return GetRecords(0, numRecords);
        }
        public int CreateRecords(int numRecords)
        {
            return NistLibraryInterface.CreateRecords(instanceHandle, numRecords);
        }
        /// <summary>
        /// Caps numRecords at the library's length before the native call, so 900 against 600
        /// records asks for 600. Returns null, not an empty list, when nothing comes back.
        /// </summary>
        public List<MassLynxClassLibrary.ILibraryRecord> GetRecordsBlockByBlock(int startIndex, int numRecords)
        {
            // Limit to the number of records available
            if (numRecords > NumberOfRecords)
            {
                numRecords = NumberOfRecords;
            }
            IntPtr pRecords = IntPtr.Zero;
            int sizeOfObject = 0;
            int nReturned = NistLibraryInterface.GetRecordsBlockByBlock(instanceHandle, out pRecords, startIndex, numRecords, out sizeOfObject);
            if (nReturned > 0)
            {
                // Prepare the new list of records
                List<MassLynxClassLibrary.ILibraryRecord> rec = new List<MassLynxClassLibrary.ILibraryRecord>(nReturned);
                IntPtr[] intPtrRecords = new IntPtr[nReturned];
                Copy(pRecords, intPtrRecords, nReturned, sizeOfObject);
                UtilityClassLibrary.QPDebug.WriteLine("Found [{0}] Nist Library Records in [{1}]", nReturned, NistLibraryInterface.GetLibraryName(instanceHandle) + "]");
                for (int n = 0; n < nReturned; n++)
                {
                    rec.Add(GetRecordUsingIntPtr(intPtrRecords[n]));
                }
                return rec;
            }
            return null;
        }

        /// <summary>
        /// Builds one record for each that the native call returns, so a request past the end of the
        /// library, or for no records, gives a shorter or empty list.
        /// </summary>
        public List<MassLynxClassLibrary.ILibraryRecord> GetRecords(int startIndex, int numRecords)
        {
            // The capacity comes from numRecords, so a negative count throws from the List
            // constructor before any native call.
            List<MassLynxClassLibrary.ILibraryRecord> rec = new List<MassLynxClassLibrary.ILibraryRecord>(numRecords);

            IntPtr pRecords = IntPtr.Zero;
            int sizeOfObject = 0;
            int nReturned = NistLibraryInterface.GetRecords(instanceHandle, out pRecords, startIndex, numRecords, out sizeOfObject);

            // Copy writes index 0 unconditionally, so it only runs when at least one record came
            // back. With none, the loop is skipped and an empty list is returned.
            IntPtr[] intPtrRecords = new IntPtr[nReturned];
            if (nReturned > 0)
            {
                Copy(pRecords, intPtrRecords, nReturned, sizeOfObject);
            }
            // Create an managed array of NistRecords
            for (int n = 0; n < nReturned; n++)
            {
                NistLibraryRecord nistRecord = GetRecordUsingIntPtr(intPtrRecords[n]);
                // Show(true) is called on each record as it is read, before the record joins the
                // list.
                nistRecord.Show(true);
                rec.Add(nistRecord);
            }
            return rec;
        }

        /// <summary>
        /// Uses the same stepping as the MassLynx version: a start of 4000 with record size 40
        /// gives 4000, 4040 and 4080 for three records.
        /// </summary>
        private void Copy(IntPtr sourcePtr, IntPtr[] destinationPtrList, int numRecords, int sizeOfObject)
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
        public NistLibraryRecord this[int index]
        {
            get
            {
                if (index >= NumberOfRecords)
                {
                    // Not great practice but avoid exceptions
                    return null;
                }
                // The cast holds because the cache, and so this class's lookup, holds only
                // NistLibraryRecord values.
                return (NistLibraryRecord)GetRecordsBlockByBlock(index, 1)[0];
            }
        }
        public int NumberOfRecords
        {
            get
            {
                return NistLibraryInterface.GetLength(instanceHandle);
            }
        }

        /// <summary>
        /// Wrappers are created once per address and kept for the life of this object. A record
        /// read through the indexer and through a block read is therefore the same instance.
        /// </summary>
        private NistLibraryRecord GetRecordUsingIntPtr(IntPtr intPtrRec)
        {
            NistLibraryRecord nistRecord;
            // Check to see if intPtr has already been used ?
            if (!nistRecordMap.TryGetValue(intPtrRec, out nistRecord))
            {
                // Store this new NistLibraryRecord
                nistRecord = NistLibraryRecord.CreateNistRecord(intPtrRec, this);
                nistRecordMap.Add(intPtrRec, nistRecord);
            }
            return nistRecord;
        }

        private static void FreeCoTaskMem(IntPtr p)
        {
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p);
        }
    }
}
