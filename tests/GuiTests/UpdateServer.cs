/*
 * Serves a temporary folder over HTTP on a loopback port through a python3 http.server child
 * process, with the update description copied in and, when an edit function is given, changed by
 * it first. The constructor writes the file, picks a port, starts the process and then waits until
 * the port accepts connections. Requests counts the GET lines the server logs, and Dispose stops
 * the process before deleting the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GuiTests
{
    /// <summary>
    /// The update-server stand-in as README starts it: a folder served by python3's http.server on
    /// 127.0.0.1, holding the stand-in's update description or a variant of it.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string FileName = "SDScanUtility_updinfo_win.xml";

        private readonly Process Server;
        /// <summary>
        /// A new GUID for each instance keeps servers started in one test run from sharing or
        /// deleting each other's folder.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "updateserver-" + Guid.NewGuid().ToString("N"));
        private int RequestCount;

        public UpdateServer(Func<string, string> edit = null)
        {
            string description = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer", FileName));
            Directory.CreateDirectory(Folder);
            // The edit receives the whole description text; the tests pass a Replace call that
            // swaps one version value.
            File.WriteAllText(Path.Combine(Folder, FileName), edit == null ? description : edit(description));

            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so python3 can bind the same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + Port + " --bind 127.0.0.1 --directory \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            // http.server logs every request on standard error, and only lines holding a GET are
            // counted; Interlocked is needed because this handler runs on a reader thread.
            Server.ErrorDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("\"GET /")) Interlocked.Increment(ref RequestCount); };
            Server.BeginErrorReadLine();
            // With a limit of 10, the constructor polls until a TCP connect to the port succeeds,
            // so a test does not point the app at a server that is still starting.
            App.WaitFor(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 10);
        }

        public int Port { get; private set; }

        public string ServerName
        {
            // The trailing slash matters because the app appends the file name straight after it
            // to form the update address.
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public int Requests
        {
            get { return RequestCount; }
        }

        public void Dispose()
        {
            Server.Kill();
            // Waiting for the exit lets the process let go of the folder before it is deleted.
            Server.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
