/*
 * P/Invoke layer over a native class in LibraryUtilities.dll that opens a Nist library, hands out
 * record pointers and reads each record's fields and spectrum. CreateInstance gives the instance
 * pointer that every other call takes as pThis. The per-record getters also take a record pointer,
 * which comes from GetRecords or GetRecordsBlockByBlock. Native string results stay private as raw
 * pointers and reach callers only through wrappers that copy them into managed strings and free
 * the native memory. The spectrum is copied out of unmanaged float buffers into managed arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace NistClassLibrary
{
    /// <summary>
    /// P/Invoke bindings to the native Nist library class, in MassLynxLibraryInterface's pattern. Methods
    /// marked ThisCall take the native instance pointer as their first argument.
    /// </summary>
    public class NistLibraryInterface
    {
        /// <summary>
        /// Every import names this DLL, and it is loaded on the first call to any of them. A
        /// missing DLL therefore shows up then as a DllNotFoundException, not at startup.
        /// </summary>
        private const string LIBRARY_UTILITIES_DLL_NAME = "LibraryUtilities.dll";

        /// <summary>
        /// A static native factory, so it takes no instance and keeps the default calling
        /// convention. With SetLastError = false, no Win32 error code is saved after the call.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, EntryPoint = "?CreateInstance@CNistLibraryInterface@@SAPAV1@XZ", SetLastError = false)]
        public static extern IntPtr CreateInstance();

        /// <summary>
        /// Takes back an instance that CreateInstance made.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, EntryPoint = "?DestroyInstance@CNistLibraryInterface@@SAXPAV1@@Z", SetLastError = false)]
        public static extern void DestroyInstance(IntPtr ptr);

        // int	OpenLibrary( LPCSTR lpszFullPath, UINT nOpenFlags );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?OpenLibrary@CNistLibraryInterface@@QAEHPBDI@Z")]
        public static extern bool OpenLibrary(IntPtr pThis, string filePath, uint nOpenFlags);
        // int	CloseLibrary( void );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?CloseLibrary@CNistLibraryInterface@@QAEHXZ")]
        public static extern bool CloseLibrary(IntPtr pThis);

        // LPCSTR	GetLibraryName( void ) const;
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetLibraryName@CNistLibraryInterface@@QBEPBDXZ")]
        private static extern IntPtr GetLibraryNamePtr(IntPtr pThis);
        // int	GetRecordsBlockByBlock( CNistLibraryRecord *&pRecords, int nStartIndex, int nMaxNumber, int &nSizeOfObject );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetRecordsBlockByBlock@CNistLibraryInterface@@QAEHAAPAVCNistLibraryRecord@@HHAAH@Z")]
        public static extern int GetRecordsBlockByBlock(IntPtr pThis, out IntPtr pRecords, int nStartIndex, int numRecords, out int sizeOfObject);
        // int	GetRecords( CNistLibraryRecord *&pRecords, int nStartIndex, int nMaxNumber, int &nSizeOfObject );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetRecords@CNistLibraryInterface@@QAEHAAPAVCNistLibraryRecord@@HHAAH@Z")]
        public static extern int GetRecords(IntPtr pThis, out IntPtr pRecords, int nStartIndex, int numRecords, out int sizeOfObject);
        // int	CreateRecords( int nNum );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?CreateRecords@CNistLibraryInterface@@QAEHH@Z")]
        public static extern int CreateRecords(IntPtr pThis, int numRecords);
        // int	GetLength( void ) const;
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetLength@CNistLibraryInterface@@QBEHXZ")]
        public static extern int GetLength(IntPtr pThis);
        /// <summary>
        /// The string getters from here to GetCommentsPtr return IntPtr rather than string, so that
        /// the copy and the free both happen in TakeString. Each takes the record pointer after the
        /// instance pointer.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetName@CNistLibraryInterface@@QBEPBDPAVCNistLibraryRecord@@@Z")]
        private static extern IntPtr GetNamePtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetFormula@CNistLibraryInterface@@QBEPBDPAVCNistLibraryRecord@@@Z")]
        private static extern IntPtr GetFormulaPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetCAS@CNistLibraryInterface@@QBEPBDPAVCNistLibraryRecord@@@Z")]
        private static extern IntPtr GetCASPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetSynonyms@CNistLibraryInterface@@QBEPBDPAVCNistLibraryRecord@@@Z")]
        private static extern IntPtr GetSynonymsPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetComments@CNistLibraryInterface@@QBEPBDPAVCNistLibraryRecord@@@Z")]
        private static extern IntPtr GetCommentsPtr(IntPtr pThis, IntPtr pRecord);
        /// <summary>
        /// Returns the mass as a double; NistLibraryRecord.Mass narrows it to float.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetMass@CNistLibraryInterface@@QBENPAVCNistLibraryRecord@@@Z")]
        public static extern double GetMass(IntPtr pThis, IntPtr pRecord);
        /// <summary>
        /// The record's peak count, which callers pass as nMaxNumber to read the whole spectrum.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetSpectrumLength@CNistLibraryInterface@@QBEHPAVCNistLibraryRecord@@@Z")]
        public static extern int GetSpectrumLength(IntPtr pThis, IntPtr pRecord);
        /// <summary>
        /// Both buffer pointers go by ref, so the native side receives the address of each pointer
        /// variable rather than the buffer address itself. nMaxNumber caps how many floats are
        /// wanted, and the return value is the number of pairs.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetSpectrum@CNistLibraryInterface@@QBEHPAVCNistLibraryRecord@@AAPAM1H@Z")]
        private static extern int GetMassIntenstiyPairsPtr(IntPtr pThis, IntPtr pRecord, ref IntPtr pfMasses, ref IntPtr pfIntensities, int nMaxNumber);

        /// <summary>
        /// Each public wrapper calls its private getter and passes the pointer straight to
        /// TakeString, so every native string is copied once and freed right afterwards.
        /// </summary>
        public static string GetLibraryName(IntPtr pThis) { return TakeString(GetLibraryNamePtr(pThis)); }
        public static string GetName(IntPtr pThis, IntPtr pRecord) { return TakeString(GetNamePtr(pThis, pRecord)); }
        public static string GetFormula(IntPtr pThis, IntPtr pRecord) { return TakeString(GetFormulaPtr(pThis, pRecord)); }
        public static string GetCAS(IntPtr pThis, IntPtr pRecord) { return TakeString(GetCASPtr(pThis, pRecord)); }
        public static string GetSynonyms(IntPtr pThis, IntPtr pRecord) { return TakeString(GetSynonymsPtr(pThis, pRecord)); }
        public static string GetComments(IntPtr pThis, IntPtr pRecord) { return TakeString(GetCommentsPtr(pThis, pRecord)); }

        /// <summary>
        /// Copies the native string into a managed one, then frees the native copy.
        /// </summary>
        private static string TakeString(IntPtr p)
        {
            // The copy must come before the free, because it reads the native bytes up to the
            // first null. A zero pointer gives a null string, and FreeCoTaskMem does nothing for a
            // zero pointer.
            string text = Marshal.PtrToStringAnsi(p);
            Marshal.FreeCoTaskMem(p);
            return text;
        }

        /// <summary>
        /// As MassLynxLibraryInterface.GetMassIntenstiyPairs: the native side fills buffers of nMaxNumber floats,
        /// and the output arrays are swapped for arrays of exactly the returned size when it is above zero.
        /// </summary>
        public static int GetMassIntenstiyPairs(IntPtr pThis, IntPtr pRecord, ref float[] pfMasses, ref float[] pfIntensities, int nMaxNumber)
        {
            // Each buffer holds nMaxNumber floats of 4 bytes each; for example, nMaxNumber 10
            // gives 40 bytes per buffer.
            IntPtr pMass = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * nMaxNumber);
            IntPtr pIntensity = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * nMaxNumber);
            int size = GetMassIntenstiyPairsPtr(pThis, pRecord, ref pMass, ref pIntensity, nMaxNumber);
            // When size is zero or below, the caller's arrays are left as they came in, and only
            // the returned count tells the caller that no pairs were read.
            if (size > 0)
            {
                // The new arrays have exactly size elements: with nMaxNumber 10 and 3 peaks
                // returned, both arrays have length 3, so callers see no unused trailing zeros.
                pfMasses = new float[size];
                pfIntensities = new float[size];
                Marshal.Copy(pMass, pfMasses, 0, size);
                Marshal.Copy(pIntensity, pfIntensities, 0, size);
            }
            // Both buffers are freed after the copy on either path.
            Marshal.FreeHGlobal(pMass);
            Marshal.FreeHGlobal(pIntensity);
            return size;
        }
    }
}
