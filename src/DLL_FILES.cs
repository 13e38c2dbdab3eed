/*
 * FTP helpers for a Windows Forms program: FTPCore keeps a server address, user name and password,
 * and most of its methods build a fresh FtpWebRequest from them for each download, upload, size
 * query or read. Errors are caught and shown in message boxes instead of being returned to the
 * caller, apart from the local file access in UploadTo that runs before its try block. ReadFile
 * and CreateXML pass a text reader to WriteXML, which writes each line that starts with 21 digits
 * as one XML record. The test class owns an FTPCore and reads its connection settings, so those
 * properties must be set before test.ReadFile runs.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace FTPLib
{
    public class test
    {
        #region

        /// <summary>
        /// Downloads the whole remote file into one string, then writes a small XML file only if
        /// the text contains the pattern. No Method is set, so the request uses FtpWebRequest's
        /// default, a file download.
        /// </summary>
        public void ReadFile(string filePath, string fileName, string file_out)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + core.FTPSERVERIP + "/" + fileName));
            request.Credentials = new NetworkCredential(core.FTPUSERID, core.FTPPASSWORD);

            try
            {
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);
                string text = reader.ReadToEnd();
                reader.Close();
                response.Close();

                // The pattern has no regex metacharacters, so the match is a case-sensitive
                // substring test. The same literal text is written into the H1 element.
                string pattern = @"CARD ENTERED";
                if (Regex.IsMatch(text,pattern))
                {
                    try
                    {

                        // FileMode.Create replaces any existing file of this name in filePath.
                        FileStream file = new FileStream(filePath + "\\" + file_out, FileMode.Create);
                        XmlTextWriter xmlWriter = new XmlTextWriter(file, null);
                        xmlWriter.Formatting = Formatting.Indented;
                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("Root");

                        xmlWriter.WriteStartElement("Header");


                            xmlWriter.WriteStartElement("H1");
                            xmlWriter.WriteString(pattern);
                            xmlWriter.WriteEndElement();


                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                        xmlWriter.Close();
                        file.Close();

                        
                    }
                    catch (IOException)
                    {
                        // Only IOException from the XML writing is handled here; download failures
                        // and other exceptions reach the outer catch.
                        MessageBox.Show("Error Opening file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Built with the empty constructor, so its server and credential properties are unset
        /// until the caller assigns them.
        /// </summary>
        public FTPCore core = new FTPCore();
        #endregion
    }

    

    #region
    public class FTPCore
    {
        public FTPCore()
        {

        }
        /// <summary>
        /// Stores the three connection values that every later request reads through the
        /// properties.
        /// </summary>
        public FTPCore(string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            FtpServerIP = ftpServerIP;
            FtpUserId = ftpUserID;
            FtpPassword = ftpPassword;
        }
        private string FtpServerIP;
        public string FTPSERVERIP
        {
            set { FtpServerIP = value; }
            get { return FtpServerIP; }
        }
        private string FtpUserId;
        public string FTPUSERID
        {
            set { FtpUserId = value; }
            get { return FtpUserId; }
        }
        private string FtpPassword;
        public string FTPPASSWORD
        {
            set { FtpPassword = value; }
            get { return FtpPassword; }
        }

        /// <summary>
        /// Saves the remote file under the same name in filePath, copying in 2048-byte chunks until
        /// Read returns 0. For example, a 5000-byte file is read as 2048, 2048 and 904 bytes, then
        /// 0 ends the loop.
        /// </summary>
        public void Download(string filePath, string fileName)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FTPSERVERIP + "/" + fileName));
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FTPUSERID, FTPPASSWORD);
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                FileStream writeStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                readCount = responseStream.Read(buffer, 0, bufferSize);

                while (readCount > 0)
                {
                    writeStream.Write(buffer, 0, readCount);
                    readCount = responseStream.Read(buffer, 0, bufferSize);
                }

                responseStream.Close();
                writeStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Streams the remote text into WriteXML, and the output file name is fixed as
        /// testmyxml.xml inside filePath.
        /// </summary>
        public void ReadFile(string filePath, string fileName)
        {
            #region

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FTPSERVERIP + "/" + fileName));
            request.Credentials = new NetworkCredential(FTPUSERID, FTPPASSWORD);

            #endregion

            try
            {

                #region
                request.UsePassive = true;
                request.UseBinary = true;
                // KeepAlive leaves the control connection open after the response; DisconnectFTP
                // closes such connections.
                request.KeepAlive = true;
                #endregion

                using (WebResponse response = request.GetResponse())
                {

                    using (Stream responseStream = response.GetResponseStream())
                    {

                        using (StreamReader reader = new StreamReader(responseStream))
                        {

                            // Not wrapped in a using; WriteXML closes this stream when it
                            // finishes.
                            FileStream file = new FileStream(filePath + "\\testmyxml.xml", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                            WriteXML(reader, file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes a Root element and adds one Line element for each input line matched by the
        /// regex. Lines that do not match are skipped, so empty input gives an empty Root.
        /// </summary>
        private void WriteXML(TextReader reader, Stream file)
        {
            // Anchored at the start of the line: 5 digits, then 8, then 8, and any text after that
            // is ignored. For example, "12345" + "11112222" + "33334444" + "XYZ" gives FileNo
            // 12345, CreationDate 11112222 and DeliveryDate 33334444. A line with fewer than 21
            // leading digits does not match.
            Regex regex = new Regex ( @"^(?<FileNo>\d{5})(?<CreationDate>\d{8})(?<DeliveryDate>\d{8})");
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            // XmlWriterSettings.CloseOutput defaults to false, so disposing the writer flushes it
            // but leaves the stream open, which is why file is closed explicitly afterwards.
            using (XmlWriter writer = XmlWriter.Create(file, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Root");

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Match match = regex.Match(line);
                    if (match.Success)
                    {

                        writer.WriteStartElement("Line");
                        writer.WriteElementString("FileNo", match.Groups["FileNo"].Value);
                        writer.WriteElementString("CreationDate", match.Groups["CreationDate"].Value);
                        writer.WriteElementString("DeliveryDate", match.Groups["DeliveryDate"].Value);
                        writer.WriteEndElement();

                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            file.Close();
        }


        /// <summary>
        /// Sends an FTP SIZE request and returns the length the server reports as the response's
        /// ContentLength. On any error it shows the message and returns 0, the same value as an
        /// empty file.
        /// </summary>
        public long GetFileSize(string filename)
        {

            FtpWebRequest request;
            long size = 0;

            try
            {
                request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FTPSERVERIP + "/" + filename));
                request.Method = WebRequestMethods.Ftp.GetFileSize;
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(FTPUSERID, FTPPASSWORD);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                size = response.ContentLength;

                responseStream.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return size;
        }

        /// <summary>
        /// Uploads a local file under its bare file name, without the directory, to the server
        /// root. FileInfo and OpenRead run before the try block, so a missing local file throws to
        /// the caller.
        /// </summary>
        public void UploadTo(string filename)
        {
            #region
            FileInfo objFile = new FileInfo(filename);
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + FTPSERVERIP + "/" + objFile.Name));
            request.Credentials = new NetworkCredential(FTPUSERID, FTPPASSWORD);
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.UseBinary = true;
            // Announces the full byte count before the body is streamed in 2048-byte chunks.
            request.ContentLength = objFile.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            FileStream fs = objFile.OpenRead();
            try
            {

                Stream requestStream = request.GetRequestStream();
                contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    requestStream.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                requestStream.Close();
                fs.Close();

                // The upload is only finished once the request stream is closed. Getting the
                // response then reads the server's final status for the message.
                FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse();

                MessageBox.Show(string.Format("Upload Complete, status {0}", ftpResponse.StatusDescription));
                ftpResponse.Close();

            }
            catch (Exception ex)
            {
                // Releases the local file and the request stream that a failed upload left open.
                fs.Close();
                request.Abort();
                MessageBox.Show(ex.Message, "Upload Error");
            }
            #endregion

        }

        /// <summary>
        /// Checks a login with a name-list command on the server root, using the arguments rather
        /// than the stored properties, which it leaves unchanged. It returns true on success and
        /// false after showing the error.
        /// </summary>
        public bool TestConnection(string srvIP, string user, string pass)
        {
            try
            {
                #region
                // The request uses the server address and credentials given as arguments.
                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + srvIP + "/"));
                request.Method = "NLST";
                request.Credentials = new NetworkCredential(user, pass);
                // The listing is not read; only whether the request succeeds matters, and the
                // response is closed at once.
                request.GetResponse().Close();

                MessageBox.Show("Successful to connect to the server", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Affects only connections to the server held in FTPSERVERIP at the time of the call.
        /// </summary>
        public void DisconnectFTP()
        {
            try
            {
                // Closes the control connections that requests with KeepAlive left open to the
                // server.
                ServicePointManager.FindServicePoint(new Uri("ftp://" + FTPSERVERIP + "/")).CloseConnectionGroup(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    
    #endregion

    #region
    /// <summary>
    /// Local counterpart of ReadFile: reads fileName from filePath and writes the parsed records to
    /// Xml_out in the same folder through WriteXML.
    /// </summary>
    public void CreateXML(string filePath, string fileName, string Xml_out)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath + "\\" + fileName))
                {
                    FileStream file = new FileStream(filePath + "\\" + Xml_out, FileMode.Create);
                    WriteXML(reader, file);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    #endregion


    }
    #endregion
}
