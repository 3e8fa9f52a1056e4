/*
 * Checks the module's named mutexes, the mutex and critical-section lockers and the
 * performance-counter timer. Exclusion is judged from another thread: LockedElsewhere opens a
 * mutex by the same name on a new thread and tries it for 50 ms. Its answer therefore says whether
 * the test thread's hold keeps others out. Each mutex is built with Module1.@new and
 * MutexConstruct and is freed with DeleteMutex, which closes it before freeing it.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public unsafe class SyncTests
{
    private static Zz.Mutex* NewMutex(string name)
    {
        Zz.Mutex* mutex = Module1.MutexConstruct((Zz.Mutex*)Module1.@new((uint)sizeof(Zz.Mutex)));
        std.ae* text = Native.NewString(name);
        Assert.True(Module1.MutexCreate(mutex, text));
        Native.DeleteString(text);
        return mutex;
    }

    private static void DeleteMutex(Zz.Mutex* mutex)
    {
        Module1.MutexDestroy(mutex);
        Module1.delete(mutex);
    }

    private static bool LockedElsewhere(string name)
    {
        bool locked = false;
        var thread = new Thread(() =>
        {
            Zz.Mutex* mutex = NewMutex(name);
            locked = Module1.MutexLock(mutex, 50u);
            DeleteMutex(mutex);
        });
        thread.Start();
        thread.Join();
        return locked;
    }

    [Fact]
    public void ALockerKeepsANamedMutexFromOtherThreads()
    {
        Zz.Mutex* mutex = NewMutex("SyncTests.Locker");
        Zz.MutexLocker* locker = (Zz.MutexLocker*)Module1.@new((uint)sizeof(Zz.MutexLocker));
        // A timeout of 0 still takes a free mutex at once.
        Module1.MutexLockerConstruct(locker, mutex, 0u);
        Assert.True(Module1.MutexLockerIsLocked(locker));
        Assert.False(LockedElsewhere("SyncTests.Locker"));
        Module1.MutexLockerDestroy(locker);
        Assert.True(LockedElsewhere("SyncTests.Locker"));
        // The locker's destroy already unlocked it, so a second unlock fails.
        Assert.False(Module1.MutexUnlock(mutex));
        Module1.delete(locker);
        DeleteMutex(mutex);
        // An empty name is no name: each such mutex is its own.
        Zz.Mutex* unnamed = NewMutex("");
        Assert.True(Module1.MutexLock(unnamed, 0u));
        Assert.True(LockedElsewhere(""));
        DeleteMutex(unnamed);
    }

    [Fact]
    public void TheExampleWaitsForItsNamedMutexHeldElsewhereAndKeepsItsItems()
    {
        Zz.Mutex* mutex = NewMutex("Example.Output");
        // While held here, the name blocks the example at its own lock, which waits with a timeout
        // of uint.MaxValue.
        Assert.True(Module1.MutexLock(mutex, 0u));
        string path = Path.GetTempFileName();
        string example = Path.Combine(Path.GetDirectoryName(typeof(SyncTests).Assembly.Location), "Example.exe");
        // A script runs it with its output in a file, and writes there after it.
        Process process = Process.Start(new ProcessStartInfo("sh", $"-c \"exec > '{path}'; mono '{example}' one two one; echo next\"") { UseShellExecute = false });
        try
        {
            // Still running after a second means the example is waiting. Releasing the mutex in
            // finally lets it finish even when this assert fails.
            Assert.False(process.WaitForExit(1000));
        }
        finally
        {
            DeleteMutex(mutex);
        }

        process.WaitForExit();
        // Three arguments with one repeated give two items, and the count line comes first. "next"
        // lands after the items because the example moves standard output's offset to its end.
        Assert.Equal("count: 2\none\ntwo\nnext\n", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void CopiesOfAMutexHaveTheirOwnHandles()
    {
        Zz.Mutex* first = NewMutex("SyncTests.Copies");
        Zz.Mutex* second = Module1.MutexConstruct((Zz.Mutex*)Module1.@new((uint)sizeof(Zz.Mutex)));
        Zz.Mutex* third = Module1.MutexConstruct((Zz.Mutex*)Module1.@new((uint)sizeof(Zz.Mutex)));
        // Assigning copies the name but opens a handle of its own, and third attaches to first's
        // handle. Both second and third still lock after first is closed.
        Module1.MutexAssign(second, first);
        Assert.True(Module1.MutexAttach(third, Module1.MutexHandle(first)));
        Assert.True(Module1.MutexHandle(second) != Module1.MutexHandle(first));
        Assert.Equal("SyncTests.Copies", Module1.ToClrString(Module1.MutexName(second)));
        Module1.MutexClose(first);
        Assert.False(Module1.MutexIsValid(first));
        Assert.False(Module1.MutexLock(first, 0u));
        Assert.True(Module1.MutexLock(second, 0u));
        Assert.False(LockedElsewhere("SyncTests.Copies"));
        Assert.True(Module1.MutexUnlock(second));
        Assert.True(Module1.MutexLock(third, 0u));
        Assert.True(Module1.MutexUnlock(third));
        std.ae* name = Native.NewString("SyncTests.Copies");
        // A closed mutex can be created again under the same name.
        Assert.True(Module1.MutexCreate(first, name));
        Native.DeleteString(name);
        DeleteMutex(first);
        DeleteMutex(second);
        DeleteMutex(third);
    }

    [Fact]
    public void ACriticalSectionLockerKeepsOtherThreadsOut()
    {
        Zz.CriticalSection* section = Module1.CriticalSectionConstruct((Zz.CriticalSection*)Module1.@new((uint)sizeof(Zz.CriticalSection)));
        Zz.CriticalSectionLocker locker;
        Module1.CriticalSectionLockerConstruct(&locker, section);
        bool entered = false;
        var thread = new Thread(() =>
        {
            Zz.CriticalSectionLocker inner;
            Module1.CriticalSectionLockerConstruct(&inner, section);
            entered = true;
            Module1.CriticalSectionLockerDestroy(&inner);
        });
        thread.Start();
        // The sleep gives the thread time to reach its locker, and entered stays false while the
        // outer locker holds the section.
        Thread.Sleep(50);
        Assert.False(entered);
        Module1.CriticalSectionLockerDestroy(&locker);
        thread.Join();
        Assert.True(entered);
        Module1.CriticalSectionDestroy(section);
        Module1.delete(section);
    }

    [Fact]
    public void TheTimerMeasuresMilliseconds()
    {
        Zz.QpfTimer timer;
        Module1.QpfTimerConstruct(&timer);
        double start = Module1.QpfTimerNow(&timer);
        Module1.QpfTimerSleep(&timer, 20d);
        Assert.True(Module1.QpfTimerNow(&timer) - start >= 20d);
        Assert.Equal(1e-6, Module1.QpfTimerResolution(&timer), 12);
        *((byte*)&timer + 8) = 0;
        Assert.Equal(0d, Module1.QpfTimerNow(&timer));
    }
}
