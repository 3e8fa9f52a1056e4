internal partial class Module1
{
    internal static unsafe Zz.Mutex* MutexConstruct(Zz.Mutex* mutex)
    {
        StringConstruct((std.ae*)mutex);
        *(int*)((byte*)mutex + 28) = 0;
        return mutex;
    }

    internal static unsafe void MutexDestroy(Zz.Mutex* mutex)
    {
        MutexClose(mutex);
        StringDestroy((std.ae*)mutex);
    }

    /// <summary>
    /// Keeps the start count at +0 and the counts per second at +16; the timer is valid (+8) when
    /// the frequency could be read.
    /// </summary>
    internal static unsafe Zz.QpfTimer* QpfTimerConstruct(Zz.QpfTimer* timer)
    {
        _LARGE_INTEGER frequency;
        *((byte*)timer + 8) = (byte)(QueryPerformanceFrequency(&frequency) != 0 ? 1 : 0);
        *(double*)((byte*)timer + 16) = *(long*)&frequency;
        QueryPerformanceCounter((_LARGE_INTEGER*)timer);
        return timer;
    }

    /// <summary>
    /// Milliseconds since the start count.
    /// </summary>
    internal static unsafe double QpfTimerElapsed(Zz.QpfTimer* timer)
    {
        _LARGE_INTEGER now;
        QueryPerformanceCounter(&now);
        return (*(long*)&now - *(long*)timer) / *(double*)((byte*)timer + 16) * 1000d;
    }
}
