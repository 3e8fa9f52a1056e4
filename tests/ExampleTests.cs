using System.Diagnostics;
using System.IO;
using Xunit;

public unsafe class ExampleTests
{
    [Fact]
    public void TheExampleWaitsForItsNamedMutexHeldElsewhereAndKeepsItsItems()
    {
        Zz.Mutex* mutex = Module1.MutexConstruct((Zz.Mutex*)Module1.@new((uint)sizeof(Zz.Mutex)));
        std.ae* name = Native.NewString("Example.Output");
        Module1.MutexCreate(mutex, name);
        Native.DeleteString(name);
        Assert.True(Module1.MutexLock(mutex, 0u));
        string path = Path.GetTempFileName();
        string example = Path.Combine(Path.GetDirectoryName(typeof(ExampleTests).Assembly.Location), "Example.exe");
        // A script runs it with its output in a file, and writes there after it.
        Process process = Process.Start(new ProcessStartInfo("sh", $"-c \"exec > '{path}'; mono '{example}' one two one; echo next\"") { UseShellExecute = false });
        try
        {
            Assert.False(process.WaitForExit(1000));
        }
        finally
        {
            Module1.MutexDestroy(mutex);
            Module1.delete(mutex);
        }

        process.WaitForExit();
        Assert.Equal("count: 2\none\ntwo\nnext\n", File.ReadAllText(path));
        File.Delete(path);
    }
}
