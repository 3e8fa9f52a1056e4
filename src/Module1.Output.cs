using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    [DllImport("win32", EntryPoint = "FileBufConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.filebuf* FileBufConstruct(std.filebuf* file);

    [DllImport("win32", EntryPoint = "OStreamConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.ostream* OStreamConstruct(std.ostream* stream, std.streambuf* buffer);

    /// <summary>
    /// Inserts a C string as operator&lt;&lt; does: padded to the stream's width with its fill, on the
    /// left unless the adjust field (0x1C0) says left (0x40). A buffer that takes less than it is
    /// given sets badbit (4). A stream that is not good gets nothing.
    /// </summary>
    internal static unsafe std.ostream* OStreamWriteCStr(std.ostream* @out, sbyte* text)
    {
        std.ios* ios = (std.ios*)@out;
        if (!IosGood((std.ios_base*)ios))
            return @out;
        int length = (int)CharTraitsLength(text);
        int padding = IosWidth((std.ios_base*)ios) <= length ? 0 : IosWidth((std.ios_base*)ios) - length;
        int state = 0;
        std.streambuf* buffer = IosRdbuf(ios);
        if ((IosFlags((std.ios_base*)ios) & 0x1C0) != 0x40)
        {
            for (; state == 0 && padding > 0; padding--)
            {
                if (StreamBufPutC(buffer, IosFill(ios)) == EndOfFile())
                    state = 4;
            }
        }

        if (state == 0 && StreamBufPutN(buffer, text, length) != length)
            state = 4;
        for (; state == 0 && padding > 0; padding--)
        {
            if (StreamBufPutC(buffer, IosFill(ios)) == EndOfFile())
                state = 4;
        }

        IosWidth((std.ios_base*)ios, 0);
        if (state != 0)
            IosClear(ios, state, false);
        return @out;
    }

    internal static unsafe void LogWrite(std.ae* text)
    {
        Console.Write(ToClrString(text));
    }

    internal static unsafe void LogWriteLine(std.ae* text)
    {
        Console.WriteLine(ToClrString(text));
    }
}
