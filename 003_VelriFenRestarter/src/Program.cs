/*
 * Waits for a process named "VelriFen Updater" to appear, waits for it to exit, then launches
 * "VelriFen ONAIR.exe" from this program's own folder. Main chains three steps that each return a
 * bool, and a later step runs only when the earlier one returned true. The message printed shows
 * where the chain stopped. Each step catches its own exceptions and reports only through its
 * return value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace VelriFen_Restarter
{
    class Program
    {
        static void Main(string[] args)
        {
            // The application is started from this helper's own folder, so it must sit beside
            // "VelriFen ONAIR.exe".
            string startupFile = Process.GetCurrentProcess().MainModule.FileName;
            string startupPath = Path.GetDirectoryName(startupFile);

            Console.WriteLine("Waiting for Updater...");
            if (WaitTilUpdater())
            {
                Console.WriteLine("Updater started.");
                Console.WriteLine("Waiting for Updater to finish...");
                // If the updater exits between the two lookups, no process is found here and this
                // still returns true, so the restart goes ahead.
                if (WaitForExitOnUpdater())
                {
                    Console.WriteLine("Updater finished.");
                    Console.WriteLine("Restarting VelriFen ONAIR...");
                    if (RestartApplication(startupPath))
                    {
                        Console.WriteLine("VelriFen ONAIR restarted.");
                    }
                    else
                    {
                        Console.WriteLine("VelriFen ONAIR could not be started!");
                    }
                }
                else
                {
                    Console.WriteLine("Updater didn't finish within 15 min.!");
                }
            }
            else
            {
                Console.WriteLine("Updater didn't start within 30 sec.!");
            }
        }

        /// <summary>
        /// wait up to max. 30 sec for the updater to start
        /// </summary>
        private static bool WaitTilUpdater()
        {
            bool processFound = false;
            try
            {
                // Up to 30 lookups with a one-second sleep after each miss, so about 30 seconds at
                // worst; a hit on the first try returns without sleeping.
                for (int i = 0; i < 30; i++)
                {
                    Process[] processList = Process.GetProcessesByName("VelriFen Updater");
                    if (processList != null && processList.Length > 0)
                    {
                        processFound = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch
            {
            }

            return processFound;
        }

        /// <summary>
        /// wait up to max. 15 min. for the updater to finish
        /// </summary>
        private static bool WaitForExitOnUpdater()
        {
            // Starts true so that an updater already gone, or an exception, counts as finished
            // rather than timed out.
            bool noTimeOut = true;
            try
            {
                // Only the first matching process is watched; others with the same name are
                // ignored.
                Process[] processList = Process.GetProcessesByName("VelriFen Updater");
                if (processList != null && processList.Length > 0)
                {
                    // Polls once per second, 900 tries, so 15 minutes: Mono cannot block on a
                    // process it did not start (WaitForExit returns false at once there).
                    for (int i = 0; i < 900 && !processList[0].HasExited; i++)
                        System.Threading.Thread.Sleep(1000);
                    // Decides the result after the loop: an updater still running after 900
                    // seconds gives false.
                    noTimeOut = processList[0].HasExited;
                }
            }
            catch
            {
            }

            return noTimeOut;
        }

        /// <summary>
        /// start VelriFen ONAIR, with the stored startup arguments if it was updating
        /// </summary>
        private static bool RestartApplication(string startupPath)
        {
            bool success = false;
            // Stays empty unless the registry flag is set, so a normal restart passes no
            // arguments.
            string startArgs = string.Empty;
            try
            {
                // CreateSubKey creates the key if it is absent, so the reads below return null
                // instead of failing when nothing was stored.
                using (RegistryKey progKey = Registry.CurrentUser.CreateSubKey(@"Software\cylero\VelriFen ONAIR"))
                {
                    // Only the exact string "TRUE" counts; a value of another type becomes null
                    // through the as-cast and fails the comparison.
                    if ((progKey.GetValue("IsUpdating") as string) == "TRUE")
                    {
                        // A non-string value also becomes null, which the IsNullOrEmpty check
                        // below treats as no arguments.
                        startArgs = (progKey.GetValue("StartupArguments") as string);
                    }
                }
            }
            catch
            {
            }

            try
            {
                Process appProcess = new Process();
                appProcess.StartInfo = new ProcessStartInfo(Path.Combine(startupPath, "VelriFen ONAIR.exe"));
                appProcess.StartInfo.UseShellExecute = true;
                appProcess.StartInfo.WorkingDirectory = startupPath;
                if (!string.IsNullOrEmpty(startArgs))
                {
                    appProcess.StartInfo.Arguments = startArgs;
                }

                // Start's result decides success; if Start throws, success stays false.
                success = appProcess.Start();
            }
            catch
            {
            }

            return success;
        }
    }
}
