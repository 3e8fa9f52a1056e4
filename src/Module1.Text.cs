internal partial class Module1
{
    /// <summary>
    /// Converts count ANSI bytes, embedded terminators included, to a CLR string.
    /// </summary>
    internal static unsafe string MarshalChars(sbyte* text, uint count)
    {
        uint size = GetWideCharBufferSize(text, count);
        std.du buffer;
        WideAutoPtrConstruct(&buffer, (char*)@new(size * 2u));
        try
        {
            ConvertToWideChar(WideAutoPtrGet(&buffer), size, text, count);
            return new string(WideAutoPtrGet(&buffer), 0, (int)(size - 1u));
        }
        finally
        {
            WideAutoPtrDestroy(&buffer);
        }
    }
}
