/*
 * Holds two groups of static helpers. The first group works on raw editor view-style memory and
 * reaches each field at a fixed byte offset: it frees a line marker's image, empties the font-name
 * table, registers the style, marker and fixed colour pairs with a palette, and sets a style's
 * font name. The second group supports loading and unloading the native C++ runtime inside a
 * managed module. It covers an exception filter, helpers that always throw load exceptions, and a
 * GCHandle slot that holds the current failure message. It also covers a counter that is guarded
 * with Interlocked and paired between load and unload, a reference-counted lock object, and
 * resolution of a metadata token to a native entry point. The message slot must be created by auq,
 * then written and read by auo and aun, and finally freed by aup.
 */
using CrtImplementationDetails;
using Scintilla;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Reads the image pointer stored as a 32-bit value at byte offset 20 of the marker. When it is
    /// non-null, the image's contents are destroyed and its 28-byte block is freed. The marker's
    /// own memory is left alone.
    /// </summary>
    internal unsafe static void DestroyLineMarker(LineMarker* a)
    {
        XPM* ptr = (XPM*)(nint)(*(int*)((byte*)a + 20));
        if (ptr != null)
        {
            DestroyXPM(ptr);
            delete(ptr, 28u);
        }
    }

    internal unsafe static void DestroyFontNames(FontNames* a)
    {
        ClearFontNames(a);
    }

    /// <summary>
    /// The entry count sits at byte offset 512 and the entries are 4-byte array pointers starting
    /// at offset 0. With a count of 3, the arrays at offsets 0, 4 and 8 are deleted. A count of
    /// zero or less skips the loop, but the count is still written back as 0.
    /// </summary>
    internal unsafe static void ClearFontNames(FontNames* a)
    {
        int n = 0;
        if (*(int*)((byte*)a + 512) > 0)
        {
            do
            {
                DeleteArray((void*)(nint)(*(int*)((byte*)(void*)a + n * 4)));
                n++;
            }
            while (n < *(int*)((byte*)a + 512));
        }
        *(int*)((byte*)a + 512) = 0;
    }

    /// <summary>
    /// Walks three tables, then ten fixed colour pairs, passing each colour pair to PaletteWantFind
    /// with the same want flag. The first table has 128 styles with a stride of 84 bytes, and each
    /// style has two pairs, 8 bytes below and at the cursor. For example, style 0 uses offsets 516
    /// and 524, and style 1 uses 600 and 608.
    /// </summary>
    internal unsafe static void RefreshViewStyleColourPalette(ViewStyle* a, Palette* pal, [MarshalAs(UnmanagedType.U1)] bool want)
    {
        ViewStyle* ptr = (ViewStyle*)((byte*)a + 524);
        uint num = 128u;
        do
        {
            PaletteWantFind(pal, (ColourPair*)((byte*)ptr - 8), want);
            PaletteWantFind(pal, (ColourPair*)ptr, want);
            ptr = (ViewStyle*)((byte*)ptr + 84);
            num--;
        }
        while (num != 0);
        // Eight colour pairs 12 bytes apart, at offsets 12040 through 12124.
        ViewStyle* ptr2 = (ViewStyle*)((byte*)a + 12040);
        num = 8u;
        do
        {
            PaletteWantFind(pal, (ColourPair*)ptr2, want);
            ptr2 = (ViewStyle*)((byte*)ptr2 + 12);
            num--;
        }
        while (num != 0);
        // Thirty-two line markers 24 bytes apart, starting at offset 11268; each one refreshes its
        // own colours.
        ViewStyle* ptr3 = (ViewStyle*)((byte*)a + 11268);
        num = 32u;
        do
        {
            RefreshLineMarkerColourPalette((LineMarker*)ptr3, pal, want);
            ptr3 = (ViewStyle*)((byte*)ptr3 + 24);
            num--;
        }
        while (num != 0);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12156), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12168), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12176), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12188), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12200), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12208), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12216), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12308), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12320), want);
        PaletteWantFind(pal, (ColourPair*)((byte*)a + 12328), want);
    }

    /// <summary>
    /// Uses the same 84-byte style stride as the palette walk. The font field of style 2 is at
    /// 2*84+540 = 708. The ViewStyle pointer itself is passed as the FontNames, so the font-name
    /// table sits at the start of the structure.
    /// </summary>
    internal unsafe static void SetStyleFontName(ViewStyle* a, int styleIndex, sbyte* name)
    {
        *(int*)((byte*)a + (long)styleIndex * 84L + 540) = SaveFontName((FontNames*)(void*)a, name);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
    internal unsafe static int ate(_EXCEPTION_POINTERS* pExPtrs)
    {
        // Acts as an exception filter. The first field of the exception record is compared against
        // a fixed code, and any other code returns 0 so the search continues. On a match, the
        // record and the context pointer (read 4 bytes into the pointers structure) are stored as
        // the current exception before terminate is called. The final return is reached only if
        // terminate returns.
        EHExceptionRecord* ptr = *(EHExceptionRecord**)pExPtrs;
        if (*(int*)ptr != -529697949)
        {
            return 0;
        }
        *(void**)__current_exception() = ptr;
        void* ptr2 = *(void**)((byte*)pExPtrs + 4);
        *(void**)__current_exception_context() = ptr2;
        terminate();
        return 0;
    }

    /// <summary>
    /// Always throws. The nested exception can be null, as auj passes when a thrown object is not
    /// an Exception.
    /// </summary>
    internal static void atf(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void atg(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void atg(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void ath(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal unsafe static Guid ati(_GUID* guid)
    {
        // Builds the Guid from the native 16-byte layout: a 32-bit value, two 16-bit values and
        // eight single bytes, each read in host byte order.
        Guid result = new Guid((uint)(*(int*)guid), *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *(byte*)((byte*)guid + 8), *(byte*)((byte*)guid + 9), *(byte*)((byte*)guid + 10), *(byte*)((byte*)guid + 11), *(byte*)((byte*)guid + 12), *(byte*)((byte*)guid + 13), *(byte*)((byte*)guid + 14), *(byte*)((byte*)guid + 15));
        return result;
    }

    [SecuritySafeCritical]
    internal unsafe static int atl(void* cookie)
    {
        // Returns 0 whatever the cookie holds.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ato()
    {
        return ((atm() && !qm) || (atn() && !qt && (int)__scrt_current_native_startup_state == 0)) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool atp()
    {
        return qk;
    }

    internal static void atr()
    {
        qo = 0;
    }

    internal static void ats()
    {
        qi = 0;
    }

    internal static void att()
    {
        qr = false;
    }

    internal static void atu()
    {
        qs = Progress._NotInitialized;
    }

    internal static void atv()
    {
        qp = Progress._NotInitialized;
    }

    internal static void atw()
    {
        qg = Progress._NotInitialized;
    }

    internal static void atx()
    {
        qj = Progress._NotInitialized;
    }

    [SecuritySafeCritical]
    internal unsafe static void atz(LanguageSupport* a)
    {
        // Writes the failure message into the slot before atq runs. If a failure then reaches
        // aum's handler, this text is what aun reads back.
        auo((dx*)(void*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        atq();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void aud(LanguageSupport* a)
    {
        auo((dx*)(void*)a, "The C++ module failed to load during registration for the unload events.\n");
        ath(aui);
    }

    [SecurityCritical]
    internal static void auf()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// _cexit runs and the native startup state returns to uninitialized only when qq was set. qq
    /// is then cleared, so a repeated call skips that step.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int aug(void* cookie)
    {
        _exit_callback();
        qm = false;
        if (qq)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            qq = false;
        }
        qt = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void aui(object sender, EventArgs e)
    {
        // Interlocked.Exchange on qi lets the body run at most once, even under concurrent or
        // repeated unload events, and only while qo is nonzero. The call that brings qn to zero
        // also runs auh. ats resets qi to 0 and rearms it.
        if (qo != 0 && Interlocked.Exchange(ref qi, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref qn) == 0;
            auf();
            if (flag)
            {
                auh();
            }
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal unsafe static void auj(LanguageSupport* a, Exception innerException)
    {
        // Undoes the counter increment from aum on the failure path. Any exception from this
        // cleanup is rethrown by atf together with the original exception.
        try
        {
            bool flag = Interlocked.Decrement(ref qn) == 0;
            auf();
            if (flag)
            {
                auh();
            }
        }
        catch (Exception nestedException)
        {
            atf(innerException, nestedException);
        }
        catch
        {
            atf(innerException, null);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* auk(LanguageSupport* a)
    {
        auq((dx*)(void*)a);
        return a;
    }

    [SecurityCritical]
    internal unsafe static void aul(LanguageSupport* a)
    {
        aup((dx*)(void*)a);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void aum(LanguageSupport* a)
    {
        // The increment and flag = true happen inside a finally block, so they complete together
        // and an asynchronous abort cannot separate them. The catch blocks use flag to decide
        // whether the counter must be undone through auj. They then throw a ModuleLoadException
        // whose text is the message most recently written to the slot.
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            auo((dx*)(void*)a, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref qn);
                flag = true;
            }
            aue(a);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                auj(a, innerException);
            }
            atg(aun((dx*)(void*)a), innerException);
        }
        catch
        {
            if (flag)
            {
                auj(a, null);
            }
            atg(aun((dx*)(void*)a), null);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static string aun(dx* a)
    {
        // The slot at a holds a GCHandle pointer whose target is the message string. After aup
        // nulls the slot, converting the zero pointer to a GCHandle throws.
        GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)a);
        return (string)gCHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static dx* auo(dx* a, string t)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)a);
        gCHandle.Target = t;
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void aup(dx* a)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(void**)a);
        gCHandle.Free();
        *(void**)a = null;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static dx* auq(dx* a)
    {
        // Allocates a normal handle with a null target and stores it in the slot. auk calls this
        // and aul frees the slot through aup.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(void**)a = intPtr.ToPointer();
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType aur()
    {
        // Returns null while rg is null; otherwise returns the GCHandle built from rg, boxed.
        if (rg != null)
        {
            IntPtr value = new IntPtr(rg);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void aus(object value)
    {
        rg = null;
        aut(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool auw()
    {
        return auu() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void aux()
    {
        // Reference-counts the lock object. The first call, when auw reports none, creates a new
        // object and sets rh to 0, and every call then adds one. Two aux calls give rh = 2; two
        // later auy calls bring it to 0, which runs auv.
        if (!auw())
        {
            aus(new object());
            rh = 0;
        }
        rh++;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void auy()
    {
        rh--;
        if (rh == 0)
        {
            auv();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void auz()
    {
        Monitor.Enter(auu());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ava()
    {
        Monitor.Exit(auu());
    }

    /// <summary>
    /// Enters the monitor only when a lock object exists and reports whether it did, so a caller
    /// should call avc only after avb has returned true.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool avb()
    {
        bool result = false;
        if (auw())
        {
            auz();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool avc()
    {
        bool result = false;
        if (auw())
        {
            ava();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool avd()
    {
        // Registers one more user through aux and then reports whether a lock object now exists.
        // ave undoes one registration.
        aux();
        return auw();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ave()
    {
        auy();
    }

    [DebuggerStepThrough]
    internal static ModuleHandle avf()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> avg(delegate*<void*> methodToken)
    {
        // The argument is used as an integer metadata token, resolved within this module to a
        // method handle, and returned as that method's native entry point.
        RuntimeMethodHandle runtimeMethodHandle = avf().ResolveMethodHandle((int)(void*)methodToken);
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
