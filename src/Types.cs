/*
 * Gives each native type a byte size and nothing more. That way sizeof sizes the blocks taken from
 * Module1.@new and the locals that callers declare, and members are reached by casting the pointer
 * and adding byte offsets. A size must therefore cover the largest offset any caller uses, and a
 * type that embeds another moves its later members whenever the embedded size changes.
 */
using System.Runtime.InteropServices;

// The module's native types, laid out as the 32-bit provider laid them out: the code reaches their
// parts through offsets, so they have a size and no fields. Tags, allocators and the types of
// imports nothing calls are empty.

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct g { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct dx { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CharBuf { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SccContext { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct MsSccPrj { }

/// <summary>
/// The key string sits at +56. Example writes each argument there and reads it back when printing,
/// and 56 + 28 for the string ends at exactly 84, so this size must stay in step with the string's.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct MsSccPrjItem { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct Data_t { }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _variant_t { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _LARGE_INTEGER { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { }

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal struct _iobuf { }

internal struct _s__ThrowInfo { }

internal struct _WIN32_FIND_DATAA { }

internal struct _SECURITY_ATTRIBUTES { }

internal struct HINSTANCE__ { }

internal struct _EXCEPTION_POINTERS { }

namespace d
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport { }

    internal static class Progress
    {
        internal enum State
        {
            NotStarted,
            Started,
            Completed
        }
    }

    internal class ThisModule { }
}

namespace msclr
{
    /// <summary>
    /// One pointer's worth of storage holding a single HgScc. Resetting it to a different object
    /// disposes the old one, resetting it to the same object does nothing, and resetting it to null
    /// disposes what it held.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct auto_handle { }

    internal static class _detail_class
    {
        /// <summary>
        /// AutoHandleToSafeBool answers with one of these two references, so a holder reads as true
        /// exactly when the result is not null; callers compare by reference, not by text.
        /// </summary>
        internal static readonly string _safe_true = "_safe_true";
        internal static readonly string _safe_false = null;
    }
}

namespace Zz
{
    /// <summary>
    /// The name string fills +0 to +28 and MutexConstruct zeroes the int at +28; MutexDestroy
    /// closes the mutex before destroying the name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct Mutex { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct MutexLocker { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct CriticalSection { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CriticalSectionLocker { }

    /// <summary>
    /// Start count at +0 (8 bytes), validity byte at +8, counts per second as a double at +16, and
    /// 16 + 8 = 24. With 1000 counts per second, 500 counts elapsed give 500 / 1000 * 1000 = 500
    /// ms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct QpfTimer { }
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct ae { }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct dh { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct ew { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct fo { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct fd { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ev { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct fn { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct fs { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct fg { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct fh { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ft { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct fu { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct fb { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct fe { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct fp { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct fr { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Aux_cont { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Container_base_aux { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Iterator_base_aux { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Fac_node { }

    internal struct locale
    {
        /// <summary>
        /// Unload reads a count as an int at +4: a facet at 2 drops to 1 and is kept, and one at 1
        /// is deleted.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct facet { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct logic_error { }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct runtime_error { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct du { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct dv { }

    // The stream types are the stand-in's: an ostream is its ios part (state, flags, width,
    // precision, fill, buffer), and a file buffer holds its C file.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct ostream
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct sentry { }
    }

    /// <summary>
    /// Same 32 bytes as ostream, so an ostream pointer cast to ios or ios_base reads the same
    /// state, flags, width and fill; OStreamWriteCStr depends on that.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct ios { }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct ios_base { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct streambuf { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct filebuf { }

    internal struct ey { }

    internal struct ff { }

    internal struct az { }

    internal struct bb { }

    internal struct ek { }

    internal struct dg { }

    internal struct exception { }

    internal struct _Nonscalar_ptr_iterator_tag { }

    internal struct _Scalar_ptr_iterator_tag { }

    internal struct _Range_checked_iterator_tag { }

    internal struct _Unchanged_checked_iterator_base_type_tag { }

    internal struct _Undefined_move_tag { }

    internal struct random_access_iterator_tag { }

    internal struct forward_iterator_tag { }
}
