/*
 * Gives managed code native entry points for strings, dates, amounts, archives, string arrays and
 * data-list iterators. It adds helpers that copy import item structures field by field and that
 * move arrays of four-byte element slots into or out of an archive. Managed objects reach native
 * code as GCHandles kept in the first int of a root structure, and paired Get or Access and Free
 * methods either recover the object or release the handle and zero the slot. A second group runs
 * module start-up and shutdown. Initialize counts the domain and records a phase message for any
 * ModuleLoadException, while DomainUnload and Cleanup run exit callbacks and uninitialize the
 * default domain after the last domain. _atexit_helper appends function pointers to an encoded,
 * growable exit list under a reference-counted lock.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using CtrlEx;
using DSERV;
using OnvioAccountsImport;
using OnvioMTDBridge;
using OnvioAccounts.Repository.Dtos.Onvio;
using TPro;
using ATL;
using CrtImplementationDetails;

internal partial class Module1
{
    /// <summary>
    /// Phase marker for vtable set-up, which ResetVtablesProgress puts back to 0.
    /// FixedAddressValueType keeps each static field here at one address for its whole lifetime, so
    /// its address can be taken and kept.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress initializedVtables;
    /// <summary>
    /// Set to 1 by the first DomainUnload through Interlocked.Exchange, so the unload work runs
    /// once per domain. ResetDomainUnloadStarted clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainUnloadStarted;
    /// <summary>
    /// Phase marker for native set-up, cleared to 0 by ResetNativeProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress initializedNative;
    /// <summary>
    /// DomainUnload does nothing while this is 0. An unload that arrives before initialization
    /// finishes therefore neither decrements allDomainsCount nor runs exit callbacks.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainInitialized;
    /// <summary>
    /// Phase marker for per-process set-up, cleared to 0 by ResetPerProcessProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress initializedPerProcess;
    /// <summary>
    /// Cleared to false by ResetDefaultDomainInitialized.
    /// </summary>
    [FixedAddressValueType]
    internal static bool defaultDomainInitialized;
    /// <summary>
    /// Phase marker for per-app-domain set-up, cleared to 0 by ResetPerAppDomainProgress.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress initializedPerAppDomain;
    /// <summary>
    /// End of the per-domain exit list, stored through EncodePointer. It points one slot past the
    /// last registered function, and it equals the begin pointer while the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void** __onexitend_app_domain;
    /// <summary>
    /// GCHandle of the lock object, held as a raw pointer. GetLockHandle turns it back into a
    /// GCHandle, and SetLock clears it to null before installing a new object.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* lockHandle;
    /// <summary>
    /// Number of AddLockReference calls not yet matched by RemoveLockReference. The lock object is
    /// destroyed when this falls back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockReferenceCount;
    /// <summary>
    /// Capacity of the per-domain exit list in four-byte slots, not the number of slots in use.
    /// _initatexit_app_domain starts it at 32.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Start of the per-domain exit list memory, kept encoded. It must go through DecodePointer
    /// before use and be re-encoded whenever a reallocation moves the block.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void** __onexitbegin_app_domain;

    /// <summary>
    /// Kernel32 pointer decoding. The exit-list begin and end pointers are stored encoded, and
    /// _atexit_helper decodes both before it computes the used size or writes a slot.
    /// </summary>
    [
    DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, PreserveSig = true, 
    ExactSpelling = false, SetLastError = false, EntryPoint = "DecodePointer")
    ]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe extern static void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Counterpart of DecodePointer. Every pointer written back to an exit-list field passes
    /// through this first, so those fields never hold a plain address.
    /// </summary>
    [
    DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, PreserveSig = true,
    ExactSpelling = false, SetLastError = false, EntryPoint = "EncodePointer")
    ]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe extern static void* EncodePointer(void* _Ptr);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* DeleteDate(CDate* p0, uint p1);

    /// <summary>
    /// The native imports from here use ThisCall, where the first pointer argument is the object
    /// the call acts on. SetLastError makes the marshaler keep the thread's last error for
    /// Marshal.GetLastWin32Error, and PreserveSig passes the native return value through unchanged.
    /// </summary>
    [
    DllImport("native", EntryPoint = "InitString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* InitString(af* p0);

    [
    DllImport("native", EntryPoint = "StringFromAnsi", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* StringFromAnsi(af* p0, sbyte* p1);

    [
    DllImport("native", EntryPoint = "AssignString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* AssignString(af* p0, char* p1);

    /// <summary>
    /// Writes p2 bytes starting at p1 into the archive. The element serializers below pass at most
    /// 536870911 four-byte slots in one call.
    /// </summary>
    [
    DllImport("native", EntryPoint = "ArchiveWrite", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void ArchiveWrite(CArchive* p0, void* p1, uint p2);

    /// <summary>
    /// Returns the number of bytes actually read. The element serializers treat any shortfall from
    /// the requested size as a failed read.
    /// </summary>
    [
    DllImport("native", EntryPoint = "ArchiveRead", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static uint ArchiveRead(CArchive* p0, void* p1, uint p2);

    /// <summary>
    /// StdCall import. The element serializers call it with code 3 and a null name when a read
    /// comes up short.
    /// </summary>
    [
    DllImport("native", EntryPoint = "AfxThrowArchiveException", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void AfxThrowArchiveException(int p0, sbyte* p1);

    /// <summary>
    /// Reads the element count stored ahead of an array's data. It pairs with ArchiveWriteCount on
    /// the writing side.
    /// </summary>
    [
    DllImport("native", EntryPoint = "ArchiveReadCount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static uint ArchiveReadCount(CArchive* p0);

    [
    DllImport("native", EntryPoint = "ArchiveWriteCount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void ArchiveWriteCount(CArchive* p0, uint p1);

    /// <summary>
    /// Raised by the element serializers when a nonzero count arrives with a null element pointer.
    /// </summary>
    [
    DllImport("native", EntryPoint = "AfxThrowInvalidArgException", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void AfxThrowInvalidArgException();

    /// <summary>
    /// C-style conversion of a null-terminated ANSI string to int, bound to the native_atoi export.
    /// </summary>
    [
    DllImport("native", EntryPoint = "native_atoi", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int atoi(sbyte* p0);

    [
    DllImport("native", EntryPoint = "ConstructAmount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CAmt* ConstructAmount(CAmt* p0, double p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static int ExpenseDescriptionGetId(CBTaxExpenseDescription* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ExpenseDescriptionGetCode(CBTaxExpenseDescription* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ExpenseDescriptionGetText(CBTaxExpenseDescription* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static CDate* ExpenseDescriptionGetDate(CBTaxExpenseDescription* p0, CDate* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyExpenseDescription(CBTaxExpenseDescription* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static CBTaxExpenseDescription* ConstructExpenseDescription(CBTaxExpenseDescription* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static int ExpenditureRefGetId(CAccPeriodExpenditureRef* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ExpenditureRefGetCode(CAccPeriodExpenditureRef* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ExpenditureRefGetText(CAccPeriodExpenditureRef* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyExpenditureRef(CAccPeriodExpenditureRef* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static CAccPeriodExpenditureRef* ConstructExpenditureRef(CAccPeriodExpenditureRef* p0);

    /// <summary>
    /// OLE automation conversion of a date value counted in days into a SYSTEMTIME. It returns
    /// nonzero on success and zero on failure.
    /// </summary>
    [
    DllImport("native", EntryPoint = "VariantTimeToSystemTime", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);

    [
    DllImport("native", EntryPoint = "ConstructString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ConstructString(af* p0, IAtlStringMgr* p1);

    [
    DllImport("native", EntryPoint = "GetStringManager", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static IAtlStringMgr* GetStringManager(af* p0);

    [
    DllImport("native", EntryPoint = "ConcatenateAnsi", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void ConcatenateAnsi(av* p0, sbyte* p1, int p2, sbyte* p3, int p4);

    [
    DllImport("native", EntryPoint = "ShowNewDialogHelp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void ShowNewDialogHelp(uint p0, uint p1);

    /// <summary>
    /// The @ prefix lets the C# keyword new serve as the method name for the native export called
    /// new.
    /// </summary>
    [
    DllImport("native", EntryPoint = "new", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* @new(uint p0);

    [
    DllImport("native", EntryPoint = "DeleteArray", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DeleteArray(void* p0);

    [
    DllImport("native", EntryPoint = "delete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void delete(void* p0);

    /// <summary>
    /// U1 marshals the native one-byte bool result, which DataListIteratorNext returns directly to
    /// its caller.
    /// </summary>
    [
    DllImport("native", EntryPoint = "DataListMove", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static bool DataListMove(CDataList* p0, int p1);

    [
    DllImport("native", EntryPoint = "DataListMoveFirst", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static bool DataListMoveFirst(CDataList* p0);

    [
    DllImport("native", EntryPoint = "AnsiStringIsEmpty", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static bool AnsiStringIsEmpty(av* p0);

    /// <summary>
    /// Raises a native C++ exception from the object p0 and its throw description p1.
    /// </summary>
    [
    DllImport("native", EntryPoint = "_CxxThrowException", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [
    DllImport("native", EntryPoint = "AfxMessageBox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int AfxMessageBox(sbyte* p0, uint p1, uint p2);

    /// <summary>
    /// Sized overload of DeleteArray. Unlike the pointer-only overload above, it carries no
    /// DllImport attribute.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DeleteArray(void* p0, uint p1);

    [
    DllImport("native", EntryPoint = "NewArray", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* NewArray(uint p0);

    [
    DllImport("native", EntryPoint = "FormatDate", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* FormatDate(CDate* p0, af* p1);

    [
    DllImport("native", EntryPoint = "AssignDate", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CDate* AssignDate(CDate* p0, CDate* p1);

    [
    DllImport("native", EntryPoint = "ConstructDate", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CDate* ConstructDate(CDate* p0);

    /// <summary>
    /// Sized overload bound to the delete_2 export. Numbered suffixes on this and other entry
    /// points tell apart native overloads that share one C# name, such as ConstructAmount,
    /// ConstructAmount_2 and ConstructAmount_3.
    /// </summary>
    [
    DllImport("native", EntryPoint = "delete_2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void delete(void* p0, uint p1);

    [
    DllImport("native", EntryPoint = "ConstructAmount_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CAmt* ConstructAmount(CAmt* p0);

    [
    DllImport("native", EntryPoint = "AssignAmount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CAmt* AssignAmount(CAmt* p0, CAmt* p1);

    [
    DllImport("native", EntryPoint = "FormatAmount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* FormatAmount(CAmt* p0, af* p1, int p2, int p3, int p4);

    [
    DllImport("native", EntryPoint = "GetAnsiBuffer", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static sbyte* GetAnsiBuffer(av* p0);

    [
    DllImport("native", EntryPoint = "ConstructAmount_3", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CAmt* ConstructAmount(CAmt* p0, CAmt* p1);

    [
    DllImport("native", EntryPoint = "StringFromAnsi_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* StringFromAnsi(af* p0, av* p1);

    /// <summary>
    /// Win32 conversion from UTF-16 to a multibyte code page. When p5 is 0 it returns the buffer
    /// size needed instead of writing anything.
    /// </summary>
    [
    DllImport("native", EntryPoint = "WideCharToMultiByte", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [
    DllImport("native", EntryPoint = "AnsiLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int AnsiLength(sbyte* p0);

    [
    DllImport("native", EntryPoint = "ConstructString_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ConstructString(af* p0, sbyte* p1);

    [
    DllImport("native", EntryPoint = "DestroyAmount", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyAmount(CAmt* p0);

    [
    DllImport("native", EntryPoint = "DateAddDays", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DateAddDays(CDate* p0, int p1);

    [
    DllImport("native", EntryPoint = "DateAddMonths", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DateAddMonths(CDate* p0, int p1);

    [
    DllImport("native", EntryPoint = "ConstructDate_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CDate* ConstructDate(CDate* p0, CDate* p1);

    [
    DllImport("native", EntryPoint = "DateGetYear", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int DateGetYear(CDate* p0);

    [
    DllImport("native", EntryPoint = "ConstructDate_3", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CDate* ConstructDate(CDate* p0, int p1, int p2, int p3);

    [
    DllImport("native", EntryPoint = "DateGetMonth", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int DateGetMonth(CDate* p0);

    [
    DllImport("native", EntryPoint = "DestroyDate", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyDate(CDate* p0);

    [
    DllImport("native", EntryPoint = "AnsiStringLength", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int AnsiStringLength(av* p0);

    [
    DllImport("native", EntryPoint = "AssignString_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* AssignString(af* p0, af* p1);

    /// <summary>
    /// Returns a pointer to the thread's C runtime error number, so callers read or set it through
    /// that pointer.
    /// </summary>
    [
    DllImport("native", EntryPoint = "native_errno", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int* _errno();

    [
    DllImport("native", EntryPoint = "_invalid_parameter_noinfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void _invalid_parameter_noinfo();

    [
    DllImport("native", EntryPoint = "ConstructString_3", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ConstructString(af* p0, af* p1);

    [
    DllImport("native", EntryPoint = "DestroyString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyString(af* p0);

    [
    DllImport("native", EntryPoint = "AfxThrowMemoryException", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void AfxThrowMemoryException();

    [
    DllImport("native", EntryPoint = "ConstructAnsiString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static av* ConstructAnsiString(av* p0, IAtlStringMgr* p1);

    [
    DllImport("native", EntryPoint = "AfxGetStringManager", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static IAtlStringMgr* AfxGetStringManager();

    [
    DllImport("native", EntryPoint = "DestroyAnsiString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyAnsiString(av* p0);

    [
    DllImport("native", EntryPoint = "ConstructString_4", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ConstructString(af* p0);

    [
    DllImport("native", EntryPoint = "CompareString", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int CompareString(af* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static int ClientGetId(CClient* p0);

    [
    DllImport("native", EntryPoint = "StringArraySetAtGrow", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void StringArraySetAtGrow(CStringArray* p0, int p1, af* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText01(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText02(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText03(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText04(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText05(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText06(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText07(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText08(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText09(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText10(CClient* p0, af* p1);

    /// <summary>
    /// Unlike the other ClientGetText imports, numbers 11 to 13 take a StringTrimming value as a
    /// third argument.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText11(CClient* p0, af* p1, StringTrimming p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText12(CClient* p0, af* p1, StringTrimming p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText13(CClient* p0, af* p1, StringTrimming p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText14(CClient* p0, af* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText15(CClient* p0, af* p1);

    /// <summary>
    /// Overload bound to StringArraySetAtGrow_2, taking a raw ANSI pointer instead of an af object
    /// for the value stored at index p1.
    /// </summary>
    [
    DllImport("native", EntryPoint = "StringArraySetAtGrow_2", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void StringArraySetAtGrow(CStringArray* p0, int p1, sbyte* p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static af* ClientGetText16(CClient* p0, af* p1);

    [
    DllImport("native", EntryPoint = "DestroyStringArray", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void DestroyStringArray(CStringArray* p0);

    [
    DllImport("native", EntryPoint = "ConstructStringArray", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static CStringArray* ConstructStringArray(CStringArray* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void TermComModule(CAtlComModule* p0);

    [
    DllImport("native", EntryPoint = "native_free", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void free(void* p0);

    [
    DllImport("native", EntryPoint = "LocalFree", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* LocalFree(void* p0);

    [
    DllImport("native", EntryPoint = "__FrameUnwindFilter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [
    DllImport("native", EntryPoint = "__current_exception_context", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void** __current_exception_context();

    /// <summary>
    /// Ends the process through the C runtime. FilterTerminateException calls it after recording
    /// the current exception and its context.
    /// </summary>
    [
    DllImport("native", EntryPoint = "native_terminate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void terminate();

    [
    DllImport("native", EntryPoint = "__current_exception", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void** __current_exception();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* _getFiberPtrId();

    [
    DllImport("native", EntryPoint = "_cexit", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void _cexit();

    [
    DllImport("native", EntryPoint = "Sleep", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void Sleep(uint p0);

    [
    DllImport("native", EntryPoint = "native_abort", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, PreserveSig = true,
    SetLastError = true)
    ]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal extern static void abort();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal extern static void __security_init_cookie();

    /// <summary>
    /// Copies the int at offset 0 directly. The amounts at offsets 8 and 40 go through
    /// AssignAmount, so the amount type's own assignment runs rather than a byte copy. Returns the
    /// destination; AssignIncomeItem performs exactly the same steps.
    /// </summary>
    internal static unsafe COnvioAccountsImport.COnvioAccountsIncomeItem* CopyConstructIncomeItem(COnvioAccountsImport.COnvioAccountsIncomeItem* item, COnvioAccountsImport.COnvioAccountsIncomeItem* source)
    {
        *(int*)item = *(int*)source;
        AssignAmount((CAmt*)((nint)item + 8), (CAmt*)((nint)source + 8));
        AssignAmount((CAmt*)((nint)item + 40), (CAmt*)((nint)source + 40));
        return item;
    }

    /// <summary>
    /// Assignment form with the same steps as CopyConstructIncomeItem. Bytes 4 to 7 and any bytes
    /// between the two amounts are left as they already were in the destination.
    /// </summary>
    internal static unsafe COnvioAccountsImport.COnvioAccountsIncomeItem* AssignIncomeItem(COnvioAccountsImport.COnvioAccountsIncomeItem* item, COnvioAccountsImport.COnvioAccountsIncomeItem* source)
    {
        *(int*)item = *(int*)source;
        AssignAmount((CAmt*)((nint)item + 8), (CAmt*)((nint)source + 8));
        AssignAmount((CAmt*)((nint)item + 40), (CAmt*)((nint)source + 40));
        return item;
    }

    /// <summary>
    /// Copies the two dates at offsets 0 and 12 through AssignDate and returns the destination.
    /// AssignPeriodItem repeats the same two steps.
    /// </summary>
    internal static unsafe COnvioAccountsImportPeriodItem* CopyConstructPeriodItem(COnvioAccountsImportPeriodItem* item, COnvioAccountsImportPeriodItem* source)
    {
        AssignDate((CDate*)item, (CDate*)source);
        AssignDate((CDate*)((nint)item + 12), (CDate*)((nint)source + 12));
        return item;
    }

    internal static unsafe COnvioAccountsImportPeriodItem* AssignPeriodItem(COnvioAccountsImportPeriodItem* item, COnvioAccountsImportPeriodItem* source)
    {
        AssignDate((CDate*)item, (CDate*)source);
        AssignDate((CDate*)((nint)item + 12), (CDate*)((nint)source + 12));
        return item;
    }

    /// <summary>
    /// Advances a data-list iterator whose first int holds the list pointer and whose byte at
    /// offset 4 marks a fresh iterator. The first call clears that byte and moves to the first
    /// entry; every later call moves with -1. The result is whatever the native move reports.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DataListIteratorNext(CDataListItr* iterator)
    {
        var found = default(bool);

        // The byte is cleared before the move, so a second call never restarts at the first entry,
        // even when the first move returned false.
        if (*(byte*)((nint)iterator + 4) != 0)
        {
            *(sbyte*)((nint)iterator + 4) = 0;
            found = DataListMoveFirst((CDataList*)*(int*)iterator);
        }
        else
        {
            found = DataListMove((CDataList*)*(int*)iterator, -1);
        }
        return found;
    }

    /// <summary>
    /// Maps the native property type code to an upper-case code string. 2 and 8 are the only
    /// recognised values, and every other value, including 0, gives an empty string.
    /// </summary>
    internal static unsafe string GetOnvioPropertyType(short nPropertyType)
    {
        var t = (int)nPropertyType;

        switch (t)
        {
            case 2:
                return "GBFURNISHEDHOLIDAYLETTINGS";

            case 8:
                return "GBRENTALPROPERTIES";
        }
        
        return "";
    }

    /// <summary>
    /// Display text for the same two codes as GetOnvioPropertyType, so a new type must be added to
    /// both switches. Any other value gives an empty string.
    /// </summary>
    internal static unsafe string GetOnvioPropertyTypeFullDescription(short nPropertyType)
    {
        var t = (int)nPropertyType;

        switch (t)
        {
            case 2:
                return "Furnished Holiday Lettings (UK Business)";

            case 8:
                return "Rental Properties (UK Business)";
        }
        
        return "";
    }

    /// <summary>
    /// Reads the GCHandle held as an int in the root's first four bytes and returns its target cast
    /// to PropertyBusinessImportHandler. The cast throws InvalidCastException if the handle holds
    /// another type. Converting a zero value to GCHandle throws, so this cannot run after
    /// FreePropertyHandler has zeroed the root.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe PropertyBusinessImportHandler GetPropertyHandler(PropertyHandlerRoot* root)
    {
        // The handle is stored in four bytes, so the int is widened to IntPtr before the explicit
        // conversion to GCHandle.
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (PropertyBusinessImportHandler)handle.Target;
    }

    /// <summary>
    /// Same lookup as GetPropertyHandler. Both return the live object the handle refers to.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe PropertyBusinessImportHandler AccessPropertyHandler(PropertyHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (PropertyBusinessImportHandler)handle.Target;
    }

    /// <summary>
    /// Frees the handle and writes 0 into the root, so a later Get on this root fails rather than
    /// using a released handle. A second call on the same root also fails, because the root then
    /// holds 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePropertyHandler(PropertyHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Property-list callback lookup using the same int-stored GCHandle layout as the handler
    /// roots.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe DPTOnvioPropertyListCallbackHandler GetPropertyListCallback(PropertyListCallbackRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (DPTOnvioPropertyListCallbackHandler)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePropertyListCallback(PropertyListCallbackRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// The sole-trade handler, request and reference-code roots below follow the same pattern as
    /// the property handler. Get and Access return the target cast to the expected type, and Free
    /// releases the handle and zeroes the slot.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SoleTradeIncomeStatementImportHandler GetSoleTradeHandler(SoleTradeHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (SoleTradeIncomeStatementImportHandler)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe SoleTradeIncomeStatementImportHandler AccessSoleTradeHandler(SoleTradeHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (SoleTradeIncomeStatementImportHandler)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSoleTradeHandler(SoleTradeHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    [SecuritySafeCritical]
    internal static unsafe SoleTradeIncomeStatementRequest GetSoleTradeRequest(SoleTradeRequestRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (SoleTradeIncomeStatementRequest)handle.Target;
    }

    /// <summary>
    /// Releases the request handle and zeroes the root; GetSoleTradeRequest on this root fails
    /// after this.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSoleTradeRequest(SoleTradeRequestRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    [SecuritySafeCritical]
    internal static unsafe SoleTradeIncomeStatementRequestReferenceCode GetSoleTradeReferenceCode(SoleTradeReferenceCodeRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (SoleTradeIncomeStatementRequestReferenceCode)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe SoleTradeIncomeStatementRequestReferenceCode AccessSoleTradeReferenceCode(SoleTradeReferenceCodeRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (SoleTradeIncomeStatementRequestReferenceCode)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSoleTradeReferenceCode(SoleTradeReferenceCodeRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Recovers the import processor kept in the root; FreeImportProcessor releases the same handle
    /// and zeroes the slot.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe OnvioAccountsImportProcessor GetImportProcessor(ImportProcessorRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (OnvioAccountsImportProcessor)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeImportProcessor(ImportProcessorRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Recovers the accounting-periods handler; the cast fails if the handle holds any other type.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe AccountingPeriodsImportHandler GetAccountingPeriodsHandler(AccountingPeriodsHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (AccountingPeriodsImportHandler)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeAccountingPeriodsHandler(AccountingPeriodsHandlerRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Recovers the accounts callback handler from the root's int-stored GCHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe DPTOnvioAccountsCallbackHandler GetAccountsCallback(AccountsCallbackRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (DPTOnvioAccountsCallbackHandler)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeAccountsCallback(AccountsCallbackRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Releases the buffer whose pointer sits in the first int of the char_buffer through the array
    /// form of delete. The char_buffer structure itself is not released.
    /// </summary>
    internal static unsafe void FreeCharBuffer(msclr.interop.details.char_buffer* buffer)
    {
        DeleteArray((void*)*(int*)buffer);
    }

    /// <summary>
    /// Serializes an income item array whose element pointer is at offset 4 and whose count is at
    /// offset 8. When bit 0 of the archive's int at offset 24 is clear, the count is written. When
    /// that bit is set, the count is read and SetSize is called with it and -1 before any elements
    /// move.
    /// </summary>
    internal static unsafe void SerializeIncomeItemArray(IncomeItemArray* array, CArchive* archive)
    {
        if ((*(int*)((nint)archive + 24) & 1) == 0)
        {
            ArchiveWriteCount(archive, (uint)(*(int*)((nint)array + 8)));
        }
        else
        {
            uint count = ArchiveReadCount(archive);
            SetSize(array, (int)count, -1);
        }
        // Offsets 4 and 8 are read only here, after any SetSize call, so when loading they
        // describe the array as it stands after resizing.
        SerializeIncomeItemElements(archive, (COnvioAccountsImport.COnvioAccountsIncomeItem**)*(int*)((nint)array + 4), *(int*)((nint)array + 8));
    }

    /// <summary>
    /// Same layout and steps as SerializeIncomeItemArray, applied to period items.
    /// </summary>
    internal static unsafe void SerializePeriodItemArray(PeriodItemArray* array, CArchive* archive)
    {
        if ((*(int*)((nint)archive + 24) & 1) == 0)
        {
            ArchiveWriteCount(archive, (uint)(*(int*)((nint)array + 8)));
        }
        else
        {
            uint count = ArchiveReadCount(archive);
            SetSize(array, (int)count, -1);
        }
        SerializePeriodItemElements(archive, (COnvioAccountsImportPeriodItem**)*(int*)((nint)array + 4), *(int*)((nint)array + 8));
    }

    /// <summary>
    /// Moves nCount four-byte element slots between memory and the archive as raw bytes, using the
    /// same archive mode bit as the array serializers. A nonzero count with a null pointer raises
    /// the invalid-argument error first. A count of 0 moves nothing in either direction.
    /// </summary>
    internal static unsafe void SerializeIncomeItemElements(CArchive* ar, COnvioAccountsImport.COnvioAccountsIncomeItem** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        var remaining = (uint)nCount;
        var current = pElements;

        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            while (remaining > 0U)
            {
                // Caps each call at 536870911 slots, so chunk * 4 is at most 2147483644 and still
                // fits the int cast used to advance the pointer. Example: 600000000 slots go out
                // as 536870911 and then 63129089.
                var chunk = remaining >= 536870911U ? 536870911U : remaining;

                ArchiveWrite(ar, current, chunk * 4U);
                remaining -= chunk;
                current = (COnvioAccountsImport.COnvioAccountsIncomeItem**)((nint)current + (int)(chunk * 4U));
            }
        }
        else
        {
            while (remaining > 0U)
            {
                var chunk = remaining >= 536870911U ? 536870911U : remaining;
                var bytes = chunk * 4U;

                // A short read raises an archive exception with code 3, and the return stops
                // further chunks. Chunks read earlier stay in the destination.
                if (ArchiveRead(ar, current, bytes) != bytes)
                {
                    AfxThrowArchiveException(3, null);
                    return;
                }

                remaining -= chunk;
                current = (COnvioAccountsImport.COnvioAccountsIncomeItem**)((nint)current + (int)bytes);
            }
        }
    }

    /// <summary>
    /// Same chunked algorithm as SerializeIncomeItemElements, applied to period item slots.
    /// </summary>
    internal static unsafe void SerializePeriodItemElements(CArchive* ar, COnvioAccountsImportPeriodItem** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        var remaining = (uint)nCount;
        var current = pElements;

        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            while (remaining > 0U)
            {
                var chunk = remaining >= 536870911U ? 536870911U : remaining;

                ArchiveWrite(ar, current, chunk * 4U);
                remaining -= chunk;
                current = (COnvioAccountsImportPeriodItem**)((nint)current + (int)(chunk * 4U));
            }
        }
        else
        {
            while (remaining > 0U)
            {
                var chunk = remaining >= 536870911U ? 536870911U : remaining;
                var bytes = chunk * 4U;

                if (ArchiveRead(ar, current, bytes) != bytes)
                {
                    AfxThrowArchiveException(3, null);
                    return;
                }

                remaining -= chunk;
                current = (COnvioAccountsImportPeriodItem**)((nint)current + (int)bytes);
            }
        }
    }

    /// <summary>
    /// This method and the next three have empty bodies and return without touching their
    /// arguments.
    /// </summary>
    internal static unsafe void DumpObject(CObject* item, CDumpContext* dc)
    {
    }

    internal static unsafe void AssertValidObject(CObject* item)
    {
    }

    internal static unsafe void CheckObject(CObject* item)
    {
    }

    internal static unsafe void delete(void* pointer, void* place, c.__clr_placement_new_t tag)
    {
    }

    /// <summary>
    /// Returns true only when both dates have status 0 in the int at offset 8 and self's value is
    /// earlier. Any other status on either side gives false. Each value is first placed on a linear
    /// scale, as traced below.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DateIsBefore(COleDateTime* self, COleDateTime* date)
    {
        if (*(int*)((nint)self + 8) == 0 && 0 == *(int*)((nint)date + 8))
        {
            var selfValue = *(double*)self;

            double left;

            // Values above -5.787037037037037E-06 are compared as stored. Lower values are
            // mirrored around their ceiling: -1.25 has ceiling -1 and becomes -1 - (-0.25) =
            // -0.75, while -1.0 stays -1.0 and -0.5 becomes 0.5. So -1.25 orders after -1.0 and
            // before -0.5.
            if (selfValue > -5.787037037037037E-06)
            {
                left = selfValue;
            }
            else
            {
                var whole = Math.Ceiling(selfValue);
                left = whole - (selfValue - whole);
            }

            var dateValue = *(double*)date;
            double right;

            if (dateValue > -5.787037037037037E-06)
            {
                right = dateValue;
            }
            else
            {
                var whole = Math.Ceiling(dateValue);
                right = whole - (dateValue - whole);
            }

            return left < right;
        }

        return false;
    }

    /// <summary>
    /// Dates are equal when both status ints match. For status 0, the values must lie strictly
    /// within 5.787037037037037E-06 of each other: 1.0 and 1.000005 are equal, while 1.0 and
    /// 1.00001 are not. For a matching nonzero status, the result is true only when that status is
    /// 2.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DateEquals(COleDateTime* self, COleDateTime* date)
    {
        var status = *(int*)((nint)self + 8);

        if (status == *(int*)((nint)date + 8))
        {
            if (status == 0)
            {
                var selfValue = *(double*)self;
                var dateValue = *(double*)date;

                // Unlike DateIsBefore and DateIsAfter, raw values are compared here without
                // mirroring negative ones.
                if (selfValue + 5.787037037037037E-06 > dateValue && selfValue - 5.787037037037037E-06 < dateValue)
                {
                    return true;
                }

                return false;
            }

            return status == 2;
        }

        return false;
    }

    /// <summary>
    /// Same folding as DateIsBefore with the final comparison reversed. Both methods return false
    /// for equal values and whenever either status is nonzero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DateIsAfter(COleDateTime* self, COleDateTime* date)
    {
        if (*(int*)((nint)self + 8) == 0 && 0 == *(int*)((nint)date + 8))
        {
            var selfValue = *(double*)self;

            double left;

            if (selfValue > -5.787037037037037E-06)
            {
                left = selfValue;
            }
            else
            {
                var whole = Math.Ceiling(selfValue);
                left = whole - (selfValue - whole);
            }

            var dateValue = *(double*)date;
            double right;

            if (dateValue > -5.787037037037037E-06)
            {
                right = dateValue;
            }
            else
            {
                var whole = Math.Ceiling(dateValue);
                right = whole - (dateValue - whole);
            }

            return left > right;
        }

        return false;
    }

    /// <summary>
    /// Copies the four af fields at offsets 0, 4, 8 and 12 through AssignString and returns the
    /// destination. AssignArnItem performs exactly the same four steps.
    /// </summary>
    internal static unsafe COnvioARNItem* CopyConstructArnItem(COnvioARNItem* item, COnvioARNItem* source)
    {
        AssignString((af*)item, (af*)source);
        AssignString((af*)((nint)item + 4), (af*)((nint)source + 4));
        AssignString((af*)((nint)item + 8), (af*)((nint)source + 8));
        AssignString((af*)((nint)item + 12), (af*)((nint)source + 12));
        return item;
    }

    internal static unsafe COnvioARNItem* AssignArnItem(COnvioARNItem* item, COnvioARNItem* source)
    {
        AssignString((af*)item, (af*)source);
        AssignString((af*)((nint)item + 4), (af*)((nint)source + 4));
        AssignString((af*)((nint)item + 8), (af*)((nint)source + 8));
        AssignString((af*)((nint)item + 12), (af*)((nint)source + 12));
        return item;
    }

    /// <summary>
    /// Returns the destination unchanged; nothing is read from source.
    /// </summary>
    internal static unsafe COnvioMTDCallbackIntr* CopyCallbackInterface(COnvioMTDCallbackIntr* item, COnvioMTDCallbackIntr* source)
    {
        return item;
    }

    /// <summary>
    /// Recovers the MTD bridge processor from the int-stored GCHandle written by
    /// CreateMtdProcessorHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe OnvioMTDBridgeProcessor GetMtdProcessor(MtdProcessorRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (OnvioMTDBridgeProcessor)handle.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe OnvioMTDBridgeProcessor AccessMtdProcessor(MtdProcessorRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (OnvioMTDBridgeProcessor)handle.Target;
    }

    /// <summary>
    /// Releases the handle that CreateMtdProcessorHandle allocated and zeroes the root.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeMtdProcessor(MtdProcessorRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// GCHandle.Alloc with the default Normal type keeps the processor reachable without pinning
    /// it. The handle is cast to int and stored in the root's first four bytes, which is where
    /// GetMtdProcessor and FreeMtdProcessor read it. Each call allocates a new handle, so a root
    /// already holding one must be freed first or that handle stays allocated.
    /// </summary>
    internal static unsafe MtdProcessorRoot* CreateMtdProcessorHandle(MtdProcessorRoot* root, OnvioMTDBridgeProcessor processor)
    {
        var pointer = (IntPtr)GCHandle.Alloc(processor);
        *(int*)root = (int)pointer.ToPointer();
        return root;
    }

    /// <summary>
    /// Same count-then-elements sequence as SerializeIncomeItemArray, applied to ARN items.
    /// </summary>
    internal static unsafe void SerializeArnItemArray(ArnItemArray* array, CArchive* archive)
    {
        if ((*(int*)((nint)archive + 24) & 1) == 0)
        {
            ArchiveWriteCount(archive, (uint)(*(int*)((nint)array + 8)));
        }
        else
        {
            uint count = ArchiveReadCount(archive);
            SetSize(array, (int)count, -1);
        }
        SerializeArnItemElements(archive, (COnvioARNItem**)*(int*)((nint)array + 4), *(int*)((nint)array + 8));
    }

    /// <summary>
    /// Same chunked raw slot transfer as SerializeIncomeItemElements, applied to ARN item slots.
    /// </summary>
    internal static unsafe void SerializeArnItemElements(CArchive* ar, COnvioARNItem** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }

        var remaining = (uint)nCount;
        var current = pElements;

        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            while (remaining > 0U)
            {
                var chunk = remaining >= 536870911U ? 536870911U : remaining;

                ArchiveWrite(ar, current, chunk * 4U);
                remaining -= chunk;
                current = (COnvioARNItem**)((nint)current + (int)(chunk * 4U));
            }
        }
        else
        {
            while (remaining > 0U)
            {
                var chunk = remaining >= 536870911U ? 536870911U : remaining;
                var bytes = chunk * 4U;

                if (ArchiveRead(ar, current, bytes) != bytes)
                {
                    AfxThrowArchiveException(3, null);
                    return;
                }

                remaining -= chunk;
                current = (COnvioARNItem**)((nint)current + (int)bytes);
            }
        }
    }

    internal static unsafe void delete(void* pointer, void* place, d.__clr_placement_new_t tag)
    {
    }

    /// <summary>
    /// Passes the address of DestroyNativeStatic to _atexit_m.
    /// </summary>
    internal static unsafe void RegisterExitCallback()
    {
        _atexit_m(&DestroyNativeStatic);
    }

    /// <summary>
    /// Exception filter. When the first int of the exception record equals -529697949, it stores
    /// the record and the context pointer in the current-exception slots and calls terminate. Any
    /// other exception returns 0, which in structured exception handling lets the search continue
    /// to outer handlers.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
    internal static unsafe int FilterTerminateException(_EXCEPTION_POINTERS* pExPtrs)
    {
        var record = (EHExceptionRecord*)*(int*)pExPtrs;

        if (*(int*)record != -529697949)
        {
            return 0;
        }

        *(int*)__current_exception() = (int)record;
        // The context pointer is the second field of the exception pointers structure, four bytes
        // after the record pointer.
        var context = *(int*)((nint)pExPtrs + 4);
        *(int*)__current_exception_context() = context;
        terminate();
        return 0;
    }

    /// <summary>
    /// Used when cleanup after a failed load throws in turn. The resulting exception keeps both the
    /// original failure and the later one.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to ModuleUninitializer's handler list; InitializeUninitializer uses this to
    /// subscribe DomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(System.EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Builds a System.Guid from the native GUID layout: a four-byte value, two two-byte values at
    /// offsets 4 and 6, then eight single bytes at offsets 8 to 15.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe System.Guid ToGuid(_GUID* guid)
    {
        var result = new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
        return result;
    }

    /// <summary>
    /// True only when __scrt_native_dllmain_reason is above 1, so the values 0 and 1 give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason > 1U;
    }

    /// <summary>
    /// Returns 0 and does not read cookie. Its only call passes a freshly boxed int.MaxValue to
    /// GC.KeepAlive.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        // && binds tighter than ||. The result is true when per-process set-up exists but has not
        // run, or when native set-up exists, has not run and native start-up is still
        // uninitialized.
        return DefaultDomainHasPerProcess() && !defaultDomainInitializedPerProcess
               || DefaultDomainHasNative() && !defaultDomainInitializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedFlag()
    {
        return fa;
    }

    /// <summary>
    /// Each reset helper below returns one piece of start-up state to 0 or false. None of them
    /// frees anything or takes the lock.
    /// </summary>
    internal static void ResetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void ResetDomainUnloadStarted()
    {
        domainUnloadStarted = 0;
    }

    internal static void ResetDefaultDomainInitialized()
    {
        defaultDomainInitialized = false;
    }

    internal static void ResetPerAppDomainProgress()
    {
        initializedPerAppDomain = (Progress)0;
    }

    internal static void ResetPerProcessProgress()
    {
        initializedPerProcess = (Progress)0;
    }

    internal static void ResetVtablesProgress()
    {
        initializedVtables = (Progress)0;
    }

    internal static void ResetNativeProgress()
    {
        initializedNative = (Progress)0;
    }

    /// <summary>
    /// The message is set before DefaultDomainInitialize runs. Any failure there leaves this text
    /// in the support's message handle, which Initialize's catch reads into the
    /// ModuleLoadException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* support)
    {
        SetMessageText((MessageRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        DefaultDomainInitialize();
    }

    /// <summary>
    /// Sets the unload-registration phase message, then subscribes DomainUnload to module
    /// uninitialization.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(LanguageSupport* support)
    {
        SetMessageText((MessageRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(DomainUnload);
    }

    [SecurityCritical]
    internal static void InvokeAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears the per-process flag. If native state was initialized from
    /// the static constructor, it also runs _cexit and returns native start-up to uninitialized,
    /// which NeedsNativeInitialization then reports as pending again. Always returns 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int NativeExitCallback(void* cookie)
    {
        _exit_callback();
        defaultDomainInitializedPerProcess = false;

        if (nativeInitializedFromCctor)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_uninitialized;
            nativeInitializedFromCctor = false;
        }

        defaultDomainInitializedNative = false;
        return 0;
    }

    /// <summary>
    /// Handles a domain unload at most once: after initialization, the Exchange lets only the first
    /// caller through. It decrements allDomainsCount and runs this domain's app exit callbacks.
    /// Only when the count reaches 0 does it uninitialize the default domain, and only after those
    /// callbacks.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void DomainUnload(object sender, System.EventArgs e)
    {
        if (domainInitialized != 0 && Interlocked.Exchange(ref domainUnloadStarted, 1) == 0)
        {
            bool lastDomain = Interlocked.Decrement(ref allDomainsCount) == 0;
            InvokeAppExitCallback();

            if (lastDomain)
            {
                DefaultDomainUninitialize();
            }
        }
    }

    /// <summary>
    /// Undoes Initialize's domain count after a failed load and runs the same exit steps as
    /// DomainUnload. Anything thrown meanwhile becomes a nested module load exception carrying
    /// innerException and the new failure. The second catch handles throws that are not Exception
    /// objects and passes null as the nested one.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void Cleanup(LanguageSupport* support, Exception innerException)
    {
        try
        {
            bool lastDomain = Interlocked.Decrement(ref allDomainsCount) == 0;
            InvokeAppExitCallback();

            if (lastDomain)
            {
                DefaultDomainUninitialize();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the message handle in the support's first slot, with a null target. SetMessageText
    /// and GetMessageText need it to exist, and DestroyLanguageSupport frees it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* support)
    {
        AllocMessageHandle((MessageRoot*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(LanguageSupport* support)
    {
        FreeMessageHandle((MessageRoot*)support);
    }

    /// <summary>
    /// Counts this domain, then runs language support set-up. On failure, it undoes the count only
    /// if the count was made. It then throws a ModuleLoadException whose message is the phase text
    /// set most recently.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Initialize(LanguageSupport* support)
    {
        var registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();

        try
        {
            SetMessageText((MessageRoot*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();

            // The increment and the flag sit in the finally of an empty try inside a constrained
            // region. A thread abort therefore cannot land between counting the domain and
            // recording that it was counted.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref allDomainsCount);
                registered = true;
            }

            InitializeLanguageSupport(support);
        }
        catch (Exception exception)
        {
            // Cleanup runs only if the increment happened, so allDomainsCount is never decremented
            // for a domain that was not counted.
            if (registered)
            {
                Cleanup(support, exception);
            }
            
            ThrowModuleLoadException(GetMessageText((MessageRoot*)support), exception);
        }
        catch
        {
            if (registered)
            {
                Cleanup(support, null);
            }
            
            ThrowModuleLoadException(GetMessageText((MessageRoot*)support), null);
        }
    }

    /// <summary>
    /// Returns the string held by the handle in the root's first int. AllocMessageHandle must have
    /// run first, and the result is null until SetMessageText has set a target.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetMessageText(MessageRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        return (string)handle.Target;
    }

    /// <summary>
    /// Replaces the handle's target in place. The same handle value stays in the root and no new
    /// handle is allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe MessageRoot* SetMessageText(MessageRoot* root, string message)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Target = message;
        return root;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeMessageHandle(MessageRoot* root)
    {
        var pointer = new IntPtr(*(int*)root);
        var handle = (GCHandle)pointer;

        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Allocates a handle whose target starts as null and stores it in the root as an int.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe MessageRoot* AllocMessageHandle(MessageRoot* root)
    {
        var pointer = (IntPtr)GCHandle.Alloc(null);
        *(int*)root = (int)pointer.ToPointer();
        return root;
    }

    /// <summary>
    /// Returns the lock handle boxed as a ValueType, or null when lockHandle is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            var pointer = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(pointer);
        }

        return null;
    }

    /// <summary>
    /// Clears lockHandle before SetLockObject installs the new value.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLock(object value)
    {
        lockHandle = null;
        SetLockObject(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// The first reference creates the lock object and restarts the count at 0, so after one call
    /// the count is 1. Later calls only increment the count.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!IsLockCreated())
        {
            SetLock(new object());
            lockReferenceCount = 0;
        }

        lockReferenceCount++;
    }

    /// <summary>
    /// Example: after two AddLockReference calls the count is 2. The first RemoveLockReference
    /// leaves 1, and the second destroys the lock object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        lockReferenceCount--;

        if (lockReferenceCount == 0)
        {
            DestroyLockObject();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Enters the monitor only when the lock object exists and reports whether it did. It never
    /// passes a null object to Monitor.Enter, which would throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        var entered = false;

        if (IsLockCreated())
        {
            EnterLock();
            entered = true;
        }

        return entered;
    }

    /// <summary>
    /// Exits only when the lock object exists. _atexit_helper calls it from a finally after a
    /// successful TryEnterLock.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        var exited = false;

        if (IsLockCreated())
        {
            ExitLock();
            exited = true;
        }

        return exited;
    }

    /// <summary>
    /// Adds a reference, creating the lock on first use, and reports whether a lock object exists
    /// afterwards. The exit-list initializers set up their lists only when it does.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockCreated();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        RemoveLockReference();
    }

    /// <summary>
    /// Appends func to the exit list described by the three pointers, under the module lock.
    /// Returns 0 on success, and -1 when func is null, no lock object exists or memory runs out.
    /// The stored list fields are re-encoded only after the slot is written, so an early exception
    /// leaves them as they were.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void*** __ponexitend_e, void*** __ponexitbegin_e)
    {
        delegate*<void> registered = null;

        if (func == null)
        {
            return -1;
        }

        if (TryEnterLock())
        {
            try
            {
                var begin = (void**)DecodePointer(*__ponexitbegin_e);
                var end = (void**)DecodePointer(*__ponexitend_e);

                var usedBytes = (int)((nint)end - (nint)begin);

                // usedBytes >> 2 is the number of slots in use, and the list grows once that count
                // reaches the capacity. With capacity 32 and 31 slots used, 31 < 31 is false and
                // the slot is written directly. With 32 slots used, 31 < 32 is true and the list
                // grows first.
                if (*__pexit_list_size - 1U < (uint)usedBytes >> 2)
                {
                    try
                    {
                        var currentBytes = *__pexit_list_size * 4U;

                        uint growBytes;

                        // Growth doubles the byte size but adds at most 2048 bytes. 32 slots (128
                        // bytes) become 256 bytes and 64 slots. 600 slots (2400 bytes) gain 2048
                        // bytes and 512 slots, giving 4448 bytes and 1112 slots, since 2048 bytes
                        // hold exactly 512 slots.
                        if (currentBytes < 2048U)
                        {
                            growBytes = currentBytes;
                        }
                        else
                        {
                            growBytes = 2048U;
                        }

                        var newSize = new IntPtr((int)(currentBytes + growBytes));
                        var oldBlock = new IntPtr(begin);
                        var newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);

                        // The end pointer is rebuilt from the saved byte count because the
                        // reallocated block may sit at a new address.
                        end = (void**)((nint)newBlock.ToPointer() + usedBytes);
                        begin = (void**)newBlock.ToPointer();
                        var currentCount = *__pexit_list_size;
                        uint growCount;

                        if (512U < currentCount)
                        {
                            growCount = 512U;
                        }
                        else
                        {
                            growCount = currentCount;
                        }

                        *__pexit_list_size = currentCount + growCount;
                    }
                    catch (OutOfMemoryException)
                    {
                        // If the larger request fails, this falls back to adding 16 bytes, room
                        // for four more slots. If that also fails, the outer catch leaves
                        // registered null and the method returns -1.
                        var newSize = new IntPtr((int)(*__pexit_list_size * 4U + 16U));
                        var oldBlock = new IntPtr(begin);
                        var newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);

                        end = (void**)((nint)newBlock.ToPointer() - (nint)begin + (nint)end);
                        begin = (void**)newBlock.ToPointer();
                        *__pexit_list_size = *__pexit_list_size + 4U;
                    }
                }

                *end = (void*)func;
                end++;

                // Set only after the slot is written and end is advanced, so any exception above
                // leaves it null and the result -1.
                registered = func;
                *__ponexitbegin_e = (void**)EncodePointer(begin);
                *__ponexitend_e = (void**)EncodePointer(end);
            }
            catch (OutOfMemoryException)
            {
            }
            finally
            {
                // Runs whether or not an exception occurred, so the monitor taken by TryEnterLock
                // is released before returning.
                TryExitLock();
            }

            if (registered != null)
            {
                return 0;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sets up the process-wide exit list with a 128-byte block, room for 32 four-byte slots. It
    /// stores the begin pointer encoded and the end equal to it. Returns 1 on success, or 0 when no
    /// lock object exists, in which case the list fields are untouched.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        var result = 0;

        if (InitializeLock())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)EncodePointer(block.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same set-up for the per-domain list, but it returns 1 even when the lock is missing and
    /// nothing was allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }

        return 1;
    }

    [DebuggerStepThrough]
    internal static System.ModuleHandle GetModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata token and resolves it to a method in the module
    /// containing ThisModule. Returns that method's native entry point as a function pointer. A
    /// token that does not name a method in that module makes ResolveMethodHandle throw.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        var module = GetModuleHandle();
        var method = module.ResolveMethodHandle((int)methodToken);
        var pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
