using System;

// Does the host application's part: loading the module runs its start; then the host reads what
// the start set up.
internal static class Program
{
    private static int Main()
    {
        Console.WriteLine("Marvel module loaded");
        Console.WriteLine("  domain initialised:     {0}", Module1.domainInitialized);
        Console.WriteLine("  native start:           {0}", Module1.initializedNative);
        Console.WriteLine("  per-process start:      {0}", Module1.initializedPerProcess);
        Console.WriteLine("  per-appdomain start:    {0}", Module1.initializedPerAppDomain);
        Console.WriteLine("  process exit list size: {0}", Module1.fu);
        Console.WriteLine("  domain exit list size:  {0}", Module1.__exit_list_size_app_domain);
        Console.WriteLine("  runtime lock created:   {0}", Module1.IsLockCreated());
        return Module1.domainInitialized == 1 ? 0 : 1;
    }
}
