// Stand-in for the Microsoft C++/CLI runtime (mstartup, the managed atexit lists, the <Module>
// static constructor) that the compiler linked into the mixed-mode module, and its CRT types.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using CrtImplementationDetails;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace CrtImplementationDetails
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct LanguageSupport
    {
        [FieldOffset(0)] internal int handle;
    }

    internal enum Progress
    {
        _NotInitialized = 0,
        _Started = 1,
        _Complete = 2
    }

    internal class ThisModule
    {
    }
}

internal enum __scrt_native_startup_state
{
    uninitialized = 0,
    __scrt_uninitialized = 0,
    initializing = 1,
    initialized = 2
}

[StructLayout(LayoutKind.Explicit, Size = 32)]
internal struct EHExceptionRecord
{
    [FieldOffset(0)] internal int ExceptionCode;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal struct _EXCEPTION_POINTERS
{
    [FieldOffset(0)] internal int ExceptionRecord;
    [FieldOffset(4)] internal int ContextRecord;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
internal struct _GUID
{
    [FieldOffset(0)] internal uint Data1;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
internal struct _SYSTEMTIME
{
    [FieldOffset(0)] internal ushort wYear;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
internal struct _s__ThrowInfo
{
    [FieldOffset(0)] internal uint attributes;
}

namespace c
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace d
{
    internal struct __clr_placement_new_t
    {
    }
}

namespace msclr.interop.details
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct ag
    {
        [FieldOffset(0)] internal int buffer;
    }
}

internal partial class Module1
{
    internal static bool fa;
    internal static bool fc;
    internal static int fd;
    internal static bool fg;
    internal static bool fj;
    internal unsafe static void** ft;
    internal static uint fu;
    internal unsafe static void** fx;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    internal static uint __scrt_native_dllmain_reason = 0xFFFFFFFFu;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void NativeThrower(int kind, int cause);

    private static NativeThrower nativeThrower;

    [DllImport("native")]
    private static extern void SetThrower(NativeThrower thrower);

    // The <Module> static constructor of the C++/CLI module.
    [ModuleInitializer]
    internal unsafe static void ModuleStart()
    {
        LanguageSupport support;
        ConstructLanguageSupport(&support);
        try
        {
            Initialize(&support);
        }
        finally
        {
            DestroyLanguageSupport(&support);
        }
    }

    // LanguageSupport::_Initialize
    internal unsafe static void le(LanguageSupport* support)
    {
        initializedVtables = Progress._Started;
        initializedVtables = Progress._Complete;
        fa = true;
        if (km())
        {
            InitializeDefaultDomain(support);
        }
        initializedPerAppDomain = Progress._Started;
        _initatexit_app_domain();
        initializedPerAppDomain = Progress._Complete;
        domainInitialized = 1;
        InitializeUninitializer(support);
    }

    // DefaultDomain::HasPerProcess: the module is in the process's default domain.
    internal static bool km()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    // DefaultDomain::HasNative: the module has native code to start.
    internal static bool kn()
    {
        return true;
    }

    // DefaultDomain::Initialize: native start and the per-process atexit list, once a process.
    internal static void kq()
    {
        if (NeedsNativeInitialization())
        {
            initializedNative = Progress._Started;
            nativeThrower = ThrowNative;
            SetThrower(nativeThrower);
            __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            __scrt_native_dllmain_reason = 1;
            fj = true;
            fg = true;
            initializedNative = Progress._Complete;
            initializedPerProcess = Progress._Started;
            _initatexit_m();
            fc = true;
            initializedPerProcess = Progress._Complete;
            defaultDomainInitialized = true;
        }
    }

    // DefaultDomain::Uninitialize
    internal unsafe static void lh()
    {
        NativeExitCallback(null);
    }

    internal unsafe static void lt(object value)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal unsafe static object lu()
    {
        return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
    }

    internal unsafe static void lv()
    {
        if (lockHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
            lockHandle = null;
        }
    }

    internal unsafe static int _atexit_m(delegate*<void> func)
    {
        fixed (uint* size = &fu)
        fixed (void*** end = &fx)
        fixed (void*** begin = &ft)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    internal unsafe static int _atexit_m_appdomain(delegate*<void> func)
    {
        fixed (uint* size = &__exit_list_size_app_domain)
        fixed (void*** end = &__onexitend_app_domain)
        fixed (void*** begin = &__onexitbegin_app_domain)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    // Runs a list newest first, each function once, then frees it and drops the lock reference its
    // _initatexit took.
    private unsafe static void RunExitList(ref void** begin, ref void** end, ref uint size)
    {
        if (begin == null)
        {
            return;
        }
        void** first = (void**)DecodePointer(begin);
        void** last = (void**)DecodePointer(end);
        while (--last >= first)
        {
            void* entry = *last;
            *last = null;
            if (entry != null)
            {
                ((delegate*<void>)entry)();
            }
        }
        Marshal.FreeHGlobal(new IntPtr(first));
        begin = null;
        end = null;
        size = 0;
        ReleaseLock();
    }

    internal unsafe static void _exit_callback()
    {
        RunExitList(ref ft, ref fx, ref fu);
    }

    internal unsafe static void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    // The atexit destructor thunk of a native static (its object is not in these files).
    internal static void kb()
    {
    }

    private static void ThrowNative(int kind, int cause)
    {
        switch (kind)
        {
            case 1: throw new CInvalidArgException();
            case 2: throw new CArchiveException(cause);
            case 3: throw new CMemoryException();
            default: throw new InvalidOperationException("native terminate (" + kind + ")");
        }
    }

    // 001's names for the same runtime state and functions.
    internal static bool atm() => km();
    internal static bool atn() => kn();
    internal static void atq() => kq();
    internal unsafe static void aue(LanguageSupport* a) => le(a);
    internal static void auh() => lh();
    internal static void aut(object value) => lt(value);
    internal static object auu() => lu();
    internal static void auv() => lv();
    internal static ref bool qk => ref fa;
    internal static ref bool qm => ref fc;
    internal static ref int qn => ref fd;
    internal static ref int qo => ref domainInitialized;
    internal static ref int qi => ref domainUnloadStarted;
    internal static ref bool qq => ref fg;
    internal static ref bool qr => ref defaultDomainInitialized;
    internal static ref bool qt => ref fj;
    internal static ref Progress qs => ref initializedPerAppDomain;
    internal static ref Progress qp => ref initializedPerProcess;
    internal static ref Progress qg => ref initializedVtables;
    internal static ref Progress qj => ref initializedNative;
    internal unsafe static ref void* rg => ref lockHandle;
    internal static ref int rh => ref lockReferenceCount;
    internal unsafe static ref void** re => ref ft;
    internal unsafe static ref void** ri => ref fx;
    internal static ref uint rf => ref fu;
}
