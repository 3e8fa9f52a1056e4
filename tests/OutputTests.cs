/*
 * Drives formatted output through a real file: a filebuf opened in out mode on a temporary file,
 * under an ostream, written with the marker-splitting calls, then flushed, freed and read back.
 * WriteFormatted does for one argument what a host does. It writes the text up to the marker, then
 * the argument with a fill, an alignment and a width of 5, then the rest after the conversion
 * character.
 */
using System;
using System.IO;
using Xunit;

public unsafe class OutputTests
{
    private const int Out = 0x2;
    private const int Left = 0x40;
    private const int AdjustField = 0x1C0;

    /// <summary>
    /// Returns the stream and, through file, its buffer. Both must go to Close, which flushes
    /// before freeing, or the file may lack what was written.
    /// </summary>
    private static std.ostream* OpenStream(out string path, std.filebuf** file)
    {
        path = Path.GetTempFileName();
        *file = Module1.FileBufConstruct((std.filebuf*)Module1.@new((uint)sizeof(std.filebuf)));
        std.ae* name = Native.NewString(path);
        Assert.True(Module1.FileBufOpen(*file, Module1.StringCStr(name), Out, 0x40, 0) != null);
        Native.DeleteString(name);
        return Module1.OStreamConstruct((std.ostream*)Module1.@new((uint)sizeof(std.ostream)), (std.streambuf*)*file);
    }

    private static void Close(std.ostream* stream, std.filebuf* file)
    {
        Module1.OStreamFlush(stream);
        Module1.delete(stream);
        Module1.FileBufDestroy(file);
        Module1.delete(file);
    }

    private static string CloseAndRead(std.ostream* stream, std.filebuf* file, string path)
    {
        Close(stream, file);
        string text = File.ReadAllText(path);
        File.Delete(path);
        return text;
    }

    /// <summary>
    /// Writes the format with one argument at its marker, as a host does.
    /// </summary>
    private static void WriteFormatted(std.ostream* stream, std.ae* format, sbyte* escape, int addFlags, string argument)
    {
        CharBuf buffer;
        Module1.CharBufConstruct(&buffer, format);
        // Writes the text before the first marker and returns a pointer to the character after it,
        // so next + 1 below skips the conversion character; for "%s" it returns the start plus
        // one.
        sbyte* next = Module1.outToFirstMarker(stream, Module1.CharBufGet(&buffer));
        sbyte fill = 0;
        Module1.changeEscFillChar(&fill, escape);
        Module1.IosFill((std.ios*)stream, fill);
        int flags = Module1.IosFlags((std.ios_base*)stream);
        // Only the adjust field changes, so Left or 0 replaces any earlier alignment while the
        // other flags stay.
        Module1.setFlags(&flags, addFlags, AdjustField);
        Module1.IosFlags((std.ios_base*)stream, flags);
        Module1.IosWidth((std.ios_base*)stream, 5);
        std.ae* text = Native.NewString(argument);
        Module1.OStreamWriteCStr(stream, Module1.StringCStr(text));
        Native.DeleteString(text);
        Module1.outRemaining(stream, next + 1);
        Module1.CharBufDestroy(&buffer);
    }

    [Fact]
    public void FormattedOutputReachesTheFilePadded()
    {
        std.filebuf* file;
        std.ostream* stream = OpenStream(out string path, &file);
        std.ae* format = Native.NewString("a%%b%d tail\n");
        std.ae* escape = Native.NewString("\\*");
        // With width 5 and the two-character "42", three fill characters pad it: before it here,
        // and after it with Left below. "%%" comes out as one percent sign.
        WriteFormatted(stream, format, Module1.StringCStr(escape), 0, "42");
        WriteFormatted(stream, format, Module1.StringCStr(escape), Left, "42");
        // Each insertion resets the width to 0, so a later insertion is unpadded unless the width
        // is set again.
        Assert.Equal(0, Module1.IosWidth((std.ios_base*)stream));
        Native.DeleteString(format);
        Native.DeleteString(escape);
        Assert.Equal("a%b***42 tail\na%b42*** tail\n", CloseAndRead(stream, file, path));
    }

    [Fact]
    public void MarkersAtTheEdgesOfASegment()
    {
        std.filebuf* file;
        std.ostream* stream = OpenStream(out string path, &file);
        std.ae* leading = Native.NewString("%s");
        std.ae* trailing = Native.NewString("50%");
        CharBuf buffer;
        Module1.CharBufConstruct(&buffer, leading);
        Assert.True(Module1.outToFirstMarker(stream, Module1.CharBufGet(&buffer)) == Module1.CharBufGet(&buffer) + 1);
        Module1.CharBufDestroy(&buffer);
        Module1.CharBufConstruct(&buffer, trailing);
        // A marker at the very end has no conversion character after it: outToFirstMarker returns
        // null and writes the whole segment, percent sign included.
        Assert.True(Module1.outToFirstMarker(stream, Module1.CharBufGet(&buffer)) == null);
        Module1.CharBufDestroy(&buffer);
        Native.DeleteString(leading);
        Native.DeleteString(trailing);
        Assert.Equal("50%", CloseAndRead(stream, file, path));
    }

    [Fact]
    public void FlagAndFillRules()
    {
        int flags = 0x7;
        // setFlags clears the mask bits, then sets the added ones: 0x7 with mask 0x3 and 0x2 added
        // gives 0x4 | 0x2 = 0x6.
        Module1.setFlags(&flags, 0x2, 0x3);
        Assert.Equal(0x6, flags);
        sbyte fill = 0;
        std.ae* escape = Native.NewString("\\");
        // With a lone backslash the fill becomes the backslash itself, and the returned position
        // is the string's start.
        sbyte* position = Module1.changeEscFillChar(&fill, Module1.StringCStr(escape));
        Assert.Equal((sbyte)'\\', fill);
        Assert.True(position == Module1.StringCStr(escape));
        Native.DeleteString(escape);
    }

    [Fact]
    public void AStreamWhoseBufferTakesNothingGoesBad()
    {
        // This filebuf is never opened, so its puts fail. With width 9 and the four-character
        // "lost", the first of the five right-side padding characters already fails and sets
        // badbit.
        std.filebuf* file = Module1.FileBufConstruct((std.filebuf*)Module1.@new((uint)sizeof(std.filebuf)));
        std.ostream* stream = Module1.OStreamConstruct((std.ostream*)Module1.@new((uint)sizeof(std.ostream)), (std.streambuf*)file);
        std.ae* text = Native.NewString("lost");
        Module1.IosWidth((std.ios_base*)stream, 9);
        Module1.OStreamWriteCStr(stream, Module1.StringCStr(text));
        Assert.False(Module1.IosGood((std.ios_base*)stream));
        Native.DeleteString(text);
        Close(stream, file);
    }

    [Fact]
    public void TheLogWritesToStandardOutput()
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // LogWriteT and LogWriteLineT go through Console.Out, so swapping it captures their text.
        // It is put back before the asserts so a failure does not leave it replaced.
        Console.SetOut(output);
        std.ae* first = Native.NewString("one ");
        std.ae* second = Native.NewString("two");
        Module1.LogWriteT(first);
        Module1.LogWriteLineT(second);
        Console.SetOut(console);
        Native.DeleteString(first);
        Native.DeleteString(second);
        Assert.Equal("one two" + Environment.NewLine, output.ToString());
    }
}
