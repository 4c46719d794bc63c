/*
 * Binds the native LibraryUtilities.dll to managed code: each extern maps one decorated entry
 * point of a native library class. The member calls use the ThisCall convention, so their first
 * IntPtr is passed as the native object pointer that CreateInstance returns and DestroyInstance
 * ends. Text getters come in pairs: a private extern returns a pointer to an ANSI string, and a
 * public wrapper copies it into a managed string before releasing the pointer with FreeCoTaskMem.
 * Spectrum data goes through unmanaged buffers that the wrapper allocates, fills through the
 * native call, copies out and frees.
 */
using System;
using System.Runtime.InteropServices;

namespace MassLynxClassLibrary
{
    public class MassLynxLibraryInterface
    {
        private const string LIBRARY_UTILITIES_DLL_NAME = "LibraryUtilities.dll";

        /// <summary>
        /// A static native function, so there is no ThisCall and no object pointer; the pointer it
        /// returns is the handle that all other calls take.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, EntryPoint = "?CreateInstance@CLibraryInterface@@SAPAV1@XZ", SetLastError = false)]
        public static extern IntPtr CreateInstance();

        [DllImport(LIBRARY_UTILITIES_DLL_NAME, EntryPoint = "?DestroyInstance@CLibraryInterface@@SAXPAV1@@Z", SetLastError = false)]
        public static extern void DestroyInstance(IntPtr ptr);

        // int	OpenLibrary( LPCSTR lpszFullPath, UINT nOpenFlags );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?OpenLibrary@CLibraryInterface@@QAEHPBDI@Z")]
        public static extern bool OpenLibrary(IntPtr pThis, string filePath, uint nOpenFlags);
        // int	CloseLibrary( void );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?CloseLibrary@CLibraryInterface@@QAEHXZ")]
        public static extern bool CloseLibrary(IntPtr pThis);

