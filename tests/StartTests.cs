/*
 * Checks the module's load and unload bookkeeping: the progress states after first use, the exit
 * lists that OnDomainUnload and cleanup run, the reference-counted lock, facet release and load
 * errors. Tests that unload call Native.Restart at their end, so the tests after them find the
 * module started again. The static ran list records which exit functions ran and in what order,
 * and tests that register them clear it first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

public unsafe class StartTests
{
    private static readonly List<int> ran = new List<int>();

    private static void First() => ran.Add(1);

    private static void Second() => ran.Add(2);

    private static void Fails() => throw new InvalidOperationException("cleanup failed");

    [Fact]
    public void FirstUseStartsTheModule()
    {
        Assert.Equal(1, Module1.moduleInitialized);
        Assert.Equal(d.Progress.State.Completed, Module1.vtablesState);
        Assert.Equal(d.Progress.State.Completed, Module1.initializationState);
        Assert.Equal(d.Progress.State.Completed, Module1.perProcessState);
        Assert.Equal(d.Progress.State.Completed, Module1.perAppDomainState);
        Assert.True(Module1.moduleCount >= 1);
        Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
        Assert.True(Module1.__exit_list_size != 0u && Module1.__exit_list_size_app_domain != 0u);
        Assert.True(Module1.GetInitializedFlag());
        Assert.True(Module1.NeedsNativeInitialization());
        Assert.False(Module1.HasPendingInitialization());
        Assert.True(Module1.IsLockInitialized());
    }

    [Fact]
    public void UnloadRunsTheExitListsOnceNewestFirstAndResetsTheFlags()
    {
        ran.Clear();
        Module1._AtModuleExit_m(&First);
        Module1._AtModuleExit_m(&Second);
        // The second unload adds nothing, so ran holds only 2 then 1, the newest registration
        // first.
        Module1.OnDomainUnload(null, EventArgs.Empty);
        Module1.OnDomainUnload(null, EventArgs.Empty);
        Assert.Equal(new[] { 2, 1 }, ran);
        Assert.Equal(0, Module1.moduleCount);
        Assert.False(Module1.perProcessInitialized);
        Assert.False(Module1.nativeExitPending);
        Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
        Assert.Equal(0u, Module1.__exit_list_size);
        // Both lists dropped their lock references, so the lock is gone.
        Assert.False(Module1.IsLockInitialized());
        // With the lock gone, entering and leaving it both report false until Restart brings it
        // back.
        Assert.False(Module1.TryEnterLock());
        Assert.False(Module1.TryExitLock());
        Native.Restart();
        Assert.Equal(1, Module1.moduleCount);
        Assert.True(Module1.TryEnterLock());
        Assert.True(Module1.TryExitLock());
    }

    [Fact]
    public void AFullAppDomainListGrows()
    {
        ran.Clear();
        for (int index = 0; index < 40; index++)
            Module1._AtModuleExit_m(&First);
        // Forty registrations outgrow the list, and its capacity then reads 64; each of the 40
        // still runs at unload.
        Assert.Equal(64u, Module1.__exit_list_size_app_domain);
        Module1.OnDomainUnload(null, EventArgs.Empty);
        Assert.Equal(40, ran.Count);
        Native.Restart();
    }

    [Fact]
    public void TheLockCountsItsReferences()
    {
        int count = Module1.lockReferenceCount;
        Module1.AddLockReference();
        Assert.Equal(count + 1, Module1.lockReferenceCount);
        // Entering and leaving with an extra reference held changes no count once that reference
        // is released, and the lock remains because load's own references remain.
        Module1.EnterLock();
        Module1.ExitLock();
        Module1.ReleaseLockReference();
        Assert.Equal(count, Module1.lockReferenceCount);
        Assert.True(Module1.IsLockInitialized());
    }

    [Fact]
    public void CleanupAfterFailureUndoesTheLoad()
    {
        ran.Clear();
        Module1._AtModuleExit_m(&First);
        d.LanguageSupport languageSupport;
        Module1.ConstructLanguageSupport(&languageSupport);
        // A null error means cleanup only undoes the load, with no exception: the exit list runs
        // and the module count drops to 0.
        Module1.CleanupAfterFailure(&languageSupport, null);
        Assert.Equal(0, Module1.moduleCount);
        Assert.Equal(new[] { 1 }, ran);
        Module1.DestroyLanguageSupport(&languageSupport);
        Native.Restart();
    }

    [Fact]
    public void LoadFailuresKeepEveryError()
    {
        var inner = new InvalidOperationException("step failed");
        Exception loadError = Assert.ThrowsAny<Exception>(() => Module1.ThrowLoadException("The module failed to load.\n", inner));
        Assert.Equal("The module failed to load.\n", loadError.Message);
        Assert.Same(inner, loadError.InnerException);

        Module1._AtModuleExit_m(&Fails);
        d.LanguageSupport languageSupport;
        d.LanguageSupport* root = Module1.ConstructLanguageSupport(&languageSupport);
        // Cleanup that itself fails throws an AggregateException keeping both errors, the load
        // error first and then the exit function's.
        var cleanupError = Assert.Throws<AggregateException>(() => Module1.CleanupAfterFailure(root, inner));
        Module1.DestroyLanguageSupport(root);
        Assert.Same(inner, cleanupError.InnerExceptions[0]);
        Assert.Equal("cleanup failed", cleanupError.InnerExceptions[1].Message);
        Module1.OnDomainExit(null);
        // The failed list was freed all the same, and dropped its lock reference.
        Assert.False(Module1.IsLockInitialized());
        Native.Restart();
    }

    [Fact]
    public void UnloadReleasesRegisteredFacets()
    {
        std.locale.facet* shared = (std.locale.facet*)Module1.@new((uint)sizeof(std.locale.facet));
        std.locale.facet* owned = (std.locale.facet*)Module1.@new((uint)sizeof(std.locale.facet));
        *(int*)((byte*)shared + 4) = 2;
        *(int*)((byte*)owned + 4) = 1;
        Module1.FacetRegister(shared);
        Module1.FacetRegister(owned);
        Module1.OnDomainUnload(null, EventArgs.Empty);
        Assert.True(Module1._Fac_head == null);
        Assert.Equal(1, *(int*)((byte*)shared + 4));
        // The owned facet was deleted: the allocator hands its block out again, after the nodes'.
        var reused = new List<IntPtr> { (IntPtr)Module1.@new(8u), (IntPtr)Module1.@new(8u), (IntPtr)Module1.@new(8u) };
        Assert.Contains((IntPtr)owned, reused);
        Assert.DoesNotContain((IntPtr)shared, reused);
        Native.Restart();
    }

    [Fact]
    public void AMethodTokenResolvesToAFunctionPointer()
    {
        int token = typeof(Module1).GetMethod("Min", BindingFlags.NonPublic | BindingFlags.Static).MetadataToken;
        // A method's metadata token, passed in the type of a function pointer, comes back as a
        // callable address; calling it with 7 and 3 gives 3.
        var min = (delegate*<int, int, int>)Module1.ResolveMethodToken((delegate*<void*>)token);
        Assert.Equal(3, min(7, 3));
    }
}
