using System.Threading;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

static class TestSetup
{
    // Runs once when the tests load. The program keeps threads of the pool busy for good (the log
    // dispatcher, ports' receivers, the stand-in servers), and the tests start many of them in
    // one process: enough pool threads keep the next ones from waiting for the pool to grow.
    // The logging system is created here, outside xunit's synchronization context, which would
    // otherwise wait for its dispatcher to end.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        ThreadPool.SetMinThreads(256, 256);
        LorbeTec.LogSystem.CreateLogSystem();
    }
}
