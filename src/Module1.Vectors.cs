/*
 * Builds, grows and tears down two vectors that share one layout. At +0 is a pointer to an aux
 * object that points back at the vector, the aux allocator is at +4, the element allocator at +8,
 * and the first, last and end-of-storage pointers are at +12, +16 and +20, all read as 32-bit
 * values. Items take 84 bytes and hold three strings at 0, 28 and 56. Raw storage comes from the
 * allocation helpers, and ItemAllocatorConstructItem places items in it. The range helpers forward
 * to overloads chosen by an iterator category computed from the pointers.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// The item vector's constructor: its aux at +0 points back at the vector, so that iterators
    /// can find their container; the aux allocator at +4 comes from the item allocator at +8.
    /// </summary>
    internal static unsafe void ItemVectorConstruct(std.ew* vector)
    {
        AuxAllocatorFromItems((std.ff*)((byte*)vector + 4), (std.ey*)((byte*)vector + 8));
        // The aux allocator must be set up from the item allocator before this, because the single
        // aux object comes from it. ItemContainerBaseDestroy returns that same one object.
        std._Aux_cont* aux = AuxAllocatorAllocate((std.ff*)((byte*)vector + 4), 1u);
        *(int*)vector = (int)AuxContConstruct(aux, (std._Container_base_aux*)vector);
        ItemVectorBuy(vector, 0u);
    }

    internal static unsafe void ItemVectorDestroy(std.ew* vector)
    {
        // The items go through ItemVectorTidy before the base part at the same address is
        // destroyed.
        ItemVectorTidy(vector);
        VectorValueDestroy((std.fb*)vector);
    }

    internal static unsafe void ItemContainerBaseDestroy(std.fe* value)
    {
        AuxAllocatorDeallocate((std.ff*)((byte*)value + 4), (std._Aux_cont*)*(int*)value, 1u);
    }

    /// <summary>
    /// push_back: when the vector is full it grows by half its capacity, at least to one more than
    /// its size. The new item is made before the old block goes, as it may be one of its items.
    /// </summary>
    internal static unsafe void ItemVectorPushBack(std.ew* vector, MsSccPrjItem* item)
    {
        std.ey* allocator = (std.ey*)((byte*)vector + 8);
        uint size = ItemVectorSize(vector);
        // With spare capacity, the item is constructed in place at last (+16), and last advances
        // by 84 bytes, one item.
        if (size < ItemVectorCapacity(vector))
        {
            ItemAllocatorConstructItem(allocator, (MsSccPrjItem*)*(int*)((byte*)vector + 16), item);
            *(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 16) + 84;
            return;
        }

        // Throws when not even one more item fits under the maximum.
        if (ItemVectorMaxSize(vector) - size < 1u)
            ItemVectorThrowTooLong();
        uint capacity = ItemVectorCapacity(vector);
        // Grows by half unless that would pass the maximum; then 0 is picked and the next check
        // raises it. For example, capacity 4 becomes 6, while capacity 1 gives 1 and capacity 0
        // gives 0, and both are raised to size + 1.
        capacity = ItemVectorMaxSize(vector) - capacity / 2u < capacity ? 0u : capacity + capacity / 2u;
        if (capacity < size + 1u)
            capacity = size + 1u;
        MsSccPrjItem* first = ItemAllocatorAllocate(allocator, capacity);
        MsSccPrjItem* last = ItemVectorMove(vector, (MsSccPrjItem*)*(int*)((byte*)vector + 12), (MsSccPrjItem*)*(int*)((byte*)vector + 16), first);
        ItemAllocatorConstructItem(allocator, last, item);
        // A vector that never had a block has a null first and skips the free. The old block is
        // freed before the fields below change, while they still describe it.
        if (*(int*)((byte*)vector + 12) != 0)
        {
            ItemVectorDestroyRange(vector, (MsSccPrjItem*)*(int*)((byte*)vector + 12), (MsSccPrjItem*)*(int*)((byte*)vector + 16));
            ItemAllocatorDeallocate(allocator, (MsSccPrjItem*)*(int*)((byte*)vector + 12), ItemVectorCapacity(vector));
        }

        *(int*)((byte*)vector + 12) = (int)first;
        *(int*)((byte*)vector + 16) = (int)last + 84;
        *(int*)((byte*)vector + 20) = (int)first + (int)capacity * 84;
    }

    internal static void ItemVectorThrowTooLong()
    {
        throw new ArgumentOutOfRangeException(null, "vector<T> too long");
    }

    internal static void CharVectorThrowTooLong()
    {
        throw new ArgumentOutOfRangeException(null, "vector<T> too long");
    }

    internal static unsafe void FillItemsUninitialized(MsSccPrjItem* first, uint count, MsSccPrjItem* value, std.ey* allocator)
    {
        // Each pass constructs one copy of value and steps 84 bytes. A count of zero constructs
        // nothing.
        for (; count > 0u; count--, first = (MsSccPrjItem*)((byte*)first + 84))
            ItemAllocatorConstructItem(allocator, first, value);
    }

    internal static unsafe void DestroyItemRange(MsSccPrjItem* first, MsSccPrjItem* last, std.ey* allocator)
    {
        // Forwards to the overload chosen by the category that ItemPtrCategory gives for the two
        // pointers.
        DestroyItemRange(first, last, allocator, ItemPtrCategory(&first, &last));
    }

    internal static unsafe MsSccPrjItem* AllocateItems(uint count, MsSccPrjItem* type)
    {
        // Raw bytes only, count times 84, so six items take 504. The items are constructed in them
        // later.
        return (MsSccPrjItem*)@new(count * 84u);
    }

    internal static unsafe std._Aux_cont* AllocateAux(uint count, std._Aux_cont* type)
    {
        // Each aux object takes 4 bytes.
        return (std._Aux_cont*)@new(count * 4u);
    }

    internal static unsafe MsSccPrjItem* MoveItemsUninitialized(MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* destination, std.ey* allocator)
    {
        return MoveItemsUninitialized(first, last, destination, allocator, ItemMoveCategory(&first), new std._Range_checked_iterator_tag());
    }

    internal static unsafe MsSccPrjItem* CopyItemsUninitialized(MsSccPrjItem* first, MsSccPrjItem* last, MsSccPrjItem* destination, std.ey* allocator)
    {
        // Returns one past the last item constructed, which is destination itself when the range
        // is empty.
        for (; first != last; first = (MsSccPrjItem*)((byte*)first + 84), destination = (MsSccPrjItem*)((byte*)destination + 84))
            ItemAllocatorConstructItem(allocator, destination, first);
        return destination;
    }

    /// <summary>
    /// Copy-constructs an item in place: its three strings at 0, 28 and 56.
    /// </summary>
    internal static unsafe void ConstructItem(MsSccPrjItem* pointer, MsSccPrjItem* value)
    {
        // The two-argument new places the 84-byte item at pointer. Each string is then
        // copy-constructed from the same offset in value.
        MsSccPrjItem* item = (MsSccPrjItem*)@new(84u, pointer);
        StringConstruct((std.ae*)item, (std.ae*)value);
        StringConstruct((std.ae*)((byte*)item + 28), (std.ae*)((byte*)value + 28));
        StringConstruct((std.ae*)((byte*)item + 56), (std.ae*)((byte*)value + 56));
    }

    internal static unsafe MsSccPrjItem* MsSccPrjItemConstruct(MsSccPrjItem* item)
    {
        // All three strings start empty. Callers fill them afterwards, as Example does with the
        // one at +56.
        StringConstruct((std.ae*)item);
        StringConstruct((std.ae*)((byte*)item + 28));
        StringConstruct((std.ae*)((byte*)item + 56));
        return item;
    }

    internal static unsafe void MsSccPrjItemDestroy(MsSccPrjItem* item)
    {
        // Destroyed in the reverse order of construction, starting with +56.
        StringDestroy((std.ae*)((byte*)item + 56));
        StringDestroy((std.ae*)((byte*)item + 28));
        StringDestroy((std.ae*)item);
    }

    /// <summary>
    /// An iterator's container, through the aux at +0; null when it has none.
    /// </summary>
    internal static unsafe std._Container_base_aux* IteratorBaseAuxGetContainer(std._Iterator_base_aux* iterator)
    {
        if (*(int*)iterator == 0)
            return null;
        return AuxContGetContainer((std._Aux_cont*)*(int*)iterator);
    }

    /// <summary>
    /// The char vector's constructor, in the form of the item vector's: count copies of value.
    /// </summary>
    internal static unsafe std.fo* CharVectorConstruct(std.fo* vector, uint count, sbyte value)
    {
        AuxAllocatorFromChars((std.ff*)((byte*)vector + 4), (std.az*)((byte*)vector + 8));
        std._Aux_cont* aux = AuxAllocatorAllocate((std.ff*)((byte*)vector + 4), 1u);
        *(int*)vector = (int)AuxContConstruct(aux, (std._Container_base_aux*)vector);
        // Last is set to the end of the filled range only when CharVectorBuy reports success.
        if (CharVectorBuy(vector, count))
            *(int*)((byte*)vector + 16) = (int)CharVectorFill(vector, (sbyte*)*(int*)((byte*)vector + 12), count, &value);
        return vector;
    }

    internal static unsafe void CharVectorDestroy(std.fo* vector)
    {
        CharVectorTidy(vector);
        CharVectorValueDestroy((std.fp*)vector);
    }

    internal static unsafe void CharContainerBaseDestroy(std.fr* value)
    {
        // Returns the one aux object the constructor allocated; the count of 1 matches that
        // allocation.
        AuxAllocatorDeallocate((std.ff*)((byte*)value + 4), (std._Aux_cont*)*(int*)value, 1u);
    }

    internal static unsafe void DestroyCharRange(sbyte* first, sbyte* last, std.az* allocator)
    {
        DestroyCharRange(first, last, allocator, CharPtrCategory(&first, &last));
    }

    internal static unsafe void FillCharsUninitialized(sbyte* first, uint count, sbyte* value, std.az* allocator)
    {
        // Only a start pointer exists here, so first supplies both category arguments.
        FillCharsUninitialized(first, count, value, allocator, CharPtrCategory(&first, &first), new std._Range_checked_iterator_tag());
    }

    internal static unsafe void FillChars(sbyte* first, uint count, sbyte* value)
    {
        FillChars(first, count, value, new std._Range_checked_iterator_tag());
    }
}
