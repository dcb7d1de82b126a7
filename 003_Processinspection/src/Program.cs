using System;
using System.Diagnostics;

namespace Processinspection
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) return;
            int processId = Convert.ToInt32(args[0]);
            Process process = Process.GetProcessById(processId);
            // Without this, Exited never fires.
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(Process_Exited);
            process.WaitForExit();
            // Keeps Main alive long enough for the Exited handler to relaunch; that handler's
            // Environment.Exit ends this wait early.
            System.Threading.Thread.Sleep(10000);
        }
        private static void Process_Exited(object sender, EventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                Verb = "RunAs",
                FileName = AppDomain.CurrentDomain.BaseDirectory + @"syrotor.exe"
            };
            Process.Start(startInfo);
            Environment.Exit(0);
        }
    }
}
