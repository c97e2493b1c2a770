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
    internal struct char_buffer
    {
        [FieldOffset(0)] internal int buffer;
    }
}

internal partial class Module1
{
    internal static bool fa;
    internal static bool defaultDomainInitializedPerProcess;
    internal static int allDomainsCount;
    internal static bool nativeInitializedFromCctor;
    internal static bool defaultDomainInitializedNative;
    internal unsafe static void** __onexitbegin_m;
    internal static uint __exit_list_size;
    internal unsafe static void** __onexitend_m;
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
    internal unsafe static void InitializeLanguageSupport(LanguageSupport* support)
    {
        initializedVtables = Progress._Started;
        // In this stub nothing runs between these two steps. In the C++/CLI runtime, the vtable
        // step runs the module's vtable fixup initializers at this point.
        initializedVtables = Progress._Complete;
        fa = true;
        if (DefaultDomainHasPerProcess())
        {
            InitializeDefaultDomain(support);
        }
        initializedPerAppDomain = Progress._Started;
        // This stub sets up only the app-domain atexit list. The C++/CLI runtime's per-app-domain
        // step also runs the module's per-app-domain managed initializers.
        _initatexit_app_domain();
        initializedPerAppDomain = Progress._Complete;
        domainInitialized = 1;
        InitializeUninitializer(support);
    }

    // DefaultDomain::HasPerProcess: the module is in the process's default domain.
    internal static bool DefaultDomainHasPerProcess()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    // DefaultDomain::HasNative: the module has native code to start.
    internal static bool DefaultDomainHasNative()
    {
        return true;
    }

    // DefaultDomain::Initialize: native start and the per-process atexit list, once a process.
    internal static void DefaultDomainInitialize()
    {
        if (NeedsNativeInitialization())
        {
            // This stub runs no native initializers: it only installs the thrower and sets the
            // flags and the startup state. The C++/CLI runtime runs the module's native C and C++
            // static initializers here.
            initializedNative = Progress._Started;
            nativeThrower = ThrowNative;
            SetThrower(nativeThrower);
            __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            __scrt_native_dllmain_reason = 1;
            defaultDomainInitializedNative = true;
            nativeInitializedFromCctor = true;
            initializedNative = Progress._Complete;
            initializedPerProcess = Progress._Started;
            // This stub sets up only the per-process atexit list. The C++/CLI runtime's
            // per-process step also runs the module's per-process managed initializers.
            _initatexit_m();
            defaultDomainInitializedPerProcess = true;
            initializedPerProcess = Progress._Complete;
            defaultDomainInitialized = true;
        }
    }

    // DefaultDomain::Uninitialize
    internal unsafe static void DefaultDomainUninitialize()
    {
        NativeExitCallback(null);
    }

    internal unsafe static void SetLockObject(object value)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal unsafe static object GetLockObject()
    {
        return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
    }

    internal unsafe static void DestroyLockObject()
    {
        if (lockHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
            lockHandle = null;
        }
    }

    internal unsafe static int _atexit_m(delegate*<void> func)
    {
        fixed (uint* size = &__exit_list_size)
        fixed (void*** end = &__onexitend_m)
        fixed (void*** begin = &__onexitbegin_m)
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
        RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
    }

    internal unsafe static void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    // The atexit destructor thunk of a native static (its object is not in these files).
    internal static void DestroyNativeStatic()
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

    // The names the runtime's second copy (ViewStyleAndRuntime.cs) gives the same state and functions.
    internal static bool atm() => DefaultDomainHasPerProcess();
    internal static bool atn() => DefaultDomainHasNative();
    internal static void atq() => DefaultDomainInitialize();
    internal unsafe static void aue(LanguageSupport* a) => InitializeLanguageSupport(a);
    internal static void auh() => DefaultDomainUninitialize();
    internal static void aut(object value) => SetLockObject(value);
    internal static object auu() => GetLockObject();
    internal static void auv() => DestroyLockObject();
    internal static ref bool qk => ref fa;
    internal static ref bool qm => ref defaultDomainInitializedPerProcess;
    internal static ref int qn => ref allDomainsCount;
    internal static ref int qo => ref domainInitialized;
    internal static ref int qi => ref domainUnloadStarted;
    internal static ref bool qq => ref nativeInitializedFromCctor;
    internal static ref bool qr => ref defaultDomainInitialized;
    internal static ref bool qt => ref defaultDomainInitializedNative;
    internal static ref Progress qs => ref initializedPerAppDomain;
    internal static ref Progress qp => ref initializedPerProcess;
    internal static ref Progress qg => ref initializedVtables;
    internal static ref Progress qj => ref initializedNative;
    internal unsafe static ref void* rg => ref lockHandle;
    internal static ref int rh => ref lockReferenceCount;
}
