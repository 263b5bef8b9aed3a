using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmHdisrBD.Tests
{
    // Runs the stand-in app server (stubs/AppServer) under mono on a free loopback port.
    public sealed class AppServerProcess : IDisposable
    {
        public readonly string Server;
        public readonly List<string> Output = new List<string>();
        private readonly int port;
        private Process process;

        public AppServerProcess()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = "localhost:" + port;
            Start();
        }

        private void Start()
        {
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory);
            // With a base directory of root/tests/bin/Debug/<framework>/, four Parent steps reach
            // root and output.Parent.Name is Debug, so the stub must be built in the same
            // configuration as the tests.
            string exe = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "AppServer", "bin", output.Parent.Name, "net48", "AppServer.exe");
            process = new Process { StartInfo = new ProcessStartInfo("mono", exe + " " + port) { RedirectStandardOutput = true } };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, e) =>
            {
                // The null Data that ends the stream is added too.
                lock (Output) Output.Add(e.Data);
                if (e.Data != null && e.Data.Contains("listening")) listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            // Wait returns false after 30 seconds without the "listening" line, and the exception
            // then carries everything the server printed so far.
            if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new Exception("AppServer did not start: " + string.Join("\n", Output));
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
