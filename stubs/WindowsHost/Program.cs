// Stand-in for the Windows host of the agent. Mono has no "Memory" performance counter category
// and answers 0 for "Available MBytes", so the agent would never fetch a job. This program
// creates that category for its own process, keeps the counter at the machine's available
// memory (MemAvailable in /proc/meminfo), and runs the agent (LotusNotesAgent.exe beside it) in
// this process with the same arguments.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace WindowsHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (!PerformanceCounterCategory.Exists("Memory"))
            {
                PerformanceCounterCategory.Create("Memory", "Memory of the machine", PerformanceCounterCategoryType.SingleInstance, "Available MBytes", "Available physical memory in megabytes");
            }
            PerformanceCounter availableMBytes = new PerformanceCounter("Memory", "Available MBytes", false);
            availableMBytes.RawValue = ReadAvailableMBytes();
            using (new Timer(_ => availableMBytes.RawValue = ReadAvailableMBytes(), null, 10000, 10000))
            {
                return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LotusNotesAgent.exe"), args);
            }
        }

        private static long ReadAvailableMBytes()
        {
            string line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:"));
            return long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
        }
    }
}
