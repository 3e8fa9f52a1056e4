using System;
using System.Runtime.InteropServices;

// The host's part: builds a project item list from the arguments, one item each with the
// argument as its key, and writes the distinct items under a named mutex.
internal static class Example
{
    [DllImport("libc")]
    private static extern long lseek(int descriptor, long offset, int whence);

    private static unsafe std.ae* NewString(string value)
    {
        IntPtr text = Marshal.StringToHGlobalAnsi(value);
        std.ae* result = Module1.StringConstruct((std.ae*)Module1.@new((uint)sizeof(std.ae)), (sbyte*)text);
        Marshal.FreeHGlobal(text);
        return result;
    }

    private static unsafe void DeleteString(std.ae* text)
    {
        Module1.StringDestroy(text);
        Module1.delete(text);
    }

    private static unsafe int Main(string[] arguments)
    {
        MsSccPrj* project = Module1.MsSccPrjConstruct((MsSccPrj*)Module1.@new((uint)sizeof(MsSccPrj)));
        MsSccPrjItem item;
        foreach (string argument in arguments)
        {
            Module1.MsSccPrjItemConstruct(&item);
            std.ae* key = NewString(argument);
            Module1.StringAssign((std.ae*)((byte*)&item + 56), key);
            DeleteString(key);
            Module1.MsSccPrjAddItem(project, &item);
            Module1.MsSccPrjItemDelete(&item, 0u);
        }

        // The count goes first: standard output may be a file, which the file stream below appends to.
        uint count = Module1.ItemVectorSize(Module1.MsSccPrjItems(project));
        std.ae* total = NewString("count: " + count);
        Module1.LogWriteLineT(total);

        Zz.Mutex* mutex = Module1.MutexConstruct((Zz.Mutex*)Module1.@new((uint)sizeof(Zz.Mutex)));
        std.ae* name = NewString("Example.Output");
        Module1.MutexCreate(mutex, name);
        Zz.MutexLocker locker;
        Module1.MutexLockerConstruct(&locker, mutex, uint.MaxValue);

        // out | app: standard output, written at its end.
        std.filebuf* file = Module1.FileBufConstruct((std.filebuf*)Module1.@new((uint)sizeof(std.filebuf)));
        std.ae* fileName = NewString("/dev/stdout");
        Module1.FileBufOpen(file, Module1.StringCStr(fileName), 0x2 | 0x8, 0x40, 0);
        std.ostream* stream = Module1.OStreamConstruct((std.ostream*)Module1.@new((uint)sizeof(std.ostream)), (std.streambuf*)file);
        std.ae* format = NewString("%s\n");
        for (uint index = 0u; index < count; index++)
        {
            CharBuf buffer;
            Module1.CharBufConstruct(&buffer, format);
            sbyte* next = Module1.outToFirstMarker(stream, Module1.CharBufGet(&buffer));
            Module1.OStreamWriteCStr(stream, Module1.StringCStr((std.ae*)((byte*)Module1.ItemVectorAt(Module1.MsSccPrjItems(project), index) + 56)));
            Module1.outRemaining(stream, next + 1);
            Module1.CharBufDestroy(&buffer);
        }

        Module1.OStreamFlush(stream);
        // Standard output's own offset stays before what the stream appended: when it is a file, a
        // later writer sharing it would write over the items, so it moves to the end (2, SEEK_END).
        lseek(1, 0, 2);
        // A stream that went bad lost items: the run failed.
        int status = Module1.IosGood((std.ios_base*)stream) ? 0 : 1;

        DeleteString(total);
        DeleteString(format);
        DeleteString(fileName);
        DeleteString(name);
        Module1.delete(stream);
        Module1.FileBufDestroy(file);
        Module1.delete(file);
        Module1.MutexLockerDestroy(&locker);
        Module1.MutexDestroy(mutex);
        Module1.delete(mutex);
        Module1.MsSccPrjDestroy(project);
        Module1.delete(project);
        return status;
    }
}
