/*
 * Drives a project's item vector and a char vector through Module1's native container helpers. Add
 * builds a temporary item, fills its three strings, hands it to MsSccPrjAddItem and then deletes
 * the temporary, so the project must keep its own copy. AssertItem reads the stored strings back
 * by index. Tests create projects with NewProject and finish with MsSccPrjDestroy followed by
 * delete.
 */
using System;
using Xunit;

public unsafe class VectorTests
{
    private static void Add(MsSccPrj* project, string key)
    {
        MsSccPrjItem item;
        Module1.MsSccPrjItemConstruct(&item);
        std.ae* name = Native.NewString("name " + key);
        std.ae* path = Native.NewString("a path long enough for the heap " + key);
        std.ae* keyText = Native.NewString(key);
        // An item holds three strings at byte offsets 0, 28 and 56: name, path and key.
        Module1.StringAssign((std.ae*)&item, name);
        Module1.StringAssign((std.ae*)((byte*)&item + 28), path);
        Module1.StringAssign((std.ae*)((byte*)&item + 56), keyText);
        Native.DeleteString(name);
        Native.DeleteString(path);
        Native.DeleteString(keyText);
        Module1.MsSccPrjAddItem(project, &item);
        // Deleting the temporary with flag 0 destroys its strings; because AssertItem reads them
        // back later, the add must have copied them.
        Module1.MsSccPrjItemDelete(&item, 0u);
    }

    private static void AssertItem(MsSccPrj* project, uint index, string key)
    {
        MsSccPrjItem* item = Module1.ItemVectorAt(Module1.MsSccPrjItems(project), index);
        Assert.Equal("name " + key, Module1.ToClrString((std.ae*)item));
        Assert.Equal("a path long enough for the heap " + key, Module1.ToClrString((std.ae*)((byte*)item + 28)));
        Assert.Equal(key, Module1.ToClrString((std.ae*)((byte*)item + 56)));
    }

    private static MsSccPrj* NewProject()
    {
        // The raw block from @new is constructed in place, and the constructor's return value is
        // the project pointer used afterwards.
        return Module1.MsSccPrjConstruct((MsSccPrj*)Module1.@new((uint)sizeof(MsSccPrj)));
    }

    [Fact]
    public void TheProjectDropsRepeatedKeys()
    {
        MsSccPrj* project = NewProject();
        Add(project, "a");
        Add(project, "b");
        // The repeated key "a" is not stored again: the size stays 2 and items keep
        // first-insertion order.
        Add(project, "a");
        Assert.Equal(2u, Module1.ItemVectorSize(Module1.MsSccPrjItems(project)));
        AssertItem(project, 0u, "a");
        AssertItem(project, 1u, "b");
        Module1.MsSccPrjDestroy(project);
        Module1.delete(project);
    }

    [Fact]
    public void TheItemVectorGrowsKeepingItsItems()
    {
        MsSccPrj* project = NewProject();
        std.ew* items = Module1.MsSccPrjItems(project);
        Add(project, "0");
        // Capacity is sampled after one item, so the next eleven adds must grow the block, and
        // AssertItem then checks that all twelve items survived the move.
        uint firstCapacity = Module1.ItemVectorCapacity(items);
        for (int index = 1; index < 12; index++)
            Add(project, index.ToString());
        Assert.Equal(12u, Module1.ItemVectorSize(items));
        Assert.True(Module1.ItemVectorCapacity(items) > firstCapacity);
        for (uint index = 0u; index < 12u; index++)
            AssertItem(project, index, index.ToString());

        std.fd begin;
        std.fd end;
        Module1.ItemVectorBegin(items, &begin);
        Module1.ItemVectorEnd(items, &end);
        // The difference counts items, not bytes: end minus begin is 12.
        Assert.Equal(12, Module1.ItemConstIteratorDifference((std.ev*)&end, (std.ev*)&begin));
        Module1.ItemIteratorAdvance(&begin, 12);
        // Advancing begin by 12 lands on end, compared through the element pointer at offset 4 of
        // each iterator.
        Assert.Equal(*(int*)((byte*)&end + 4), *(int*)((byte*)&begin + 4));

        // Destroying frees the item block: the allocator hands it out again.
        uint bytes = Module1.ItemVectorCapacity(items) * 84u;
        // Offset 12 of the vector holds the start of the item block, whose size is the capacity
        // times the 84-byte item.
        int block = *(int*)((byte*)items + 12);
        Module1.MsSccPrjDestroy(project);
        Assert.Equal(block, (int)Module1.@new(bytes));
        Module1.delete(project);
    }

    [Fact]
    public void BuyingPastTheMaximumIsALengthError()
    {
        MsSccPrj* project = NewProject();
        std.ew* items = Module1.MsSccPrjItems(project);
        // Asking for one more than the maximum size throws ArgumentOutOfRangeException, and its
        // message names the vector length limit.
        var error = Assert.Throws<ArgumentOutOfRangeException>(() => Module1.ItemVectorBuy(items, Module1.ItemVectorMaxSize(items) + 1u));
        Assert.Contains("vector<T> too long", error.Message);
        Module1.MsSccPrjDestroy(project);
        Module1.delete(project);
    }

    [Fact]
    public void TheCharVectorHoldsItsFill()
    {
        // Constructs a vector of five 'x' characters in place.
        std.fo* vector = Module1.CharVectorConstruct((std.fo*)Module1.@new((uint)sizeof(std.fo)), 5u, (sbyte)'x');
        std.fn position;
        std.fn end;
        Module1.CharVectorBegin(vector, &position);
        Module1.CharVectorEnd(vector, &end);
        string read = "";
        // Walks from begin to end with the iterator helpers, each dereference yielding one sbyte.
        for (; Module1.CharConstIteratorNotEqual((std.fs*)&position, (std.fs*)&end); Module1.CharIteratorIncrement(&position))
            read += (char)*Module1.CharIteratorDereference(&position);
        Assert.Equal("xxxxx", read);
        // CharVectorBegin rewrites position, and its result goes straight into the difference,
        // giving the 5 elements.
        Assert.Equal(5, Module1.CharIteratorDifference(&end, (std.fs*)Module1.CharVectorBegin(vector, &position)));
        Assert.Equal((sbyte)'x', *Module1.CharVectorAt(vector, 4u));
        // Tidy releases the contents so the vector reports empty; destroy still runs afterwards,
        // before the block is freed.
        Module1.CharVectorTidy(vector);
        Assert.True(Module1.CharVectorEmpty(vector));
        Module1.CharVectorDestroy(vector);
        Module1.delete(vector);
    }
}
