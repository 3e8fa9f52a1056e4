/*
 * Starts the module and runs its exit lists. The static constructor hands a stack language-support
 * object to InitializeModule and destroys it afterwards. RunInitializationSteps walks the start-up
 * stages in a fixed order, records each stage's progress state, and guards the once-per-process
 * steps with flags kept in these fixed-address fields. Exit functions live in two lists, one for
 * the process and one for the appdomain, each held as encoded begin and end pointers plus a size.
 * _atexit_m_appdomain appends to the appdomain list under EnterLock, and RunExitList drains a list
 * newest first. A GCHandle kept in lockHandle holds the lock object alive until FreeLockHandle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static uint __native_vcclrit_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;

    [FixedAddressValueType]
    internal static int moduleCount;

    /// <summary>
    /// Set once _initatexit_m has run, so a later initialization in the same process skips it.
    /// </summary>
    [FixedAddressValueType]
    internal static bool perProcessInitialized;

    [FixedAddressValueType]
    internal static bool nativeExitPending;

    [FixedAddressValueType]
    internal static bool nativeInitialized;

    /// <summary>
    /// Set by CallInDefaultDomain, and RunProcessExit runs OnDomainExit only when it is set.
    /// </summary>
    [FixedAddressValueType]
    internal static bool initializedInDefaultDomain;

    /// <summary>
    /// Slot count of the process exit list. Zero means there is no list, and RunExitList returns at
    /// once on it.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size;

    /// <summary>
    /// Begin and end of the process exit list, both kept encoded. RunExitList decodes them and
    /// nulls both once it has run.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_m;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_m;

    [FixedAddressValueType]
    internal static unsafe std._Fac_node* _Fac_head;

    /// <summary>
    /// The module's start: the runtime runs it on first use of the module.
    /// </summary>
    static unsafe Module1()
    {
        d.LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try
        {
            InitializeModule(&languageSupport);
        }
        finally
        {
            // In the finally, so the language support object is torn down even when
            // InitializeModule throws.
            DestroyLanguageSupport(&languageSupport);
        }
    }

    /// <summary>
    /// The module has per-process start-up work: its process exit list.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasPerProcessInitialization()
    {
        return true;
    }

    /// <summary>
    /// The module has native start-up work: its native start-up state.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasNativeInitialization()
    {
        return true;
    }

    internal static unsafe void CallInDefaultDomain()
    {
        // This process has the one appdomain, the default one, so the callback runs here.
        DomainCallbackNoOp(null);
        initializedInDefaultDomain = true;
    }

    internal static unsafe void RunInitializationSteps(d.LanguageSupport* languageSupport)
    {
        // Each stage first hands GcRootSet its own failure message and then brackets its work with
        // Started and Completed in its progress state. The stages run in this order: vtables,
        // default appdomain, native, per process, per appdomain, then unload events.
        GcRootSet((g*)languageSupport, "The C++ module failed to load during vtable initialization.\n");
        vtablesState = d.Progress.State.Started;
        vtablesState = d.Progress.State.Completed;

        GcRootSet((g*)languageSupport, "The C++ module failed to load while checking for the default appdomain.\n");
        defaultDomainInitialized = AppDomain.CurrentDomain.IsDefaultAppDomain();
        if (HasPendingInitialization())
            InitializeDefaultDomain(languageSupport);

        GcRootSet((g*)languageSupport, "The C++ module failed to load during native initialization.\n");
        initializationState = d.Progress.State.Started;
        // Runs only while the native state is still uninitialized, so a second initialization,
        // such as the tests' Restart, leaves the native flags alone. The state goes from
        // initializing to initialized with no work between.
        if (NeedsNativeInitialization() && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            __native_startup_state = __enative_startup_state.__initializing;
            __native_startup_state = __enative_startup_state.__initialized;
            nativeExitPending = true;
            nativeInitialized = true;
        }

        initializationState = d.Progress.State.Completed;

        GcRootSet((g*)languageSupport, "The C++ module failed to load during process initialization.\n");
        perProcessState = d.Progress.State.Started;
        if (!perProcessInitialized)
        {
            _initatexit_m();
            perProcessInitialized = true;
        }

        perProcessState = d.Progress.State.Completed;

        GcRootSet((g*)languageSupport, "The C++ module failed to load during appdomain initialization.\n");
        perAppDomainState = d.Progress.State.Started;
        // Unlike the per-process list, this runs on every initialization and has no guard.
        _initatexit_app_domain();
        perAppDomainState = d.Progress.State.Completed;

        RegisterUnloadEvents(languageSupport);
        // Set only after RegisterUnloadEvents, the last step, so an exception from any earlier
        // stage leaves it unset.
        moduleInitialized = 1;
    }

    /// <summary>
    /// Appends to the appdomain exit list, doubling it when it is full. Returns -1 when there is no
    /// list.
    /// </summary>
    internal static unsafe int _atexit_m_appdomain(delegate*<void> function)
    {
        int result = -1;
        EnterLock();
        try
        {
            // A size of zero means the list was never made or was already run and freed, so the
            // result stays -1.
            if (__exit_list_size_app_domain != 0u)
            {
                delegate*<void>* begin = (delegate*<void>*)_decode_pointer(__onexitbegin_app_domain);
                delegate*<void>* end = (delegate*<void>*)_decode_pointer(__onexitend_app_domain);
                uint count = (uint)(end - begin);
                // A full list doubles its slots. For example, size 4 with 4 entries reallocates to
                // 8 slots, and end moves to begin + 4 in the new block.
                if (count == __exit_list_size_app_domain)
                {
                    __exit_list_size_app_domain = count * 2u;
                    begin = (delegate*<void>*)Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr(count * 2u * sizeof(delegate*<void>))).ToPointer();
                    end = begin + count;
                    __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(begin);
                }

                *end = (delegate*<void>)_encode_pointer(function);
                // End is stored encoded, one past the new entry, so the next append and
                // RunExitList both see the entry.
                __onexitend_app_domain = (delegate*<void>*)_encode_pointer(end + 1);
                result = 0;
            }
        }
        finally
        {
            ExitLock();
        }

        return result;
    }

    internal static unsafe void _exit_callback()
    {
        // The process and appdomain lists share RunExitList; only their begin, end and size fields
        // differ.
        RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    /// <summary>
    /// Runs an exit list newest first, each entry once, then frees the list and drops the lock
    /// reference its _initatexit took, even when an entry throws. A list with no size was never
    /// made or is already gone.
    /// </summary>
    internal static unsafe void RunExitList(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd, ref uint size)
    {
        if (size == 0u)
            return;
        delegate*<void>* begin = (delegate*<void>*)_decode_pointer(encodedBegin);
        delegate*<void>* end = (delegate*<void>*)_decode_pointer(encodedEnd);
        try
        {
            // The pre-decrement walks from the last entry down to begin. An empty list, where end
            // equals begin, runs nothing.
            while (--end >= begin)
            {
                // Slots that already hold the encoded null are skipped. Clearing a slot before its
                // call keeps a re-entrant run from calling it a second time.
                if ((void*)*end != _encoded_null())
                {
                    delegate*<void> function = (delegate*<void>)_decode_pointer(*end);
                    *end = (delegate*<void>)_encoded_null();
                    function();
                }
            }
        }
        finally
        {
            Marshal.FreeHGlobal(new IntPtr(begin));
            encodedBegin = null;
            encodedEnd = null;
            // With size at zero, any later call for this list returns at the first check.
            size = 0u;
            DropLockReference();
        }
    }

    internal static unsafe void RunProcessExit()
    {
        // The default appdomain is this one, so OnDomainExit runs here.
        if (initializedInDefaultDomain)
            OnDomainExit(null);
    }

    internal static unsafe void StoreLockObject(object value)
    {
        // The first call allocates a GCHandle and keeps it as a raw pointer. Later calls retarget
        // that same handle instead of allocating another.
        if (lockHandle == null)
        {
            lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
            return;
        }

        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(lockHandle));
        handle.Target = value;
    }

    internal static object GetLockObject()
    {
        ValueType handle = GetLockHandle();
        if (handle == null)
            return null;
        return ((GCHandle)handle).Target;
    }

    internal static unsafe void FreeLockHandle()
    {
        ValueType handle = GetLockHandle();
        if (handle != null)
            ((GCHandle)handle).Free();
        // Cleared so that a later StoreLockObject allocates a fresh handle.
        lockHandle = null;
    }

    /// <summary>
    /// Destroys a facet node: the facet loses one reference, and is deleted when that was its last.
    /// </summary>
    internal static unsafe void FacNodeDestroy(std._Fac_node* node)
    {
        delete(FacetRelease((std.locale.facet*)*(int*)((byte*)node + 4)));
    }
}
