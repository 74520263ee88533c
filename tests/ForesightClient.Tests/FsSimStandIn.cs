using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Syvirio.Tests
{
    /// <summary>
    /// Runs the FS_SIM stand-in (stubs/FsSimServer) on its messages file and collects what it
    /// prints.
    /// </summary>
    internal sealed class FsSimStandIn : IDisposable
    {
        private readonly Process m_Process;
        private readonly List<string> m_Output = new List<string>();

        public FsSimStandIn()
        {
            // Falls back to the dotnet command when DOTNET_HOST_PATH is unset.
            ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FsSimServer.dll"));
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "messages.txt"));
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;

            m_Process = new Process();
            m_Process.StartInfo = info;
            m_Process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    // Output lines arrive on another thread, so the list is locked here and in
                    // WaitForLine.
                    lock (m_Output)
                    {
                        m_Output.Add(e.Data);
                    }
                }
            };
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            Assert.True(WaitForLine("waiting for a client"));
        }

        /// True once the stand-in has printed a line holding text
        public bool WaitForLine(string text)
        {
            // Gives up after ten seconds and returns false; the constructor turns that into a
            // failed assertion.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                lock (m_Output)
                {
                    if (m_Output.Exists(line => line.Contains(text)))
                    {
                        return true;
                    }
                }
                Thread.Sleep(20);
            }
            return false;
        }

        public bool HasExited(int timeoutMs)
        {
            return m_Process.WaitForExit(timeoutMs);
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
            {
                m_Process.Kill();
            }
            m_Process.Dispose();
        }
    }
}
