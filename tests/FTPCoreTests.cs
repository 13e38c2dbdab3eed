/*
 * Exercises FTPCore and the test log parser against a real FTP server from the shared FtpServer
 * fixture, whose folder each test seeds directly. Every library call goes through Run so that a
 * message box cannot block the test. Remote file names differ between tests because all tests in
 * the class share one server folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FTPLib.Tests
{
    public class FTPCoreTests : IClassFixture<FtpServer>
    {
        readonly FtpServer server;
        readonly FTPCore core;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test writes into a fresh local
        /// folder.
        /// </summary>
        readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public FTPCoreTests(FtpServer server)
        {
            this.server = server;
            core = new FTPCore(server.Address, FtpServer.User, FtpServer.Password);
        }

        // Closes each message box that the call shows, as its user would with OK.
        static void Run(Action call)
        {
            // A Windows Forms timer ticks on this thread's message loop, so it fires only while
            // call is pumping messages, as a modal dialog does. Disposing the timer stops the
            // ticks once call returns.
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += (sender, e) =>
                {
                    // The list is copied first because closing a form removes it from OpenForms
                    // during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                    }
                };
                timer.Start();
                call();
            }
        }

        /// <summary>
        /// The first line yields FileNo 12345 and two eight-digit dates from its first 21
        /// characters. The second line has only 20 digits and the third has none, so both are
        /// expected to be skipped.
        /// </summary>
        const string Orders = "1234520240101202401051 first\n12345202401012024010 short\nnot an order\n6789020240202202402102\n";

        // One well-formed document: a Line for each line of Orders that begins with 21 digits.
        static void AssertOrders(string path)
        {
            Assert.Equal("<Root>"
                + "<Line><FileNo>12345</FileNo><CreationDate>20240101</CreationDate><DeliveryDate>20240105</DeliveryDate></Line>"
                + "<Line><FileNo>67890</FileNo><CreationDate>20240202</CreationDate><DeliveryDate>20240210</DeliveryDate></Line>"
                + "</Root>", XDocument.Load(path).Root.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Writing into the fixture's root makes the file visible on the server. Returning the name
        /// lets a call take it inline.
        /// </summary>
        string Remote(string name, string text)
        {
            File.WriteAllText(Path.Combine(server.Root, name), text);
            return name;
        }

        [Fact]
        public void Download_CopiesRemoteBytes_AndMissingFileLeavesNone()
        {
            // Mixed line endings and a non-ASCII character make the byte comparison fail if the
            // transfer converts text.
            Remote("download.bin", "line one\r\nline two\n\u00e9");
            Run(() => core.Download(local, "download.bin"));
            Run(() => core.Download(local, "missing.bin"));

            Assert.Equal(File.ReadAllBytes(Path.Combine(server.Root, "download.bin")), File.ReadAllBytes(Path.Combine(local, "download.bin")));
            Assert.False(File.Exists(Path.Combine(local, "missing.bin")));
        }

        [Fact]
        public void GetFileSize_ReturnsRemoteSize_AndZeroForMissingFile()
        {
            Remote("size.txt", new string('x', 5000));
            // Each starts at a value other than the expected one, so the asserts prove the calls
            // assigned them.
            long size = 0, missing = -1;
            Run(() => size = core.GetFileSize("size.txt"));
            Run(() => missing = core.GetFileSize("missing.txt"));

            Assert.Equal(5000, size);
            Assert.Equal(0, missing);
        }

        [Fact]
        public void UploadTo_PutsLocalBytesUnderItsNameInTheRoot()
        {
            string file = Path.Combine(local, "upload.bin");
            // Casting wraps the index, so the data repeats every byte value from 0 to 255; for
            // example, index 300 becomes 44.
            File.WriteAllBytes(file, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            Run(() => core.UploadTo(file));

            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(server.Root, "upload.bin")));
        }

        [Fact]
        public void TestReadFile_WritesCardXml_OnlyWhenThePhraseIsFound()
        {
            test log = new test();
            log.core = core;
            Run(() => log.ReadFile(local, Remote("card.log", "09:15 READER 1 CARD ENTERED\n"), "card.xml"));
            // The same words in lower case must not match, so the search is expected to be
            // case-sensitive.
            Run(() => log.ReadFile(local, Remote("quiet.log", "09:16 READER 1 card entered\n"), "quiet.xml"));

            Assert.Equal("CARD ENTERED", XDocument.Load(Path.Combine(local, "card.xml")).Root.Element("Header").Element("H1").Value);
            Assert.False(File.Exists(Path.Combine(local, "quiet.xml")));
        }

        [Fact]
        public void ReadFile_WritesTheRemoteOrdersUnderTheGivenFolder()
        {
            Run(() => core.ReadFile(local, Remote("orders.txt", Orders)));

            AssertOrders(Path.Combine(local, "testmyxml.xml"));
        }

        [Fact]
        public void CreateXML_WritesTheLocalOrders_AndNothingForAMissingFile()
        {
            File.WriteAllText(Path.Combine(local, "orders.txt"), Orders);
            Run(() => core.CreateXML(local, "orders.txt", "orders.xml"));
            Run(() => core.CreateXML(local, "missing.txt", "missing.xml"));

            AssertOrders(Path.Combine(local, "orders.xml"));
            Assert.False(File.Exists(Path.Combine(local, "missing.xml")));
        }

        [Fact]
        public void TestConnection_UsesItsArguments()
        {
            bool connected = false, wrong = true;
            // The parameterless constructor holds no server details, so success can only come from
            // the arguments.
            Run(() => connected = new FTPCore().TestConnection(server.Address, FtpServer.User, FtpServer.Password));
            Run(() => wrong = new FTPCore().TestConnection(server.Address, FtpServer.User, "wrong"));

            Assert.True(connected);
            Assert.False(wrong);
        }
    }
}
