/*
 * Shared helpers for the loader tests. They find the repository's out folder, give each call a
 * fresh folder under one temp root, run the host as a child mono process with its own HOME and
 * data folder, and run an action on an STA thread. The static constructor deletes the previous
 * run's root before the first folder is made.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Loader.Tests
{
    // The laid-out program (out/) and per-user folders for the host runs
    static class Install
    {
        public static readonly string Out = Path.GetFullPath(Path.Combine(Repo(), "out"));

        static string Repo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        // each run's folders replace the last run's
        static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "loader-tests");
        static Install() { if (Directory.Exists(TempRoot)) Directory.Delete(TempRoot, true); }

        public static string TempDir()
        {
            string dir = Path.Combine(TempRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // LocalApplicationData under Mono = $XDG_DATA_HOME
        public static string UserData(string home) => Path.Combine(home, "share");

        // Host session in a child process with its own HOME; returns what it printed
        public static string RunHost(string installDir, string home, string input = "")
        {
            // Quoting keeps paths with spaces as single arguments; the drawing a.dwg lies in the
            // home folder.
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(installDir, "AcadHost.exe")}\" \"{Path.Combine(home, "a.dwg")}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = home
            };
            psi.EnvironmentVariables["HOME"] = home;
            // Pointing XDG_DATA_HOME at home/share keeps the child's user data inside this test's
            // folder. LANG makes the child's text I/O UTF-8, which matches the output encoding set
            // above.
            psi.EnvironmentVariables["XDG_DATA_HOME"] = UserData(home);
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(input);
                // Closing input lets the session end. Reading all output before WaitForExit keeps
                // a full pipe from blocking both processes.
                p.StandardInput.Close();
                string printed = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return printed;
            }
        }

        // WinForms dialogs of an in-process host run on an STA thread
        public static void Sta(Action action)
        {
            Exception error = null;
            var t = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            // The thread's exception is rethrown on the caller as the inner exception.
            if (error != null) throw new Exception("STA thread failed", error);
        }
    }
}
