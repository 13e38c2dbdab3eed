/*
 * Supplies a disposable FTP server process to tests. The constructor picks a free loopback port,
 * finds the ftp-srv launcher by walking up to the folder holding package.json, and returns only
 * once the port accepts connections. Dispose stops the process before deleting its served folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FTPLib.Tests
{
    /// <summary>
    /// Starts the npm package ftp-srv on a free loopback port, serving a new temporary folder,
    /// and ends it after the tests.
    /// </summary>
    public class FtpServer : IDisposable
    {
        public const string User = "user", Password = "secret";
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        public readonly string Address;
        readonly Process process;

        public FtpServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port zero lets the system pick an unused port. The listener is then
            // stopped so the server can bind that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Address = "127.0.0.1:" + port;
            listener.Stop();

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "package.json")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            ProcessStartInfo start = new ProcessStartInfo("node", string.Format(
                "\"{0}\" ftp://{1} --root \"{2}\" --username {3} --password {4} --pasv-url 127.0.0.1",
                Path.Combine(dir, "node_modules", ".bin", "ftp-srv"), Address, Root, User, Password));
            start.UseShellExecute = false;
            // Output is redirected and read asynchronously so the child process never stalls on a
            // full pipe.
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.BeginOutputReadLine();

            // Retries every 100 ms. Once i reaches 100 the filter fails and the SocketException
            // propagates, so startup gives up after about ten seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting for exit keeps the folder from being deleted while the server still has
            // files open.
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
