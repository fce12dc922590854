/*
 * Starts a built program through the dotnet host in a given folder, passes it settings as
 * environment variables, and collects its standard output and error into one shared buffer. Tests
 * call WaitFor to poll that buffer for a log line, then Stop or Dispose to end the process. Output
 * can be read at any time while the process runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    /// <summary>
    /// Runs a service's built program as a user would, in its own working folder, with settings
    /// overridden through environment variables, and stops it with Ctrl+C (SIGINT).
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Written from the process's output event threads and read by tests, so every access takes
        /// a lock on it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public ServiceProcess(string program, string workingFolder, IDictionary<string, string> settings)
        {
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program + ".dll"))
            {
                WorkingDirectory = workingFolder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var setting in settings)
            {
                // The .NET environment-variable configuration source reads a double underscore as
                // the colon separator, so RestServer:Port becomes RestServer__Port.
                startInfo.Environment[setting.Key.Replace(":", "__")] = setting.Value;
            }
            process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (_, e) => Append(e.Data);
            process.ErrorDataReceived += (_, e) => Append(e.Data);
            process.Start();
            // Reading begins only after Start. From here on, lines arrive through the two event
            // handlers.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public static string NewFolder()
        {
            // A GUID in N format, 32 hex digits, gives every call its own folder under the temp
            // path.
            var folder = Path.Combine(Path.GetTempPath(), "omnia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Waits until the output holds the text; false when the time runs out.
        /// </summary>
        public bool WaitFor(string text, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Output.Contains(text))
            {
                // On timeout, or once the process has exited, the output is checked one more time
                // so that a line arriving during the last sleep still counts.
                if (DateTime.UtcNow > end || process.HasExited)
                {
                    return Output.Contains(text);
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Sends Ctrl+C and returns the exit code.
        /// </summary>
        public int Stop()
        {
            if (!process.HasExited)
            {
                kill(process.Id, 2);
            }
            // If Ctrl+C does not end the process within 30 seconds, the whole process tree is
            // killed.
            if (!process.WaitForExit(30000))
            {
                process.Kill(true);
            }
            // The untimed wait also lets the redirected output handlers finish, so Output holds
            // the last lines before ExitCode is read.
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
            }
            process.Dispose();
        }

        private void Append(string line)
        {
            // The output events pass null when a stream closes.
            if (line == null)
            {
                return;
            }
            lock (output)
            {
                output.AppendLine(line);
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}
