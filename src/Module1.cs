/*
 * Carries a C++ module's managed side: it declares the native entry points the module calls, keeps
 * the module's load and unload bookkeeping, and implements container, string, mutex and timer
 * operations directly on raw memory. Loading goes through InitializeModule, which counts the
 * module in moduleCount, runs the initialization steps and, on failure, unwinds through
 * CleanupAfterFailure. Unloading arrives through OnDomainUnload, which RegisterUnloadEvents hooks
 * to both DomainUnload and ProcessExit. Load-failure messages travel through a GCHandle stored in
 * the first four bytes of a d.LanguageSupport block; each step stores its text first, and the text
 * is read back when a step throws. The exit-list setup in _initatexit_m and _initatexit_app_domain
 * first takes a reference on a counted Monitor lock object, and most remaining helpers read and
 * write fixed byte offsets, so those offsets must match the native layouts.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Goes from 0 to 1 through Interlocked.Exchange in OnDomainUnload, so only the first of the
    /// unload notifications runs the exit callbacks; ResetExitInvoked sets it back to 0.
    /// FixedAddressValueType keeps each of these statics at one address for the life of the app
    /// domain, so a native pointer to one stays valid.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitInvoked;

    /// <summary>
    /// initializationState, vtablesState, perAppDomainState and perProcessState each have a Reset
    /// method that returns them to NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static d.Progress.State initializationState;

    [FixedAddressValueType]
    internal static bool defaultDomainInitialized;

    [FixedAddressValueType]
    internal static d.Progress.State vtablesState;

    /// <summary>
    /// OnDomainUnload does nothing while this is 0, so an unload that arrives before it is set runs
    /// no exit callbacks; ResetModuleInitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleInitialized;

    [FixedAddressValueType]
    internal static d.Progress.State perAppDomainState;

    [FixedAddressValueType]
    internal static d.Progress.State perProcessState;

    /// <summary>
    /// Holds 32 after _initatexit_app_domain allocates the list, the number of entries its block
    /// has room for.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list, kept in the form _encode_pointer returns, so it must go
    /// through _decode_pointer before being dereferenced. Right after setup the end pointer equals
    /// it, which is how an empty list looks.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// GCHandle value of the object that EnterLock and ExitLock pass to Monitor; null means no lock
    /// object is stored. GetLockHandle turns it back into a GCHandle.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Counts InitializeLock and AddLockReference calls not yet matched by a release; a release
    /// that brings it to 0 calls FreeLockHandle. Example: two InitializeLock calls give 2, and the
    /// second release drops it to 0 and frees the handle.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockReferenceCount;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Every import here uses SetLastError = true, so right after a call Marshal.GetLastWin32Error
    /// returns the error code the native function left behind.
    /// </summary>
    [DllImport("win32", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [DllImport("win32", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// Managed overload used when an inner exception is available; it wraps the message and inner
    /// exception in a plain Exception and never returns normally. The one-argument
    /// ThrowLoadException goes to the native entry point instead.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ThrowLoadException(string message, Exception innerException)
    {
        throw new Exception(message, innerException);
    }

    [DllImport("win32", EntryPoint = "ThrowLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowLoadException(string message);

    [DllImport("win32", EntryPoint = "NativeCallback", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void NativeCallback();

    /// <summary>
    /// Reports a load whose cleanup also failed. Null entries are removed before building the
    /// AggregateException, so a call with (inner, null) yields one inner exception and (null, null)
    /// yields none.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ThrowCleanupException(Exception innerException, Exception cleanupException)
    {
        throw new AggregateException("The module failed to load, and cleaning up after it failed too.",
                                     Array.FindAll(new[] { innerException, cleanupException }, error => error != null));
    }

    /// <summary>
    /// Subscribes the same handler to both DomainUnload and ProcessExit, so it can run twice in one
    /// process; OnDomainUnload relies on its exitInvoked exchange to turn the second run into a
    /// no-op.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void RegisterUnloadHandler(EventHandler handler)
    {
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }

    [DllImport("win32", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    [DllImport("win32", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    [DllImport("win32", EntryPoint = "_encode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encode_pointer(void* pointer);

    [DllImport("win32", EntryPoint = "_decode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* pointer);

    [DllImport("win32", EntryPoint = "_encoded_null", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// ThisCall imports pass their first pointer argument as the native this pointer, so the object
    /// being acted on always comes first, as the facet does here.
    /// </summary>
    [DllImport("win32", EntryPoint = "FacetRelease", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.locale.facet* FacetRelease(std.locale.facet* facet);

    /// <summary>
    /// StringConstruct has four overloads bound to four separate entry points (copy, empty, C
    /// string, and chars plus length). C# picks among them by argument types, so changing a
    /// parameter type can route a call to a different native function.
    /// </summary>
    [DllImport("win32", EntryPoint = "StringConstructCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConstruct(std.ae* target, std.ae* source);

    [DllImport("win32", EntryPoint = "StringDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StringDestroy(std.ae* target);

    [DllImport("win32", EntryPoint = "StringCStr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* StringCStr(std.ae* text);

    [DllImport("win32", EntryPoint = "new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [DllImport("win32", EntryPoint = "delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* pointer);

    [DllImport("win32", EntryPoint = "DeleteArray", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteArray(void* pointer);

    [DllImport("win32", EntryPoint = "LockitAcquire", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void LockitAcquire(int kind);

    [DllImport("win32", EntryPoint = "LockitRelease", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void LockitRelease(int kind);

    [DllImport("win32", EntryPoint = "ExceptionConstructCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* ExceptionConstruct(std.exception* target, std.exception* source);

    [DllImport("win32", EntryPoint = "ExceptionDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ExceptionDestroy(std.exception* target);

    [DllImport("win32", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void abort();

    [DllImport("win32", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* pointers);

    [DllImport("win32", EntryPoint = "LogicErrorDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LogicErrorDestroy(std.dg* target);

    [DllImport("win32", EntryPoint = "StringAssign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringAssign(std.ae* target, std.ae* source);

    [DllImport("win32", EntryPoint = "StringSize", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringSize(std.ae* text);

    [DllImport("win32", EntryPoint = "StringReserve", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StringReserve(std.ae* text, uint capacity);

    [DllImport("win32", EntryPoint = "WStringConstructChars", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.dh* WStringConstruct(std.dh* target, char* text, uint length);

    /// <summary>
    /// IosFill, IosWidth, IosPrecision and IosFlags each pair a getter and a setter under one C#
    /// name; the extra argument selects the entry point whose name ends in Set.
    /// </summary>
    [DllImport("win32", EntryPoint = "IosFill", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte IosFill(std.ios* ios);

    [DllImport("win32", EntryPoint = "IosFillSet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte IosFill(std.ios* ios, sbyte fill);

    [DllImport("win32", EntryPoint = "LogicErrorConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.dg* LogicErrorConstruct(std.dg* target, int first, int second);

    [DllImport("win32", EntryPoint = "StreamBufPutN", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int StreamBufPutN(std.streambuf* buffer, sbyte* text, int count);

    [DllImport("win32", EntryPoint = "LogicErrorMessage", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* LogicErrorMessage(std.dg* error, std.ae* result);

    [DllImport("win32", EntryPoint = "OStreamWriteInt", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamWriteInt(std.ostream* stream, int value);

    [DllImport("win32", EntryPoint = "OStreamWriteLong", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamWriteLong(std.ostream* stream, int value);

    [DllImport("win32", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* destination, void* source, uint count);

    [DllImport("win32", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int VariantCopy(tagVARIANT* destination, tagVARIANT* source);

    [DllImport("win32", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void VariantInit(tagVARIANT* variant);

    [DllImport("win32", EntryPoint = "InterlockedIncrement", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedIncrement(int* value);

    /// <summary>
    /// Turns an HRESULT into the matching managed exception through Marshal.ThrowExceptionForHR;
    /// CheckHResult calls it only for negative values, which COM treats as failures.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void _com_issue_error(int hr)
    {
        Marshal.ThrowExceptionForHR(hr);
    }

    [DllImport("win32", EntryPoint = "WStringConstructCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.dh* WStringConstruct(std.dh* target, std.dh* source);

    [DllImport("win32", EntryPoint = "WStringDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void WStringDestroy(std.dh* target);

    [DllImport("win32", EntryPoint = "StringAt", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* StringAt(std.ae* text, uint position);

    [DllImport("win32", EntryPoint = "StringConstructEmpty", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConstruct(std.ae* target);

    /// <summary>
    /// With a null output buffer and a length of 0, MultiByteToWideChar reports the needed
    /// character count instead of converting; GetWideCharBufferSize relies on this before
    /// ConvertToWideChar does the real conversion.
    /// </summary>
    [DllImport("win32", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MultiByteToWideChar(uint codePage, uint flags, sbyte* multiByteText, int multiByteLength, char* wideText, int wideLength);

    [DllImport("win32", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WideCharToMultiByte(uint codePage, uint flags, char* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

    [DllImport("win32", EntryPoint = "IosWidth", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosWidth(std.ios_base* ios);

    [DllImport("win32", EntryPoint = "IosPrecision", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosPrecision(std.ios_base* ios);

    [DllImport("win32", EntryPoint = "StreamBufLock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StreamBufLock(std.streambuf* buffer);

    [DllImport("win32", EntryPoint = "IosTie", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* IosTie(std.ios* ios);

    /// <summary>
    /// MarshalAs U1 makes the return a one-byte bool matching a native bool; the default four-byte
    /// bool marshaling would also read bytes the native side did not set.
    /// </summary>
    [DllImport("win32", EntryPoint = "IosGood", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IosGood(std.ios_base* ios);

    [DllImport("win32", EntryPoint = "StreamBufUnlock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StreamBufUnlock(std.streambuf* buffer);

    [DllImport("win32", EntryPoint = "UncaughtException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool UncaughtException();

    [DllImport("win32", EntryPoint = "OStreamSuffix", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void OStreamSuffix(std.ostream* stream);

    [DllImport("win32", EntryPoint = "CompareInts", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool CompareInts(int* left, int* right);

    [DllImport("win32", EntryPoint = "StreamBufPutC", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int StreamBufPutC(std.streambuf* buffer, sbyte value);

    [DllImport("win32", EntryPoint = "EndOfFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int EndOfFile();

    [DllImport("win32", EntryPoint = "IosRdbuf", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.streambuf* IosRdbuf(std.ios* ios);

    [DllImport("win32", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* text);

    [DllImport("win32", EntryPoint = "CharTraitsLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint CharTraitsLength(sbyte* text);

    [DllImport("win32", EntryPoint = "StringConstructCStr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConstruct(std.ae* target, sbyte* text);

    [DllImport("win32", EntryPoint = "ExceptionWhat", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* ExceptionWhat(std.exception* error);

    [DllImport("win32", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* exceptionObject, int state);

    [DllImport("win32", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("win32", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

    [DllImport("win32", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [DllImport("win32", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buildObject);

    [DllImport("win32", EntryPoint = "IosClear", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void IosClear(std.ios* ios, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

    [DllImport("win32", EntryPoint = "OStreamFlush", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamFlush(std.ostream* stream);

    [DllImport("win32", EntryPoint = "strcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strcpy(sbyte* destination, sbyte* source);

    [DllImport("win32", EntryPoint = "StringLength", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringLength(std.ae* text);

    [DllImport("win32", EntryPoint = "NewArray", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* NewArray(uint size);

    [DllImport("win32", EntryPoint = "IosWidthSet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosWidth(std.ios_base* ios, int width);

    [DllImport("win32", EntryPoint = "IosPrecisionSet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosPrecision(std.ios_base* ios, int precision);

    [DllImport("win32", EntryPoint = "IosFlagsSet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosFlags(std.ios_base* ios, int flags);

    [DllImport("win32", EntryPoint = "IosFlags", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int IosFlags(std.ios_base* ios);

    [DllImport("win32", EntryPoint = "strtol", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strtol(sbyte* text, sbyte** end, int radix);

    [DllImport("win32", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("win32", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("win32", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("win32", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("win32", EntryPoint = "FileBufOpen", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.filebuf* FileBufOpen(std.filebuf* file, sbyte* fileName, int mode, int protection, int flags);

    [DllImport("win32", EntryPoint = "FileBufIsOpen", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool FileBufIsOpen(std.filebuf* file);

    [DllImport("win32", EntryPoint = "FileBufClose", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FileBufClose(std.filebuf* file);

    [DllImport("win32", EntryPoint = "OStreamWriteUInt", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamWriteUInt(std.ostream* stream, uint value);

    [DllImport("win32", EntryPoint = "StringEquals", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool StringEquals(std.ae* left, std.ae* right);

    [DllImport("win32", EntryPoint = "_invalid_parameter_noinfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _invalid_parameter_noinfo();

    [DllImport("win32", EntryPoint = "FileBufDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FileBufDestroy(std.filebuf* file);

    [DllImport("win32", EntryPoint = "StringConcat", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConcat(std.ae* result, std.ae* left, std.ae* right);

    [DllImport("win32", EntryPoint = "OStreamWriteString", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamWriteString(std.ostream* stream, std.ae* text);

    [DllImport("win32", EntryPoint = "ExceptionConstructEmpty", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* ExceptionConstruct(std.exception* target);

    [DllImport("win32", EntryPoint = "ExceptionConstructMessage", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* ExceptionConstruct(std.exception* target, sbyte** message);

    [DllImport("win32", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [DllImport("win32", EntryPoint = "WStringAssign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.dh* WStringAssign(std.dh* target, std.dh* source);

    [DllImport("win32", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fclose(_iobuf* file);

    [DllImport("win32", EntryPoint = "_wfopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe _iobuf* _wfopen(char* fileName, char* mode);

    [DllImport("win32", EntryPoint = "WStringCStr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe char* WStringCStr(std.dh* text);

    [DllImport("win32", EntryPoint = "DeleteFileW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeleteFileW(char* fileName);

    [DllImport("win32", EntryPoint = "WStringConstructEmpty", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.dh* WStringConstruct(std.dh* target);

    [DllImport("win32", EntryPoint = "StringConstructChars", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConstruct(std.ae* target, sbyte* text, uint length);

    [DllImport("win32", EntryPoint = "StringElementAt", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* StringElementAt(std.ae* text, uint position);

    [DllImport("win32", EntryPoint = "StringFind", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint StringFind(std.ae* text, sbyte* value, uint start);

    [DllImport("win32", EntryPoint = "StringSubstr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringSubstr(std.ae* text, std.ae* result, uint start, uint count);

    [DllImport("win32", EntryPoint = "StringErase", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StringErase(std.ae* text, uint start);

    [DllImport("win32", EntryPoint = "StringAssignChars", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringAssignChars(std.ae* text, uint count, sbyte value);

    [DllImport("win32", EntryPoint = "StringConcatCStr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ae* StringConcat(std.ae* result, std.ae* left, sbyte* right);

    [DllImport("win32", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* LocalFree(void* memory);

    [DllImport("win32", EntryPoint = "FormatMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint FormatMessageA(uint flags, void* source, uint messageId, uint languageId, sbyte* buffer, uint size, sbyte** arguments);

    [DllImport("win32", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("win32", EntryPoint = "CharAllocatorMaxSize", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint CharAllocatorMaxSize(std.az* allocator);

    [DllImport("win32", EntryPoint = "CharAllocatorAllocate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* CharAllocatorAllocate(std.az* allocator, uint count);

    [DllImport("win32", EntryPoint = "CharAllocatorRebind", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.bb* CharAllocatorRebind(std.bb* target, std.az* source);

    [DllImport("win32", EntryPoint = "CharAllocatorConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.az* CharAllocatorConstruct(std.az* allocator);

    [DllImport("win32", EntryPoint = "FindClose", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int FindClose(void* findHandle);

    [DllImport("win32", EntryPoint = "FindFirstFileA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* FindFirstFileA(sbyte* fileName, _WIN32_FIND_DATAA* findData);

    [DllImport("win32", EntryPoint = "GetModuleFileNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* module, sbyte* fileName, uint size);

    [DllImport("win32", EntryPoint = "CharAllocatorDeallocate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CharAllocatorDeallocate(std.az* allocator, sbyte* pointer, uint count);

    [DllImport("win32", EntryPoint = "StringTidy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StringTidy(std.ae* text, [MarshalAs(UnmanagedType.U1)] bool built, uint newSize);

    [DllImport("win32", EntryPoint = "GetFullPathNameA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetFullPathNameA(sbyte* fileName, uint bufferLength, sbyte* buffer, sbyte** filePart);

    [DllImport("win32", EntryPoint = "StringClear", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void StringClear(std.ae* text);

    [DllImport("win32", EntryPoint = "ReleaseMutex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ReleaseMutex(void* mutexHandle);

    [DllImport("win32", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint WaitForSingleObject(void* handle, uint milliseconds);

    [DllImport("win32", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* handle);

    [DllImport("win32", EntryPoint = "CreateMutexA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* attributes, int initialOwner, sbyte* name);

    [DllImport("win32", EntryPoint = "DuplicateHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DuplicateHandle(void* sourceProcess, void* sourceHandle, void* targetProcess, void** targetHandle, uint desiredAccess, int inheritHandle, uint options);

    [DllImport("win32", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GetCurrentProcess();

    [DllImport("win32", EntryPoint = "QueryPerformanceCounter", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceCounter(_LARGE_INTEGER* counter);

    [DllImport("win32", EntryPoint = "QueryPerformanceFrequency", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int QueryPerformanceFrequency(_LARGE_INTEGER* frequency);

    [DllImport("win32", EntryPoint = "NodeAssign", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ek* NodeAssign(std.ek* target, std.ek* source);

    /// <summary>
    /// uint.MaxValue marks that no DllMain reason is recorded; the predicates here compare
    /// __native_dllmain_reason against that value, against 1 for attach and against 0 for detach.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasNativeDllMainReason()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainAttach()
    {
        return __native_dllmain_reason == 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainDetach()
    {
        return __native_dllmain_reason == 0u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasNativeVcclritReason()
    {
        return __native_vcclrit_reason != uint.MaxValue;
    }

    /// <summary>
    /// Returns false only when a DllMain reason of exactly 1 or 0 is recorded and no vcclrit reason
    /// is. Example: dllmain reason 1 with vcclrit at uint.MaxValue gives false, while dllmain
    /// reason 2 gives true through the last line.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        if (__native_dllmain_reason == uint.MaxValue)
            return true;
        if (__native_vcclrit_reason != uint.MaxValue)
            return true;
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Callback with the cookie signature that does no work and returns 0; the GC.KeepAlive call on
    /// a boxed constant changes no state.
    /// </summary>
    internal static unsafe int DomainCallbackNoOp(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process setup exists but has not run, or when native setup exists, has not run
    /// and native startup is still __uninitialized. Native startup that is already under way or
    /// done keeps the second arm false even while nativeInitialized is false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasPendingInitialization()
    {
        return (HasPerProcessInitialization() && !perProcessInitialized) ||
               (HasNativeInitialization() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedFlag()
    {
        return initializedInDefaultDomain;
    }

    /// <summary>
    /// Each Reset method returns one piece of load state to its starting value (0, false or
    /// NotStarted) and touches nothing else, so a full reset takes a call to each of them.
    /// </summary>
    internal static void ResetModuleInitialized()
    {
        moduleInitialized = 0;
    }

    internal static void ResetExitInvoked()
    {
        exitInvoked = 0;
    }

    internal static void ResetDefaultDomainInitialized()
    {
        defaultDomainInitialized = false;
    }

    internal static void ResetPerAppDomainState()
    {
        perAppDomainState = d.Progress.State.NotStarted;
    }

    internal static void ResetVtablesState()
    {
        vtablesState = d.Progress.State.NotStarted;
    }

    internal static void ResetPerProcessState()
    {
        perProcessState = d.Progress.State.NotStarted;
    }

    internal static void ResetInitializationState()
    {
        initializationState = d.Progress.State.NotStarted;
    }

    /// <summary>
    /// The message is stored before CallInDefaultDomain runs, so if that call throws,
    /// InitializeModule's catch reads this text through GcRootGet and reports the default-appdomain
    /// step as the one that failed.
    /// </summary>
    internal static unsafe void InitializeDefaultDomain(d.LanguageSupport* languageSupport)
    {
        GcRootSet((g*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        CallInDefaultDomain();
    }

    /// <summary>
    /// The root message is replaced before OnDomainUnload is hooked up. The root holds one string,
    /// so each step's text overwrites the text of the step before it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(d.LanguageSupport* languageSupport)
    {
        GcRootSet((g*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnDomainUnload));
    }

    internal static void RunAppExitCallbacks()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears perProcessInitialized. _cexit and the reset of native
    /// startup to __uninitialized happen only while nativeExitPending is set, and that flag is
    /// cleared afterwards, so a second call skips them; the method always returns 0.
    /// </summary>
    internal static unsafe int OnDomainExit(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeExitPending)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeExitPending = false;
        }

        nativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Runs the exit callbacks at most once per module. The exchange makes the first unload win,
    /// and only the caller that brings moduleCount to zero goes on to call RunProcessExit.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        // Unloads that arrive before moduleInitialized is set, and every unload after the first,
        // fall through here without running any callback.
        if (moduleInitialized != 0 && Interlocked.Exchange(ref exitInvoked, 1) == 0)
        {
            // The decrement comes before the callbacks, so whether this was the last module is
            // settled first. With moduleCount at 1 it reaches 0, and RunProcessExit follows the
            // app-domain callbacks.
            bool lastModule = Interlocked.Decrement(ref moduleCount) == 0;
            _app_exit_callback();
            if (lastModule)
                RunProcessExit();
        }
    }

    /// <summary>
    /// Undoes the moduleCount increment made by InitializeModule, runs the app-domain exit
    /// callbacks, and runs process exit when this was the last module. A failure during that
    /// cleanup is combined with the load failure into one AggregateException.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void CleanupAfterFailure(d.LanguageSupport* languageSupport, Exception innerException)
    {
        try
        {
            // Example: with moduleCount at 2 the decrement reaches 1, so only the app-domain
            // callbacks run; with 1 it reaches 0 and process exit runs as well.
            bool lastModule = Interlocked.Decrement(ref moduleCount) == 0;
            RunAppExitCallbacks();
            if (lastModule)
                RunProcessExit();
        }
        catch (Exception cleanupError)
        {
            ThrowCleanupException(innerException, cleanupError);
        }
        catch
        {
            // Catches throws that the Exception clause did not take; there is no exception object
            // to pass, so null goes in and ThrowCleanupException drops it.
            ThrowCleanupException(innerException, null);
        }
    }

    /// <summary>
    /// Counts this module in moduleCount and runs the initialization steps. Any failure undoes the
    /// count through CleanupAfterFailure and is rethrown by ThrowLoadException with the message
    /// last stored in the language-support root. If the cleanup itself throws, that
    /// AggregateException leaves the method and ThrowLoadException is never reached.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void InitializeModule(d.LanguageSupport* languageSupport)
    {
        bool counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The general message goes in first, so a failure before any step stores its own text
            // still reports this one.
            GcRootSet((g*)languageSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and the counted flag sit in the finally of an empty try, so a thread
            // abort cannot land between them. counted then always matches whether moduleCount was
            // incremented.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref moduleCount);
                counted = true;
            }

            // Any step that calls GcRootSet, as InitializeDefaultDomain and RegisterUnloadEvents
            // do, replaces the message, so the reported text is whichever was stored last.
            RunInitializationSteps(languageSupport);
        }
        catch (Exception error)
        {
            // Cleanup decrements moduleCount, so it runs only when the increment took place.
            if (counted)
                CleanupAfterFailure(languageSupport, error);
            // The message is read from the root only after cleanup has finished, so it reflects
            // the last text stored before the failure.
            ThrowLoadException(GcRootGet((g*)languageSupport), error);
        }
        catch
        {
            if (counted)
                CleanupAfterFailure(languageSupport, null);
            ThrowLoadException(GcRootGet((g*)languageSupport), null);
        }
    }

    /// <summary>
    /// Must run before any GcRootSet or GcRootGet on the same block, because those rebuild a
    /// GCHandle from the four bytes written here; DestroyLanguageSupport frees that handle and
    /// zeroes the bytes.
    /// </summary>
    internal static unsafe d.LanguageSupport* ConstructLanguageSupport(d.LanguageSupport* languageSupport)
    {
        GcRootConstruct((g*)languageSupport);
        return languageSupport;
    }

    internal static unsafe void DestroyLanguageSupport(d.LanguageSupport* languageSupport)
    {
        GcRootDestroy((g*)languageSupport);
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its value in the first four bytes
    /// of the block that root points to; GcRootSet later gives the handle a string target.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe g* GcRootConstruct(g* root)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(int*)root = (int)handle.ToPointer();
        return root;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. GCHandle.FromIntPtr throws InvalidOperationException
    /// for a zero value, so Set and Get must not follow Destroy on the same block.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void GcRootDestroy(g* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Replaces the handle's target in place; the handle value in the block stays the same, so any
    /// copy of the slot reaches the new string.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe g* GcRootSet(g* root, string value)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Target = value;
        return root;
    }

    /// <summary>
    /// Returns null when nothing has been stored since construction, because the handle starts with
    /// a null target.
    /// </summary>
    internal static unsafe string GcRootGet(g* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        return (string)handle.Target;
    }

    /// <summary>
    /// Returns the lock's GCHandle boxed as a ValueType, or null before any lock object is stored.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
            return GCHandle.FromIntPtr(new IntPtr(lockHandle));
        return null;
    }

    /// <summary>
    /// Clears lockHandle first, so StoreLockObject starts from an empty slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        StoreLockObject(value);
    }

    /// <summary>
    /// Treats the lock as present whenever GetLockObject returns an object. EnterLock and ExitLock
    /// assume it is present, and Monitor throws ArgumentNullException when it is not; TryEnterLock
    /// and TryExitLock check first.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// The first call, with no lock object yet, creates and stores a new object and resets the
    /// count to 0; every call then adds one. Example: calls on a fresh module give counts 1, 2 and
    /// 3, and after FreeLockHandle the next call starts again at 1.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void AddLockReference()
    {
        if (!IsLockInitialized())
        {
            object lockObject = new object();
            lockHandle = null;
            StoreLockObject(lockObject);
            lockReferenceCount = 0;
        }

        lockReferenceCount = lockReferenceCount + 1;
    }

    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        // Dropping the last reference calls FreeLockHandle. An extra release drives the count below zero.
        lockReferenceCount = lockReferenceCount - 1;
        if (lockReferenceCount == 0)
            FreeLockHandle();
    }

    /// <summary>
    /// Each Monitor.Enter here must be matched by ExitLock on the same thread, as Monitor requires.
    /// </summary>
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false at once when no lock object exists. Otherwise it blocks until Monitor.Enter
    /// succeeds and returns true, and a true result must be matched by TryExitLock or ExitLock.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        if (IsLockInitialized())
        {
            Monitor.Enter(GetLockObject());
            entered = true;
        }

        return entered;
    }

    /// <summary>
    /// Mirrors TryEnterLock: false when no lock object exists, true after Monitor.Exit.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (IsLockInitialized())
        {
            Monitor.Exit(GetLockObject());
            exited = true;
        }

        return exited;
    }

    /// <summary>
    /// Adds a reference, creating the lock object when needed, and reports whether the object now
    /// exists; the exit-list setup methods go ahead only on true.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockInitialized();
    }

    /// <summary>
    /// Same steps as ReleaseLockReference: decrement, then free the handle when the count reaches
    /// 0.
    /// </summary>
    [DebuggerStepThrough]
    internal static void DropLockReference()
    {
        lockReferenceCount = lockReferenceCount - 1;
        if (lockReferenceCount == 0)
            FreeLockHandle();
    }

    /// <summary>
    /// Allocates room for the exit list: 32 entries of full function pointers, which in a 64-bit
    /// process is more than 128 bytes. The pointers are stored encoded and must be decoded before use.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        // Returns 1 only when the lock is ready and the block has been allocated; 0 means the
        // module exit list was left unset.
        int result = 0;
        if (InitializeLock())
        {
            IntPtr memory = Marshal.AllocHGlobal(32 * sizeof(delegate*<void>));
            // Begin and end start out equal, which marks the list as empty; both hold encoded
            // values, not the raw address AllocHGlobal returned.
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(memory.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same setup for the app-domain list, but it returns 1 whether or not InitializeLock
    /// succeeded; when it did not, the three app-domain fields keep their earlier values.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            IntPtr memory = Marshal.AllocHGlobal(32 * sizeof(delegate*<void>));
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(memory.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }

        return 1;
    }

    /// <summary>
    /// Copies nothing from source and returns target unchanged; CharAllocatorAssign and
    /// ItemAllocatorAssign do the same.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Container_base_aux* ContainerBaseAssign(std._Container_base_aux* target, std._Container_base_aux* source)
    {
        return target;
    }

    /// <summary>
    /// Returns the pointer StringCStr gives for the std.ae stored at byte offset 12 of the error
    /// object; RuntimeErrorWhat reads the same offset.
    /// </summary>
    internal static unsafe sbyte* LogicErrorWhat(std.logic_error* error)
    {
        return StringCStr((std.ae*)((byte*)error + 12));
    }

    internal static unsafe sbyte* RuntimeErrorWhat(std.runtime_error* error)
    {
        return StringCStr((std.ae*)((byte*)error + 12));
    }

    /// <summary>
    /// Adds function to the app-domain exit list; a nonzero result from _atexit_m_appdomain ends
    /// the process through abort instead of returning.
    /// </summary>
    internal static unsafe void _AtModuleExit_m(delegate*<void> function)
    {
        if (_atexit_m_appdomain(function) != 0)
            abort();
    }

    /// <summary>
    /// A node is two 4-byte words, the next node at offset 0 and the facet at offset 4;
    /// FacetRegister writes the same layout inline, and _Fac_tidy_m follows offset 0 to walk the
    /// list.
    /// </summary>
    internal static unsafe std._Fac_node* FacNodeConstruct(std._Fac_node* node, std._Fac_node* next, std.locale.facet* facet)
    {
        *(int*)node = (int)next;
        *(int*)((byte*)node + 4) = (int)facet;
        return node;
    }

    /// <summary>
    /// Frees every registered facet node under a lock of kind 0. The list head _Fac_head is advanced
    /// before each node is deleted, so the list stays walkable.
    /// </summary>
    internal static unsafe void _Fac_tidy_m()
    {
        int lockKind = 0;
        bool locked = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Acquiring inside the finally of an empty try keeps the acquire and locked = true
                // together, so the outer finally releases exactly when the lock was taken.
                LockitAcquire(lockKind);
                locked = true;
            }

            while (_Fac_head != null)
            {
                std._Fac_node* node = _Fac_head;
                _Fac_head = (std._Fac_node*)*(int*)_Fac_head;
                // Flags value 1 makes FacNodeDelete free the node's memory after destroying it.
                FacNodeDelete(node, 1u);
            }
        }
        finally
        {
            if (locked)
                LockitRelease(lockKind);
        }
    }

    /// <summary>
    /// Runs the destructor, then frees the memory only when bit 0 of flags is set; with flags 0 the
    /// storage is left to its owner. SccContextDelete and MsSccPrjItemDelete follow the same
    /// pattern.
    /// </summary>
    internal static unsafe void* FacNodeDelete(std._Fac_node* node, uint flags)
    {
        FacNodeDestroy(node);
        if ((flags & 1u) != 0u)
            delete((void*)node);
        return (void*)node;
    }

    /// <summary>
    /// Pushes facet onto the front of the list headed by _Fac_head. Whenever the list is empty on
    /// entry, _Fac_tidy_m is first registered to run at module exit, so the nodes are freed then.
    /// </summary>
    internal static unsafe void FacetRegister(std.locale.facet* facet)
    {
        if (_Fac_head == null)
            _AtModuleExit_m(&_Fac_tidy_m);
        // Eight bytes hold the two 4-byte words described at FacNodeConstruct.
        std._Fac_node* node = (std._Fac_node*)@new(8u);
        bool constructed = false;
        std._Fac_node* result;
        try
        {
            if (node != null)
            {
                *(int*)node = (int)_Fac_head;
                *(int*)((byte*)node + 4) = (int)facet;
                result = node;
            }
            else
            {
                result = null;
            }

            constructed = true;
        }
        finally
        {
            // constructed becomes true only after the node is filled, so the finally frees the
            // allocation only when filling did not complete.
            if (!constructed)
                delete((void*)node);
        }

        // If the allocation returned null, the head becomes null and the earlier nodes are no
        // longer reachable from _Fac_head.
        _Fac_head = result;
    }

    [SpecialName]
    internal static unsafe std.az* CharAllocatorAssign(std.az* target, std.az* source)
    {
        return target;
    }

    /// <summary>
    /// Returns the ModuleHandle of the module that defines d.ThisModule; ResolveMethodToken
    /// resolves its tokens against that module.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(d.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The incoming pointer is never called: its low 32 bits are taken as a metadata method token,
    /// resolved in this module, and the method's entry address is returned as a callable pointer.
    /// ResolveMethodHandle throws for a token that does not name a method in this module.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodToken(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// Stores the critical-section pointer in the locker's first word and enters it at once.
    /// CriticalSectionLockerDestroy leaves the same section, so each construct must be paired with
    /// one destroy on the same thread.
    /// </summary>
    internal static unsafe Zz.CriticalSectionLocker* CriticalSectionLockerConstruct(Zz.CriticalSectionLocker* locker, Zz.CriticalSection* criticalSection)
    {
        *(int*)locker = (int)criticalSection;
        CriticalSectionEnter(criticalSection);
        return locker;
    }

    internal static unsafe void CriticalSectionLockerDestroy(Zz.CriticalSectionLocker* locker)
    {
        CriticalSectionLeave((Zz.CriticalSection*)*(int*)locker);
    }

    /// <summary>
    /// The Zz.CriticalSection memory is passed as a native _RTL_CRITICAL_SECTION.
    /// InitializeCriticalSection must run before any Enter, and DeleteCriticalSection only after
    /// the last Leave.
    /// </summary>
    internal static unsafe Zz.CriticalSection* CriticalSectionConstruct(Zz.CriticalSection* criticalSection)
    {
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
        return criticalSection;
    }

    internal static unsafe void CriticalSectionDestroy(Zz.CriticalSection* criticalSection)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
    }

    internal static unsafe void CriticalSectionEnter(Zz.CriticalSection* criticalSection)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
    }

    internal static unsafe void CriticalSectionLeave(Zz.CriticalSection* criticalSection)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
    }

    /// <summary>
    /// Writes str up to its first single-percent marker and returns a pointer to the character
    /// after that percent, or null when the text ends first. A doubled percent writes one percent
    /// and scanning goes on. The string is changed in place, with a 0 written to end each piece.
    /// Example: 'ab%%c%d x' writes 'ab%', then 'c', and returns a pointer to 'd x'.
    /// </summary>
    internal static unsafe sbyte* outToFirstMarker(std.ostream* @out, sbyte* str)
    {
        sbyte* segment = str;
        while (*str != 0)
        {
            while (*str != '%' && *str != 0)
                str++;
            // No further marker: the rest of the text is written, and null tells the caller that
            // nothing is left.
            if (*str == 0)
            {
                OStreamWriteCStr(@out, segment);
                return null;
            }

            str++;
            // A percent as the very last character is written out as part of the text.
            if (*str == 0)
            {
                OStreamWriteCStr(@out, segment);
                return null;
            }

            if (*str == '%')
            {
                *str = 0;
                OStreamWriteCStr(@out, segment);
                str++;
                segment = str;
            }
            else
            {
                // When the marker sits at the very start of the segment, as in '%d', there is no
                // text before it to write.
                if (str > segment + 1)
                {
                    *(str - 1) = 0;
                    OStreamWriteCStr(@out, segment);
                }

                return str;
            }
        }

        return null;
    }

    /// <summary>
    /// Clears first and sets second, so a bit named in both masks ends up set. Example: flags
    /// 1010b, add 0001b and clear 0011b give 1000b after clearing and 1001b after setting.
    /// </summary>
    internal static unsafe void setFlags(int* flags, int addFlag, int clearFlag)
    {
        *flags = *flags & ~clearFlag;
        *flags = *flags | addFlag;
    }

    /// <summary>
    /// Takes the character after charPos as the new fill character and returns a pointer to it, so
    /// the caller's scan moves past it. When the string ends there, the fill becomes code 92 and
    /// the returned pointer stays on the original character, never on the terminator.
    /// </summary>
    internal static unsafe sbyte* changeEscFillChar(sbyte* fillChar, sbyte* charPos)
    {
        charPos++;
        sbyte next = *charPos;
        if (next == 0)
        {
            *fillChar = 92;
            charPos--;
        }
        else
        {
            *fillChar = next;
        }

        return charPos;
    }

    /// <summary>
    /// Allocates StringLength + 1 bytes with NewArray and copies the text with strcpy, which stops
    /// at the first zero byte. The pointer is kept in the first word, and CharBufDestroy releases
    /// it with DeleteArray, the array form that matches NewArray.
    /// </summary>
    internal static unsafe CharBuf* CharBufConstruct(CharBuf* charBuf, std.ae* str)
    {
        sbyte* buffer = (sbyte*)NewArray(StringLength(str) + 1u);
        *(int*)charBuf = (int)buffer;
        strcpy(buffer, StringCStr(str));
        return charBuf;
    }

    internal static unsafe void CharBufDestroy(CharBuf* charBuf)
    {
        DeleteArray((void*)*(int*)charBuf);
    }

    internal static unsafe sbyte* CharBufGet(CharBuf* charBuf)
    {
        return (sbyte*)*(int*)charBuf;
    }

    /// <summary>
    /// Writes the leftover text that outToFirstMarker returned; a null pointer, which
    /// outToFirstMarker returns once everything has been written, writes nothing.
    /// </summary>
    internal static unsafe void outRemaining(std.ostream* @out, sbyte* next)
    {
        if (next != null)
            OStreamWriteCStr(@out, next);
    }

    internal static unsafe void LogWriteT(std.ae* text)
    {
        LogWrite(text);
    }

    internal static unsafe void LogWriteLineT(std.ae* text)
    {
        LogWriteLine(text);
    }

    /// <summary>
    /// Measures the wide-character length by calling MultiByteToWideChar with no output buffer,
    /// then adds one for the terminator that ConvertToWideChar writes. Example: five single-byte
    /// characters measure 5 and give a size of 6; a count of 0 may measure 0 and gives 1.
    /// </summary>
    internal static unsafe uint GetWideCharBufferSize(sbyte* text, uint count)
    {
        // count is passed on as an int, so values above int.MaxValue are refused before the cast
        // could make them negative.
        if (count > 2147483647u)
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        uint size = (uint)MultiByteToWideChar(3u, 0u, text, (int)count, null, 0);
        if (size == 0u && count != 0u)
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        return size + 1u;
    }

    /// <summary>
    /// Converts into destination and writes a terminator at index written, so that slot must stay
    /// free. A result equal to size is refused, and a result of 0 is accepted only for size 1, the
    /// empty-input case. Example: size 6 with five characters gives written 5 and destination[5] =
    /// 0.
    /// </summary>
    internal static unsafe void ConvertToWideChar(char* destination, uint size, sbyte* source, uint count)
    {
        if (size > 2147483647u || count > 2147483647u)
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        uint written = (uint)MultiByteToWideChar(3u, 0u, source, (int)count, destination, (int)size);
        if (written >= size || (written == 0u && size != 1u))
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        destination[written] = '\0';
    }

    /// <summary>
    /// A null C string becomes a null .NET string, not an empty one; otherwise strlen sets the
    /// length, so the text ends at the first zero byte.
    /// </summary>
    internal static unsafe string MarshalCString(sbyte** source)
    {
        sbyte* text = *source;
        if (text == null)
            return null;
        return MarshalChars(text, strlen(text));
    }

    internal static unsafe string MarshalCStringReference(sbyte** source)
    {
        return MarshalCString(source);
    }

    /// <summary>
    /// Takes the length from StringSize instead of scanning for a zero byte, so the count comes
    /// from the std.ae itself.
    /// </summary>
    internal static unsafe string MarshalStdString(std.ae* source)
    {
        return MarshalChars(StringCStr(source), StringSize(source));
    }

    /// <summary>
    /// Zero and positive values return quietly, so a success code such as S_FALSE (1) is not
    /// treated as an error.
    /// </summary>
    internal static void CheckHResult(int hr)
    {
        if (hr < 0)
            _com_issue_error(hr);
    }

    /// <summary>
    /// Copies the data pointer from source and raises its reference count, so both wrappers share
    /// one data block; a null data pointer is copied without any counting.
    /// </summary>
    [SpecialName]
    internal static unsafe _bstr_t* BstrCopyConstruct(_bstr_t* target, _bstr_t* source)
    {
        *(int*)target = *(int*)source;
        BstrAddRef(target);
        return target;
    }

    internal static unsafe void BstrAddRef(_bstr_t* bstr)
    {
        if (*(int*)bstr != 0)
            BstrDataAddRef((_bstr_t.Data_t*)*(int*)bstr);
    }

    /// <summary>
    /// Increments the count at offset 8 with InterlockedIncrement, then reads it back in a separate
    /// step and returns the value read.
    /// </summary>
    internal static unsafe uint BstrDataAddRef(_bstr_t.Data_t* data)
    {
        InterlockedIncrement((int*)((byte*)data + 8));
        return (uint)*(int*)((byte*)data + 8);
    }

    /// <summary>
    /// VariantInit comes first because VariantCopy clears its destination before copying, which
    /// requires a valid variant there; a failing HRESULT from the copy is turned into an exception
    /// by CheckHResult.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t* VariantCopyConstruct(_variant_t* target, _variant_t* source)
    {
        VariantInit((tagVARIANT*)target);
        CheckHResult(VariantCopy((tagVARIANT*)target, (tagVARIANT*)source));
        return target;
    }

    internal static unsafe string ToClrString(std.ae* str)
    {
        return MarshalStdString(str);
    }

    internal static unsafe void* SccContextDelete(SccContext* context, uint flags)
    {
        SccContextDestroy(context);
        if ((flags & 1u) != 0u)
            delete((void*)context);
        return (void*)context;
    }

    /// <summary>
    /// Owns one pointer kept in the holder's first word: Destroy deletes it when it is nonzero, and
    /// Get returns it without giving up ownership. The char holder adds Release, which returns the
    /// pointer and zeroes the word so that Destroy frees nothing.
    /// </summary>
    internal static unsafe std.du* WideAutoPtrConstruct(std.du* holder, char* pointer)
    {
        *(int*)holder = (int)pointer;
        return holder;
    }

    internal static unsafe void WideAutoPtrDestroy(std.du* holder)
    {
        if (*(int*)holder != 0)
            delete((void*)*(int*)holder);
    }

    internal static unsafe char* WideAutoPtrGet(std.du* holder)
    {
        return (char*)*(int*)holder;
    }

    internal static unsafe std.dv* CharAutoPtrConstruct(std.dv* holder, sbyte* pointer)
    {
        *(int*)holder = (int)pointer;
        return holder;
    }

    internal static unsafe void CharAutoPtrDestroy(std.dv* holder)
    {
        if (*(int*)holder != 0)
            delete((void*)*(int*)holder);
    }

    internal static unsafe sbyte* CharAutoPtrGet(std.dv* holder)
    {
        return (sbyte*)*(int*)holder;
    }

    internal static unsafe sbyte* CharAutoPtrRelease(std.dv* holder)
    {
        sbyte* pointer = (sbyte*)*(int*)holder;
        *(int*)holder = 0;
        return pointer;
    }

    /// <summary>
    /// Keeps target alive through a new GCHandle whose value is stored in the handle's first word;
    /// the AutoHandle helpers read and change that target.
    /// </summary>
    internal static unsafe msclr.auto_handle* AutoHandleConstruct(msclr.auto_handle* handle, HgSccHelper.HgScc target)
    {
        HandleRootConstruct((dx*)handle, target);
        return handle;
    }

    internal static unsafe HgSccHelper.HgScc AutoHandleGet(msclr.auto_handle* handle)
    {
        return HandleRootGet((dx*)handle);
    }

    /// <summary>
    /// Returns one of two fixed strings from msclr._detail_class, depending on whether a target is
    /// held.
    /// </summary>
    internal static unsafe string AutoHandleToSafeBool(msclr.auto_handle* handle)
    {
        if (AutoHandleIsValid(handle))
            return msclr._detail_class._safe_true;
        return msclr._detail_class._safe_false;
    }

    /// <summary>
    /// Passing the object that is already held does nothing, so a target is never disposed while it
    /// is still stored. Otherwise a held target is disposed first, and the new one, which may be
    /// null, then replaces it.
    /// </summary>
    internal static unsafe void AutoHandleReset(msclr.auto_handle* handle, HgSccHelper.HgScc newTarget)
    {
        if ((object)HandleRootGet((dx*)handle) != (object)newTarget)
        {
            if (AutoHandleIsValid(handle))
            {
                IDisposable disposable = HandleRootGet((dx*)handle);
                if (disposable != null)
                    disposable.Dispose();
            }

            HandleRootSet((dx*)handle, newTarget);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AutoHandleIsValid(msclr.auto_handle* handle)
    {
        return (object)HandleRootGet((dx*)handle) != null;
    }

    /// <summary>
    /// Allocates a normal GCHandle, which keeps target alive until HandleRootDestroy frees it, and
    /// stores the handle value in the first word of root.
    /// </summary>
    internal static unsafe dx* HandleRootConstruct(dx* root, HgSccHelper.HgScc target)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        *(int*)root = (int)handle.ToPointer();
        return root;
    }

    [DebuggerStepThrough]
    internal static unsafe void HandleRootDestroy(dx* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Free();
        *(int*)root = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe dx* HandleRootSet(dx* root, HgSccHelper.HgScc target)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Target = target;
        return root;
    }

    internal static unsafe HgSccHelper.HgScc HandleRootGet(dx* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        return (HgSccHelper.HgScc)handle.Target;
    }

    /// <summary>
    /// When the two values are equal, right is returned.
    /// </summary>
    internal static int Min(int left, int right)
    {
        if (left < right)
            return left;
        return right;
    }

    /// <summary>
    /// Reads the byte at offset 4 of the sentry; any nonzero value counts as ok.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SentryIsOk(std.ostream.sentry* sentry)
    {
        return *((byte*)sentry + 4) != 0;
    }

    /// <summary>
    /// Adds the text as 4-byte unsigned words, then adds the leftover bytes one at a time, and lets
    /// the uint wrap on overflow. Example: a length of 6 gives one word read from bytes 0 to 3,
    /// then bytes 4 and 5 added one by one. The word reads may be unaligned, and the sum depends on
    /// the machine's byte order.
    /// </summary>
    internal static unsafe uint StringChecksum(std.ae* str)
    {
        uint sum = 0u;
        uint length = StringLength(str);
        uint words = length / 4u;
        uint rest = length % 4u;
        uint* wordPointer = (uint*)StringCStr(str);
        while (words-- != 0u)
        {
            sum = sum + *wordPointer;
            wordPointer++;
        }

        byte* bytePointer = (byte*)wordPointer;
        while (rest-- != 0u)
        {
            sum = sum + *bytePointer;
            bytePointer++;
        }

        return sum;
    }

    /// <summary>
    /// The project begins with its item vector, so every project helper passes the project pointer
    /// straight on as the vector pointer.
    /// </summary>
    internal static unsafe MsSccPrj* MsSccPrjConstruct(MsSccPrj* project)
    {
        ItemVectorConstruct((std.ew*)project);
        return project;
    }

    internal static unsafe void MsSccPrjDestroy(MsSccPrj* project)
    {
        ItemVectorDestroy((std.ew*)project);
    }

    internal static unsafe std.ew* MsSccPrjItems(MsSccPrj* project)
    {
        return (std.ew*)project;
    }

    /// <summary>
    /// Skips item when an existing entry's std.ae at offset 56 is equal by StringEquals; otherwise
    /// hands it to ItemVectorPushBack. The search is linear, so adding n distinct items takes on
    /// the order of n squared comparisons.
    /// </summary>
    internal static unsafe void MsSccPrjAddItem(MsSccPrj* project, MsSccPrjItem* item)
    {
        for (uint index = 0u; index < ItemVectorSize((std.ew*)project); index++)
        {
            MsSccPrjItem* existing = ItemVectorAtConst((std.ew*)project, index);
            if (StringEquals((std.ae*)((byte*)existing + 56), (std.ae*)((byte*)item + 56)))
                return;
        }

        ItemVectorPushBack((std.ew*)project, item);
    }

    /// <summary>
    /// The vector keeps three pointers: the first element at offset 12, one past the last element
    /// at 16, and the end of storage at 20. Items are 84 bytes apart, so the size is the byte gap
    /// divided by 84. Example: first 1000 and last 1168 give 168 / 84 = 2.
    /// </summary>
    internal static unsafe uint ItemVectorSize(std.ew* vector)
    {
        return (uint)((*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12)) / 84);
    }

    /// <summary>
    /// A position at or past the size is reported through _invalid_parameter_noinfo before the
    /// address first + position * 84 is formed.
    /// </summary>
    internal static unsafe MsSccPrjItem* ItemVectorAt(std.ew* vector, uint position)
    {
        if (position >= ItemVectorSize(vector))
            _invalid_parameter_noinfo();
        return (MsSccPrjItem*)(*(int*)((byte*)vector + 12) + (int)(position * 84u));
    }

    internal static unsafe MsSccPrjItem* ItemVectorAtConst(std.ew* vector, uint position)
    {
        if (position >= ItemVectorSize(vector))
            _invalid_parameter_noinfo();
        return (MsSccPrjItem*)(*(int*)((byte*)vector + 12) + (int)(position * 84u));
    }

    internal static unsafe void VectorValueDestroy(std.fb* value)
    {
        ItemContainerBaseDestroy((std.fe*)value);
    }

    /// <summary>
    /// A null first pointer means there is no storage and gives 0; otherwise the gap to the end of
    /// storage is divided by 84.
    /// </summary>
    internal static unsafe uint ItemVectorCapacity(std.ew* vector)
    {
        if (*(int*)((byte*)vector + 12) == 0)
            return 0u;
        return (uint)((*(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12)) / 84);
    }

    /// <summary>
    /// The end iterator carries the one-past-last pointer from offset 16, which
    /// ItemConstIteratorConstruct accepts as in range.
    /// </summary>
    internal static unsafe std.fd* ItemVectorEnd(std.ew* vector, std.fd* result)
    {
        ItemIteratorConstruct(result, (MsSccPrjItem*)*(int*)((byte*)vector + 16), (std._Container_base_aux*)vector);
        return result;
    }

    /// <summary>
    /// Zeroes all three pointers first, so a request of 0 leaves an empty vector and returns false.
    /// A request above ItemVectorMaxSize goes to ItemVectorThrowTooLong. Otherwise storage for
    /// capacity items is allocated, with the vector empty and the end of storage capacity * 84
    /// bytes on. Example: capacity 3 puts the end of storage 252 bytes past first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemVectorBuy(std.ew* vector, uint capacity)
    {
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
        if (capacity == 0u)
            return false;
        if (ItemVectorMaxSize(vector) < capacity)
        {
            ItemVectorThrowTooLong();
        }
        else
        {
            *(int*)((byte*)vector + 12) = (int)ItemAllocatorAllocate((std.ey*)((byte*)vector + 8), capacity);
            *(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 12);
            *(int*)((byte*)vector + 20) = *(int*)((byte*)vector + 12) + (int)capacity * 84;
        }

        return true;
    }

    /// <summary>
    /// Destroys the live items from first to last, frees the whole block, and zeroes the pointers;
    /// a second call sees first equal to 0 and only zeroes them again.
    /// </summary>
    internal static unsafe void ItemVectorTidy(std.ew* vector)
    {
        if (*(int*)((byte*)vector + 12) != 0)
        {
            ItemVectorDestroyRange(vector, (MsSccPrjItem*)*(int*)((byte*)vector + 12), (MsSccPrjItem*)*(int*)((byte*)vector + 16));
            ItemAllocatorDeallocate((std.ey*)((byte*)vector + 8), (MsSccPrjItem*)*(int*)((byte*)vector + 12),
                                    (uint)((*(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12)) / 84));
        }

        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
    }

    /// <summary>
    /// Constructs count copies of value in raw storage at pointer and returns the address just past
    /// them, count * 84 bytes on.
    /// </summary>
    internal static unsafe MsSccPrjItem* ItemVectorFill(std.ew* vector, MsSccPrjItem* pointer, uint count, MsSccPrjItem* value)
    {
        FillItemsUninitialized(pointer, count, value, (std.ey*)((byte*)vector + 8));
        return (MsSccPrjItem*)((byte*)pointer + (int)(count * 84u));
    }

    internal static unsafe std.ey* ItemAllocatorConstruct(std.ey* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static unsafe std.ey* ItemAllocatorAssign(std.ey* target, std.ey* source)
    {
        return target;
    }

    internal static unsafe std.fd* ItemVectorBegin(std.ew* vector, std.fd* result)
    {
        ItemIteratorConstruct(result, (MsSccPrjItem*)*(int*)((byte*)vector + 12), (std._Container_base_aux*)vector);
        return result;
    }

    internal static unsafe uint ItemVectorMaxSize(std.ew* vector)
    {
        return ItemAllocatorMaxSize((std.ey*)((byte*)vector + 8));
    }

    internal static unsafe void ItemVectorDestroyRange(std.ew* vector, MsSccPrjItem* first, MsSccPrjItem* last)
    {
        DestroyItemRange(first, last, (std.ey*)((byte*)vector + 8));
    }

    internal static unsafe void ItemAllocatorDeallocate(std.ey* allocator, MsSccPrjItem* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe MsSccPrjItem* ItemAllocatorAllocate(std.ey* allocator, uint count)
    {
        return AllocateItems(count, null);
    }

    internal static unsafe void AuxAllocatorDeallocate(std.ff* allocator, std._Aux_cont* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe std.fd* ItemIteratorConstruct(std.fd* iterator, MsSccPrjItem* pointer, std._Container_base_aux* container)
    {
        ItemConstIteratorConstruct((std.ev*)iterator, pointer, container);
        return iterator;
    }

    /// <summary>
    /// Both iterators must carry the same nonzero container word; the result is the byte gap
    /// divided by 84. Example: iterators 252 bytes apart give 3.
    /// </summary>
    internal static unsafe int ItemConstIteratorDifference(std.ev* iterator, std.ev* other)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator) ||
            !IteratorBaseAuxSameContainer((std._Iterator_base_aux*)iterator, (std._Iterator_base_aux*)other))
            _invalid_parameter_noinfo();
        return (*(int*)((byte*)iterator + 4) - *(int*)((byte*)other + 4)) / 84;
    }

    internal static unsafe uint ItemAllocatorMaxSize(std.ey* allocator)
    {
        uint count = 51130563u;
        if (0u < count)
            return count;
        return 1u;
    }

    internal static unsafe std._Aux_cont* AuxAllocatorAllocate(std.ff* allocator, uint count)
    {
        return AllocateAux(count, null);
    }

    internal static unsafe std.fd* ItemIteratorAdvance(std.fd* iterator, int offset)
    {
        ItemConstIteratorAdvance((std.ev*)iterator, offset);
        return iterator;
    }

    /// <summary>
    /// Accepts any pointer from first through one past the last element, read from offsets 12 and
    /// 16 of the container; a null container or a pointer outside that span is reported. The
    /// iterator then copies the container's first word into offset 0 and stores the element pointer
    /// at offset 4.
    /// </summary>
    internal static unsafe std.ev* ItemConstIteratorConstruct(std.ev* iterator, MsSccPrjItem* pointer, std._Container_base_aux* container)
    {
        ItemRanitConstruct((std.fg*)iterator);
        if (container == null ||
            (uint)*(int*)((byte*)container + 12) > (uint)pointer ||
            !((uint)pointer <= (uint)*(int*)((byte*)container + 16)))
            _invalid_parameter_noinfo();
        IteratorBaseAuxAdopt((std._Iterator_base_aux*)iterator, container);
        *(int*)((byte*)iterator + 4) = (int)pointer;
        return iterator;
    }

    internal static unsafe std.fg* ItemRanitConstruct(std.fg* iterator)
    {
        ItemIteratorBaseConstruct((std.fh*)iterator);
        return iterator;
    }

    internal static unsafe std.fh* ItemIteratorBaseConstruct(std.fh* iterator)
    {
        IteratorBaseAuxConstruct((std._Iterator_base_aux*)iterator);
        return iterator;
    }

    /// <summary>
    /// Computes the new address as pointer + offset * 84 and requires it to lie between first and
    /// one past the last element, using unsigned comparisons. Example: an offset of -1 from the
    /// first element lands 84 bytes below first and is reported.
    /// </summary>
    internal static unsafe std.ev* ItemConstIteratorAdvance(std.ev* iterator, int offset)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator))
            _invalid_parameter_noinfo();
        if ((uint)(*(int*)((byte*)iterator + 4) + offset * 84) > (uint)*(int*)((byte*)IteratorBaseAuxGetContainer((std._Iterator_base_aux*)iterator) + 16) ||
            (uint)(*(int*)((byte*)iterator + 4) + offset * 84) < (uint)*(int*)((byte*)IteratorBaseAuxGetContainer((std._Iterator_base_aux*)iterator) + 12))
            _invalid_parameter_noinfo();
        *(int*)((byte*)iterator + 4) = *(int*)((byte*)iterator + 4) + offset * 84;
        return iterator;
    }

    internal static unsafe MsSccPrjItem* ItemVectorMove(std.ew* vector, MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* destination)
    {
        return MoveItemsUninitialized(first, last, destination, (std.ey*)((byte*)vector + 8));
    }

    internal static unsafe std.ff* AuxAllocatorFromItems(std.ff* target, std.ey* source)
    {
        return target;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag ItemPtrCategory(MsSccPrjItem** first, MsSccPrjItem** last)
    {
        return new std._Nonscalar_ptr_iterator_tag();
    }

    /// <summary>
    /// Runs the destructor on each item from first to last, stepping 84 bytes at a time; the
    /// storage itself is left for the caller to free.
    /// </summary>
    internal static unsafe void DestroyItemRange(MsSccPrjItem* first, MsSccPrjItem* last, std.ey* allocator, std._Nonscalar_ptr_iterator_tag category)
    {
        for (; first != last; first = (MsSccPrjItem*)((byte*)first + 84))
            ItemAllocatorDestroyItem(allocator, first);
    }

    internal static unsafe MsSccPrjItem* GetUncheckedItem(MsSccPrjItem** iterator)
    {
        return GetUncheckedItem(iterator, new std._Unchanged_checked_iterator_base_type_tag());
    }

    /// <summary>
    /// Assigns value over items that already exist, so the targets must be constructed, unlike
    /// FillItemsUninitialized.
    /// </summary>
    internal static unsafe void FillItems(MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* value)
    {
        for (; first != last; first = (MsSccPrjItem*)((byte*)first + 84))
            MsSccPrjItemAssign(first, value);
    }

    internal static unsafe std.random_access_iterator_tag* ItemIteratorCategory(std.random_access_iterator_tag* category, MsSccPrjItem** first, MsSccPrjItem** last)
    {
        return category;
    }

    internal static unsafe std._Undefined_move_tag ItemMoveCategory(MsSccPrjItem** iterator)
    {
        return new std._Undefined_move_tag();
    }

    /// <summary>
    /// An item is three std.ae values at offsets 0, 28 and 56, each assigned with StringAssign;
    /// together they fill the 84-byte stride the vector code uses. Offset 56 is the one
    /// MsSccPrjAddItem compares for duplicates.
    /// </summary>
    internal static unsafe MsSccPrjItem* MsSccPrjItemAssign(MsSccPrjItem* target, MsSccPrjItem* source)
    {
        StringAssign((std.ae*)target, (std.ae*)source);
        StringAssign((std.ae*)((byte*)target + 28), (std.ae*)((byte*)source + 28));
        StringAssign((std.ae*)((byte*)target + 56), (std.ae*)((byte*)source + 56));
        return target;
    }

    internal static unsafe void ItemAllocatorConstructItem(std.ey* allocator, MsSccPrjItem* pointer, MsSccPrjItem* value)
    {
        ConstructItem(pointer, value);
    }

    internal static unsafe void ItemAllocatorDestroyItem(std.ey* allocator, MsSccPrjItem* pointer)
    {
        DestroyItem(pointer);
    }

    /// <summary>
    /// This overload forwards to CopyItemsUninitialized, so moving items goes through the copy
    /// path.
    /// </summary>
    internal static unsafe MsSccPrjItem* MoveItemsUninitialized(MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* destination, std.ey* allocator,
                                                                std._Undefined_move_tag moveCategory, std._Range_checked_iterator_tag rangeCategory)
    {
        return CopyItemsUninitialized(first, last, destination, allocator);
    }

    internal static unsafe MsSccPrjItem* GetUncheckedItem(MsSccPrjItem** iterator, std._Unchanged_checked_iterator_base_type_tag category)
    {
        return *iterator;
    }

    /// <summary>
    /// Passes flags 0, so the item's strings are destroyed but its memory, which belongs to the
    /// vector's block, is not freed.
    /// </summary>
    internal static unsafe void DestroyItem(MsSccPrjItem* pointer)
    {
        MsSccPrjItemDelete(pointer, 0u);
    }

    internal static unsafe void* MsSccPrjItemDelete(MsSccPrjItem* item, uint flags)
    {
        MsSccPrjItemDestroy(item);
        if ((flags & 1u) != 0u)
            delete((void*)item);
        return (void*)item;
    }

    /// <summary>
    /// Copies from the back, so a target range that overlaps the source further along is written
    /// only after its source items have been read. destination is the end of the target range, and
    /// the start of the written range is returned. Example: copying two items into a range ending
    /// at D returns D - 168.
    /// </summary>
    internal static unsafe MsSccPrjItem* CopyItemsBackward(MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* destination,
                                                           std.forward_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory,
                                                           std._Range_checked_iterator_tag rangeCategory)
    {
        while (first != last)
        {
            last = (MsSccPrjItem*)((byte*)last - 84);
            destination = (MsSccPrjItem*)((byte*)destination - 84);
            MsSccPrjItemAssign(destination, last);
        }

        return destination;
    }

    /// <summary>
    /// The aux block's first word holds the container pointer that AuxContConstruct stored there.
    /// </summary>
    internal static unsafe std._Container_base_aux* AuxContGetContainer(std._Aux_cont* aux)
    {
        return (std._Container_base_aux*)*(int*)aux;
    }

    internal static unsafe std._Iterator_base_aux* IteratorBaseAuxConstruct(std._Iterator_base_aux* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    /// <summary>
    /// Copies the container's first word, not the container's address; IteratorBaseAuxSameContainer
    /// compares these words, and a word of 0 means the iterator has no container.
    /// </summary>
    internal static unsafe void IteratorBaseAuxAdopt(std._Iterator_base_aux* iterator, std._Container_base_aux* container)
    {
        *(int*)iterator = *(int*)container;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorBaseAuxSameContainer(std._Iterator_base_aux* iterator, std._Iterator_base_aux* other)
    {
        return *(int*)iterator == *(int*)other;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorBaseAuxHasContainer(std._Iterator_base_aux* iterator)
    {
        return *(int*)iterator != 0;
    }

    internal static unsafe std._Aux_cont* AuxContConstruct(std._Aux_cont* aux, std._Container_base_aux* container)
    {
        *(int*)aux = (int)container;
        return aux;
    }

    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    internal static unsafe void* @new(uint size, void* place)
    {
        return place;
    }

    internal static unsafe std._Container_base_aux* ContainerBaseConstruct(std._Container_base_aux* container)
    {
        return container;
    }

    internal static unsafe void ContainerBaseDestroy(std._Container_base_aux* container)
    {
    }

    /// <summary>
    /// The char vector uses the same three-pointer layout at offsets 12, 16 and 20 as the item
    /// vector, with a stride of one byte.
    /// </summary>
    internal static unsafe std.fn* CharVectorBegin(std.fo* vector, std.fn* result)
    {
        CharIteratorConstruct(result, (sbyte*)*(int*)((byte*)vector + 12), (std._Container_base_aux*)vector);
        return result;
    }

    internal static unsafe std.fn* CharVectorEnd(std.fo* vector, std.fn* result)
    {
        CharIteratorConstruct(result, (sbyte*)*(int*)((byte*)vector + 16), (std._Container_base_aux*)vector);
        return result;
    }

    /// <summary>
    /// Byte gap between last and first. Example: first 500 and last 508 give 8.
    /// </summary>
    internal static unsafe uint CharVectorSize(std.fo* vector)
    {
        return (uint)(*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharVectorEmpty(std.fo* vector)
    {
        return CharVectorSize(vector) == 0u;
    }

    internal static unsafe sbyte* CharVectorAt(std.fo* vector, uint position)
    {
        if (position >= CharVectorSize(vector))
            _invalid_parameter_noinfo();
        return (sbyte*)*(int*)((byte*)vector + 12) + (int)position;
    }

    internal static unsafe void CharVectorValueDestroy(std.fp* value)
    {
        CharContainerBaseDestroy((std.fr*)value);
    }

    /// <summary>
    /// Same steps as ItemVectorTidy, with the block size counted in bytes.
    /// </summary>
    internal static unsafe void CharVectorTidy(std.fo* vector)
    {
        if (*(int*)((byte*)vector + 12) != 0)
        {
            CharVectorDestroyRange(vector, (sbyte*)*(int*)((byte*)vector + 12), (sbyte*)*(int*)((byte*)vector + 16));
            CharAllocatorDeallocate((std.az*)((byte*)vector + 8), (sbyte*)*(int*)((byte*)vector + 12),
                                    (uint)(*(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12)));
        }

        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
    }

    internal static unsafe std.fn* CharIteratorConstruct(std.fn* iterator, sbyte* pointer, std._Container_base_aux* container)
    {
        CharConstIteratorConstruct((std.fs*)iterator, pointer, container);
        return iterator;
    }

    /// <summary>
    /// Same as ItemVectorBuy with one-byte elements. Example: capacity 16 puts the end of storage
    /// 16 bytes past first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharVectorBuy(std.fo* vector, uint capacity)
    {
        *(int*)((byte*)vector + 12) = 0;
        *(int*)((byte*)vector + 16) = 0;
        *(int*)((byte*)vector + 20) = 0;
        if (capacity == 0u)
            return false;
        if (CharVectorMaxSize(vector) < capacity)
        {
            CharVectorThrowTooLong();
        }
        else
        {
            *(int*)((byte*)vector + 12) = (int)CharAllocatorAllocate((std.az*)((byte*)vector + 8), capacity);
            *(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 12);
            *(int*)((byte*)vector + 20) = *(int*)((byte*)vector + 12) + (int)capacity;
        }

        return true;
    }

    internal static unsafe void CharVectorDestroyRange(std.fo* vector, sbyte* first, sbyte* last)
    {
        DestroyCharRange(first, last, (std.az*)((byte*)vector + 8));
    }

    internal static unsafe sbyte* CharVectorFill(std.fo* vector, sbyte* pointer, uint count, sbyte* value)
    {
        FillCharsUninitialized(pointer, count, value, (std.az*)((byte*)vector + 8));
        return pointer + (int)count;
    }

    internal static unsafe std.fs* CharConstIteratorConstruct(std.fs* iterator, sbyte* pointer, std._Container_base_aux* container)
    {
        CharRanitConstruct((std.ft*)iterator);
        if (container == null ||
            (uint)*(int*)((byte*)container + 12) > (uint)pointer ||
            !((uint)pointer <= (uint)*(int*)((byte*)container + 16)))
            _invalid_parameter_noinfo();
        IteratorBaseAuxAdopt((std._Iterator_base_aux*)iterator, container);
        *(int*)((byte*)iterator + 4) = (int)pointer;
        return iterator;
    }

    internal static unsafe std.ft* CharRanitConstruct(std.ft* iterator)
    {
        CharIteratorBaseConstruct((std.fu*)iterator);
        return iterator;
    }

    internal static unsafe std.fu* CharIteratorBaseConstruct(std.fu* iterator)
    {
        IteratorBaseAuxConstruct((std._Iterator_base_aux*)iterator);
        return iterator;
    }

    internal static unsafe uint CharVectorMaxSize(std.fo* vector)
    {
        return CharAllocatorMaxSize((std.az*)((byte*)vector + 8));
    }

    internal static unsafe std.ff* AuxAllocatorFromChars(std.ff* target, std.az* source)
    {
        return target;
    }

    internal static unsafe std.random_access_iterator_tag* CharIteratorCategory(std.random_access_iterator_tag* category, std.fn* iterator)
    {
        return category;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag CharPtrCategory(sbyte** first, sbyte** last)
    {
        return new std._Scalar_ptr_iterator_tag();
    }

    /// <summary>
    /// Scalar chars need no destructor, so destroying a char range does nothing.
    /// </summary>
    internal static unsafe void DestroyCharRange(sbyte* first, sbyte* last, std.az* allocator, std._Scalar_ptr_iterator_tag category)
    {
    }

    internal static unsafe void FillCharsUninitialized(sbyte* first, uint count, sbyte* value, std.az* allocator,
                                                       std._Scalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeCategory)
    {
        FillChars(first, count, value);
    }

    internal static unsafe sbyte* CharIteratorDereference(std.fn* iterator)
    {
        return CharConstIteratorDereference((std.fs*)iterator);
    }

    internal static unsafe std.fn* CharIteratorIncrement(std.fn* iterator)
    {
        CharConstIteratorIncrement((std.fs*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharConstIteratorNotEqual(std.fs* iterator, std.fs* other)
    {
        return !CharConstIteratorEquals(iterator, other);
    }

    /// <summary>
    /// Rejects a pointer at or past the last element, so the end iterator cannot be dereferenced;
    /// there is no check against first here.
    /// </summary>
    internal static unsafe sbyte* CharConstIteratorDereference(std.fs* iterator)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator))
            _invalid_parameter_noinfo();
        if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)IteratorBaseAuxGetContainer((std._Iterator_base_aux*)iterator) + 16))
            _invalid_parameter_noinfo();
        return (sbyte*)*(int*)((byte*)iterator + 4);
    }

    /// <summary>
    /// The same bound is checked before stepping, so an iterator may move onto the end position but
    /// not past it.
    /// </summary>
    internal static unsafe std.fs* CharConstIteratorIncrement(std.fs* iterator)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator))
            _invalid_parameter_noinfo();
        if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)IteratorBaseAuxGetContainer((std._Iterator_base_aux*)iterator) + 16))
            _invalid_parameter_noinfo();
        *(int*)((byte*)iterator + 4) = *(int*)((byte*)iterator + 4) + 1;
        return iterator;
    }

    /// <summary>
    /// Comparing iterators from different containers, or one with no container, is reported before
    /// the addresses are compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharConstIteratorEquals(std.fs* iterator, std.fs* other)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator) ||
            !IteratorBaseAuxSameContainer((std._Iterator_base_aux*)iterator, (std._Iterator_base_aux*)other))
            _invalid_parameter_noinfo();
        return *(int*)((byte*)iterator + 4) == *(int*)((byte*)other + 4);
    }

    internal static unsafe std.random_access_iterator_tag* CharPtrIteratorCategory(std.random_access_iterator_tag* category, sbyte** iterator)
    {
        return category;
    }

    internal static unsafe int CharIteratorDifference(std.fn* iterator, std.fs* other)
    {
        return CharConstIteratorDifference((std.fs*)iterator, other);
    }

    /// <summary>
    /// The result is the plain byte gap, since each element is one byte.
    /// </summary>
    internal static unsafe int CharConstIteratorDifference(std.fs* iterator, std.fs* other)
    {
        if (!IteratorBaseAuxHasContainer((std._Iterator_base_aux*)iterator) ||
            !IteratorBaseAuxSameContainer((std._Iterator_base_aux*)iterator, (std._Iterator_base_aux*)other))
            _invalid_parameter_noinfo();
        return *(int*)((byte*)iterator + 4) - *(int*)((byte*)other + 4);
    }

    internal static unsafe sbyte* GetUncheckedChar(sbyte** iterator)
    {
        return GetUncheckedChar(iterator, new std._Unchanged_checked_iterator_base_type_tag());
    }

    /// <summary>
    /// Writes *value into count bytes starting at first; a count of 0 writes nothing.
    /// </summary>
    internal static unsafe void FillChars(sbyte* first, uint count, sbyte* value, std._Range_checked_iterator_tag category)
    {
        for (; 0u < count; count--, first++)
            *first = *value;
    }

    internal static unsafe sbyte* GetUncheckedChar(sbyte** iterator, std._Unchanged_checked_iterator_base_type_tag category)
    {
        return *iterator;
    }

    /// <summary>
    /// The mutex object keeps its name as a std.ae at offset 0 and its handle at offset 28. Attach
    /// closes whatever is held, which also clears the name, then duplicates newHandle into this
    /// process, leaving the caller with its own handle. On failure the handle slot is zeroed and
    /// false is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexAttach(Zz.Mutex* mutex, void* newHandle)
    {
        MutexClose(mutex);
        void* process = GetCurrentProcess();
        if (DuplicateHandle(process, newHandle, process, (void**)((byte*)mutex + 28), 0u, 0, 2u) == 0)
        {
            *(int*)((byte*)mutex + 28) = 0;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Self-assignment returns at once. Otherwise the held mutex is closed, the name is copied, and
    /// the source handle is duplicated, so each object owns and closes a separate handle; a failed
    /// duplicate leaves this object with the name but no handle.
    /// </summary>
    internal static unsafe Zz.Mutex* MutexAssign(Zz.Mutex* mutex, Zz.Mutex* copy)
    {
        if (mutex == copy)
            return mutex;
        MutexClose(mutex);
        StringAssign((std.ae*)mutex, (std.ae*)copy);
        if (MutexIsValid(copy))
        {
            void* process = GetCurrentProcess();
            if (DuplicateHandle(process, (void*)*(int*)((byte*)copy + 28), process, (void**)((byte*)mutex + 28), 0u, 0, 2u) == 0)
                *(int*)((byte*)mutex + 28) = 0;
        }

        return mutex;
    }

    /// <summary>
    /// After closing any held mutex, creates or opens the named mutex without taking ownership
    /// (initialOwner 0). A returned -1 is stored as 0, so MutexIsValid reports false for it, just
    /// as for a failed create.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexCreate(Zz.Mutex* mutex, std.ae* newName)
    {
        MutexClose(mutex);
        StringAssign((std.ae*)mutex, newName);
        *(int*)((byte*)mutex + 28) = (int)CreateMutexA(null, 0, StringCStr((std.ae*)mutex));
        if (*(int*)((byte*)mutex + 28) == -1)
            *(int*)((byte*)mutex + 28) = 0;
        return MutexIsValid(mutex);
    }

    /// <summary>
    /// Releases first, then closes the handle and clears both the handle slot and the name; the
    /// release result is ignored, so closing goes ahead even when this thread does not own the
    /// mutex.
    /// </summary>
    internal static unsafe void MutexClose(Zz.Mutex* mutex)
    {
        MutexUnlock(mutex);
        if (MutexIsValid(mutex))
            CloseHandle((void*)*(int*)((byte*)mutex + 28));
        *(int*)((byte*)mutex + 28) = 0;
        StringClear((std.ae*)mutex);
    }

    /// <summary>
    /// True only when WaitForSingleObject returns 0; a timeout, an error or a missing handle all
    /// give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexLock(Zz.Mutex* mutex, uint timeout)
    {
        if (MutexIsValid(mutex))
            return WaitForSingleObject((void*)*(int*)((byte*)mutex + 28), timeout) == 0u;
        return false;
    }

    /// <summary>
    /// With no handle there is nothing to release, and the result is true; otherwise it is true
    /// only when ReleaseMutex returns 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexUnlock(Zz.Mutex* mutex)
    {
        if (MutexIsValid(mutex))
            return ReleaseMutex((void*)*(int*)((byte*)mutex + 28)) == 1;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexIsValid(Zz.Mutex* mutex)
    {
        return *(int*)((byte*)mutex + 28) != 0;
    }

    internal static unsafe std.ae* MutexName(Zz.Mutex* mutex)
    {
        return (std.ae*)mutex;
    }

    internal static unsafe void* MutexHandle(Zz.Mutex* mutex)
    {
        return (void*)*(int*)((byte*)mutex + 28);
    }

    /// <summary>
    /// Stores the mutex in the first word and the lock result in the byte at offset 4, which
    /// MutexLockerIsLocked reads; MutexLockerDestroy calls MutexUnlock whether or not the lock was
    /// taken.
    /// </summary>
    internal static unsafe Zz.MutexLocker* MutexLockerConstruct(Zz.MutexLocker* locker, Zz.Mutex* mutex, uint timeout)
    {
        *(int*)locker = (int)mutex;
        *(bool*)((byte*)locker + 4) = MutexLock(mutex, timeout);
        return locker;
    }

    internal static unsafe void MutexLockerDestroy(Zz.MutexLocker* locker)
    {
        MutexUnlock((Zz.Mutex*)*(int*)locker);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MutexLockerIsLocked(Zz.MutexLocker* locker)
    {
        return *((byte*)locker + 4) != 0;
    }

    /// <summary>
    /// Returns 0 when the byte at offset 8 marks the timer as not valid; otherwise returns the
    /// value from QpfTimerElapsed.
    /// </summary>
    internal static unsafe double QpfTimerNow(Zz.QpfTimer* timer)
    {
        if (!QpfTimerIsValid(timer))
            return 0d;
        return QpfTimerElapsed(timer);
    }

    /// <summary>
    /// 1000 divided by the double at offset 16. Example: a value of 2,000,000 there gives 0.0005.
    /// </summary>
    internal static unsafe double QpfTimerResolution(Zz.QpfTimer* timer)
    {
        if (!QpfTimerIsValid(timer))
            return 0d;
        return 1d / *(double*)((byte*)timer + 16) * 1000d;
    }

    /// <summary>
    /// Busy-waits: the deadline is delay added to the current reading, and the loop polls
    /// QpfTimerNow without yielding, so the thread keeps a processor busy until the deadline. delay
    /// is in the same units that QpfTimerNow reports.
    /// </summary>
    internal static unsafe void QpfTimerSleep(Zz.QpfTimer* timer, double delay)
    {
        delay = delay + QpfTimerNow(timer);
        while (QpfTimerNow(timer) < delay)
        {
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool QpfTimerIsValid(Zz.QpfTimer* timer)
    {
        return *((byte*)timer + 8) != 0;
    }
}
