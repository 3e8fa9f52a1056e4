/*
 * Checks the holders' ownership rules by counting Dispose calls and by watching which blocks the
 * module's allocator hands out again.
 */
using Xunit;

public unsafe class HolderTests
{
    private sealed class Counted : HgSccHelper.HgScc
    {
        internal int disposals;

        public override void Dispose() => disposals++;
    }

    [Fact]
    public void TheAutoHandleDisposesWhatItLetsGo()
    {
        var first = new Counted();
        var second = new Counted();
        msclr.auto_handle handle;
        Module1.AutoHandleConstruct(&handle, first);
        Module1.AutoHandleReset(&handle, second);
        // Resetting to the object already held must not dispose it, so first was disposed only
        // once, when second replaced it.
        Module1.AutoHandleReset(&handle, second);
        Assert.Equal(1, first.disposals);
        Assert.Equal(0, second.disposals);
        Assert.Same(msclr._detail_class._safe_true, Module1.AutoHandleToSafeBool(&handle));
        Module1.AutoHandleReset(&handle, null);
        Assert.Equal(1, second.disposals);
        Assert.Same(msclr._detail_class._safe_false, Module1.AutoHandleToSafeBool(&handle));
        Module1.HandleRootDestroy((dx*)&handle);
    }

    [Fact]
    public void DeletingTheSccContextDisposesItsHgScc()
    {
        var scc = new Counted();
        SccContext* context = (SccContext*)Module1.@new((uint)sizeof(SccContext));
        Module1.AutoHandleConstruct((msclr.auto_handle*)context, scc);
        // A count of 1 shows that deleting the context disposed the HgScc its auto_handle held.
        Module1.SccContextDelete(context, 1u);
        Assert.Equal(1, scc.disposals);
    }

    [Fact]
    public void AutoPtrsFreeOnlyWhatTheyHold()
    {
        sbyte* held = (sbyte*)Module1.@new(40u);
        std.dv chars;
        Module1.CharAutoPtrConstruct(&chars, held);
        Assert.True(Module1.CharAutoPtrRelease(&chars) == held);
        Assert.True(Module1.CharAutoPtrGet(&chars) == null);
        Module1.CharAutoPtrDestroy(&chars);
        // Once released, the block belongs to the test: the holder's destroy freed nothing, so a
        // same-size request gets a different block.
        Assert.True(Module1.@new(40u) != held);
        Module1.delete(held);

        char* wide = (char*)Module1.@new(40u);
        std.du wideHolder;
        Module1.WideAutoPtrConstruct(&wideHolder, wide);
        Module1.WideAutoPtrDestroy(&wideHolder);
        // The wide holder did free its block, so the allocator hands the same address back.
        Assert.True(Module1.@new(40u) == wide);
    }
}
