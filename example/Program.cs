/*
 * Runs each FTPCore call once in a fixed order against a live server. Both files are uploaded
 * first, because the size, download and parsing steps then read the order file back by its bare
 * name. All output goes to a new random temp folder.
 */
using System;
using System.IO;
using FTPLib;

namespace Example
{
    /// <summary>
    /// Runs each job of FTPLib once against an FTP server.
    /// Arguments: server[:port] user password orderFile logFile
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string server = args[0], user = args[1], password = args[2];
            // Only the name is kept, since the uploaded file is looked up on the server by name
            // alone.
            string orderName = Path.GetFileName(args[3]);
            FTPCore core = new FTPCore(server, user, password);

            Console.WriteLine("TestConnection: " + core.TestConnection(server, user, password));
            core.UploadTo(args[3]);
            core.UploadTo(args[4]);
            Console.WriteLine("UploadTo: done");
            Console.WriteLine("GetFileSize: " + core.GetFileSize(orderName));

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            core.Download(folder, orderName);
            Console.WriteLine("Download: " + Path.Combine(folder, orderName));
            core.ReadFile(folder, orderName);
            Console.WriteLine("ReadFile: " + Path.Combine(folder, "testmyxml.xml"));
            core.CreateXML(folder, orderName, "orders.xml");
            Console.WriteLine("CreateXML: " + Path.Combine(folder, "orders.xml"));

            test log = new test();
            // The log parser uses this shared connection rather than its own, so the field is set
            // before ReadFile runs.
            log.core = core;
            log.ReadFile(folder, Path.GetFileName(args[4]), "card.xml");
            Console.WriteLine("test.ReadFile: " + Path.Combine(folder, "card.xml"));
            core.DisconnectFTP();
            Console.WriteLine("DisconnectFTP: done");
        }
    }
}
