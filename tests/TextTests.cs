/*
 * Exercises Module1's native string, error, HRESULT, _bstr_t and _variant_t helpers against blocks
 * from Native.NewString, Module1.@new or the stack, reading fields at raw byte offsets. The tests
 * free their native strings and heap blocks with the matching DeleteString or delete call.
 */
using System;
using Xunit;

public unsafe class TextTests
{
    [Fact]
    public void NativeStringsBecomeClrStringsWhole()
    {
        std.ae* text = Native.NewString("h\u00e9llo\0!");
        // The std string carries its length, so the embedded NUL and the trailing '!' survive both
        // conversions; the C-string path below stops at the first NUL.
        Assert.Equal("h\u00e9llo\0!", Module1.MarshalStdString(text));
        Assert.Equal("h\u00e9llo\0!", Module1.ToClrString(text));
        sbyte* cString = Module1.StringCStr(text);
        Assert.Equal("h\u00e9llo", Module1.MarshalCString(&cString));
        cString = null;
        // A null char pointer marshals to null, not to an empty string.
        Assert.Null(Module1.MarshalCString(&cString));
        Native.DeleteString(text);
    }

    [Fact]
    public void WideBuffersHoldTheTerminator()
    {
        std.ae* text = Native.NewString("hello");
        sbyte* bytes = Module1.StringCStr(text);
        // The size counts one slot for the terminator: 5 characters need 6, and an empty input
        // still needs 1.
        Assert.Equal(6u, Module1.GetWideCharBufferSize(bytes, 5u));
        Assert.Equal(1u, Module1.GetWideCharBufferSize(bytes, 0u));
        // A length of 0x80000000 is rejected as out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => Module1.GetWideCharBufferSize(bytes, 0x80000000u));
        char* wide = stackalloc char[6];
        // A 5-slot destination leaves no room for the terminator and is refused; 6 slots succeed,
        // and the written terminator lets new string(char*) stop after "hello".
        Assert.Throws<ArgumentException>(() => Module1.ConvertToWideChar(wide, 5u, bytes, 5u));
        Module1.ConvertToWideChar(wide, 6u, bytes, 5u);
        Assert.Equal("hello", new string(wide));
        Native.DeleteString(text);
    }

    [Fact]
    public void TheChecksumAddsWordsThenBytes()
    {
        std.ae* text = Native.NewString("abcdef");
        // The first four bytes a, b, c, d read as one little-endian word give 0x64636261; the
        // remaining e and f are then added as single bytes.
        Assert.Equal(0x64636261u + 'e' + 'f', Module1.StringChecksum(text));
        Native.DeleteString(text);
    }

    [Fact]
    public void ErrorsGiveTheirMessage()
    {
        byte* error = (byte*)Module1.@new((uint)sizeof(std.logic_error));
        std.ae* message = Native.NewString("boom");
        // The message string lives 12 bytes into the error block; it is constructed in place here
        // and destroyed before the block is freed.
        Module1.StringConstruct((std.ae*)(error + 12), message);
        Native.DeleteString(message);
        // Both what accessors return that same message, so both error types read it from the same
        // offset.
        Assert.Equal("boom", new string(Module1.LogicErrorWhat((std.logic_error*)error)));
        Assert.Equal("boom", new string(Module1.RuntimeErrorWhat((std.runtime_error*)error)));
        Module1.StringDestroy((std.ae*)(error + 12));
        Module1.delete(error);
    }

    [Fact]
    public void FailedHResultsThrowWithTheirCode()
    {
        const int Fail = unchecked((int)0x80004005);
        // A negative HRESULT throws an exception carrying that code, while the positive value 1
        // below passes without throwing.
        Assert.Equal(Fail, Assert.ThrowsAny<Exception>(() => Module1.CheckHResult(Fail)).HResult);
        Module1.CheckHResult(1);
    }

    [Fact]
    public void BstrCopiesShareTheirData()
    {
        // The _bstr_t is just a pointer to this data block, whose int at offset 8 starts at 1.
        byte* data = (byte*)Module1.@new((uint)sizeof(_bstr_t.Data_t));
        *(int*)(data + 8) = 1;
        _bstr_t source;
        _bstr_t copy;
        *(int*)&source = (int)data;
        Module1.BstrCopyConstruct(&copy, &source);
        // The copy points at the same block and raises that count to 2 rather than duplicating the
        // data.
        Assert.Equal((int)data, *(int*)&copy);
        Assert.Equal(2, *(int*)(data + 8));
        Module1.delete(data);
    }

    [Fact]
    public void VariantsCopyScalarsOnly()
    {
        _variant_t* source = stackalloc _variant_t[2];
        _variant_t* copy = source + 1;
        *(short*)source = 3;
        *(int*)((byte*)source + 8) = 42;
        // With tag 3, the 4-byte value at offset 8 is copied along with the tag.
        Module1.VariantCopyConstruct(copy, source);
        Assert.Equal(3, *(short*)copy);
        Assert.Equal(42, *(int*)((byte*)copy + 8));
        *(short*)source = 8;
        // With tag 8 the copy throws instead, and the exception's HResult is 0x80020008.
        Assert.Equal(unchecked((int)0x80020008), Assert.ThrowsAny<Exception>(() => Module1.VariantCopyConstruct(copy, source)).HResult);
    }
}
