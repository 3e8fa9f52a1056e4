using System.Text;

// What the tests build as the provider's C++ did: module objects from the module's allocator.
internal static unsafe class Native
{
    internal static std.ae* NewString(string value)
    {
        byte[] text = Encoding.GetEncoding(28591).GetBytes(value);
        fixed (byte* bytes = text)
            return Module1.StringConstruct((std.ae*)Module1.@new((uint)sizeof(std.ae)), (sbyte*)bytes, (uint)text.Length);
    }

    internal static void DeleteString(std.ae* text)
    {
        Module1.StringDestroy(text);
        Module1.delete(text);
    }

    /// <summary>
    /// Starts the module again after a test unloaded it, as a new load in the same process does.
    /// </summary>
    internal static void Restart()
    {
        Module1.ResetExitInvoked();
        d.LanguageSupport languageSupport;
        Module1.ConstructLanguageSupport(&languageSupport);
        Module1.InitializeModule(&languageSupport);
        Module1.DestroyLanguageSupport(&languageSupport);
    }
}
