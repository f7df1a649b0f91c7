using System;
using Xunit.Runner.InProc.SystemConsole;

namespace EdTrainer.Tests
{
    static class Program
    {
        // Mono падает при завершении после раннера xunit: код возврата отдается сразу
        [STAThread]
        static int Main(string[] args)
        {
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Console.Out.Flush();
            Environment.Exit(result);
            return result;
        }
    }
}