        // LPCSTR	GetLibraryName( void ) const;
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetLibraryName@CLibraryInterface@@QBEPBDXZ")]
        private static extern IntPtr GetLibraryNamePtr(IntPtr pThis);
        // virtual int	GetRecordsBlockByBlock( CLibraryRecord **&ppRecords, int &nStartIndex, int nMaxNumber );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetRecordsBlockByBlock@CLibraryInterface@@QAEHAAPAVCLibraryRecord@@HHAAH@Z")]
        public static extern int GetRecordsBlockByBlock(IntPtr pThis, out IntPtr pRecords, int nStartIndex, int numRecords, out int sizeOfObject);
        // virtual int	GetRecords( CLibraryRecord **&ppRecords, int nMaxNumber );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetRecords@CLibraryInterface@@QAEHAAPAVCLibraryRecord@@HAAH@Z")]
        public static extern int GetRecords(IntPtr pThis, out IntPtr pRecords, int numRecords, out int sizeOfObject);
        // int			CreateRecords( int nNum );
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?CreateRecords@CLibraryInterface@@QAEHH@Z")]
        public static extern int CreateRecords(IntPtr pThis, int numRecords);
        // int	GetLength( void ) const;
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetLength@CLibraryInterface@@QBEHXZ")]
        public static extern int GetLength(IntPtr pThis);
        /// <summary>
        /// Per-record getters take the library object pointer and one record address from a block
        /// returned above.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetFormula@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetFormulaPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetCAS@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetCASPtr(IntPtr pThis, IntPtr pRecord);
		/// <summary>
		/// Returns a native double, which MassLynxLibraryRecord narrows to float.
		/// </summary>
		[DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetMass@CLibraryInterface@@QBENPAVCLibraryRecord@@@Z")]
        public static extern double GetMass(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetName@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetNamePtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetText@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetTextPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetFlags@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetFlagsPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetFilter@CLibraryInterface@@QBEPBDPAVCLibraryRecord@@@Z")]
        private static extern IntPtr GetFilterPtr(IntPtr pThis, IntPtr pRecord);
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetSpectrumLength@CLibraryInterface@@QBEHPAVCLibraryRecord@@@Z")]
        public static extern int GetSpectrumLength(IntPtr pThis, IntPtr pRecord);
        /// <summary>
        /// Passes the buffer pointers by reference, so the native side gets the address of each
        /// pointer variable rather than the buffer itself. The int result is read as the number of
        /// pairs delivered.
        /// </summary>
        [DllImport(LIBRARY_UTILITIES_DLL_NAME, CallingConvention = CallingConvention.ThisCall, EntryPoint = "?GetSpectrum@CLibraryInterface@@QBEHPAVCLibraryRecord@@AAPAM1H@Z")]
        private static extern int GetMassIntenstiyPairsPtr(IntPtr pThis, IntPtr pRecord, ref IntPtr pfMasses, ref IntPtr pfIntensities, int nMaxNumber);

        /// <summary>
        /// The name must be read into a managed string before FreeCoTaskMem, since the string is
        /// copied from the memory the pointer refers to. The same order holds in every text getter
        /// below.
        /// </summary>
        public static string GetLibraryName(IntPtr pThis)
        {
            IntPtr pName = GetLibraryNamePtr(pThis);
            string name = Marshal.PtrToStringAnsi(pName);
            FreeCoTaskMem(pName);
            return name;
        }
        public static string GetFormula(IntPtr pThis, IntPtr pRecord)
        {
            IntPtr pFormula = GetFormulaPtr(pThis, pRecord);
            string formula = Marshal.PtrToStringAnsi(pFormula);
            FreeCoTaskMem(pFormula);
            return formula;
        }
        public static string GetCAS(IntPtr pThis, IntPtr pRecord)
        {
            IntPtr pCAS = GetCASPtr(pThis, pRecord);
            string cas = Marshal.PtrToStringAnsi(pCAS);
            FreeCoTaskMem(pCAS);
            return cas;
        }
        public static string GetName(IntPtr pThis, IntPtr pRecord)
        {
            IntPtr pName = GetNamePtr(pThis, pRecord);
            string name = Marshal.PtrToStringAnsi(pName);
            FreeCoTaskMem(pName);
            return name;
        }
        public static string GetText(IntPtr pThis, IntPtr pRecord)
        {
            // Returned pointer has to be freed after use
            IntPtr pText = GetTextPtr(pThis, pRecord);
            string text = Marshal.PtrToStringAnsi(pText);
            FreeCoTaskMem(pText);
            return text;
        }
        public static string GetFlags(IntPtr pThis, IntPtr pRecord)
        {
            IntPtr pFlags = GetFlagsPtr(pThis, pRecord);
            string flags = Marshal.PtrToStringAnsi(pFlags);
            FreeCoTaskMem(pFlags);
            return flags;
        }
        public static string GetFilter(IntPtr pThis, IntPtr pRecord)
        {
            IntPtr pFilter = GetFilterPtr(pThis, pRecord);
            string filter = Marshal.PtrToStringAnsi(pFilter);
            FreeCoTaskMem(pFilter);
            return filter;
        }
        /// <summary>
        /// Allocates two unmanaged buffers of nMaxNumber floats at four bytes each, so a maximum of
        /// 250 gives two 1000-byte buffers. After the native call, the first size values of each
        /// buffer are copied into new arrays of exactly size elements.
        /// </summary>
        public static int GetMassIntenstiyPairs(IntPtr pThis, IntPtr pRecord, ref float[] pfMasses, ref float[] pfIntensities, int nMaxNumber)
        {
            IntPtr pMass = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * nMaxNumber);
            IntPtr pIntensity = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * nMaxNumber);
            int size = GetMassIntenstiyPairsPtr(pThis, pRecord, ref pMass, ref pIntensity, nMaxNumber);
            // When size is zero or negative, the caller's arrays are left as passed in, and the
            // return value tells the caller nothing was filled.
            if (size > 0)
            {
                pfMasses = new float[size];
                pfIntensities = new float[size];
                Marshal.Copy(pMass, pfMasses, 0, size);
                Marshal.Copy(pIntensity, pfIntensities, 0, size);
            }
            // Both buffers are released whether or not pairs were copied.
            Marshal.FreeHGlobal(pMass);
            Marshal.FreeHGlobal(pIntensity);
            return size;
        }
        // p is not freed when returned from the runtime
        private static void FreeCoTaskMem(IntPtr p)
        {
            // Releases through the COM task allocator; the pointer passed here must not be used
            // afterwards.
            Marshal.FreeCoTaskMem(p);
        }
    }
}
