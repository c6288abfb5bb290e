using System;
using System.IO;
using System.Net;
using System.ComponentModel;

namespace HelperLibrary
{
    /// <summary>
    /// Genera FTP Worker class overriden by adding parametter
    /// </summary>
    public class FtpDownloadWorker : BackgroundWorker
    {
        /// <summary>
        /// FTP Server
        /// </summary>
        private string server;
        /// <summary>
        /// FTP Username
        /// </summary>
        private string user;
        /// <summary>
        /// FTP Password
        /// </summary>
        private string password;
        /// <summary>
        /// Download result's directory
        /// </summary>
        private string destinationDirectory;
        /// <summary>
        /// File's name will be downloaded
        /// </summary>
        private string fileName;
        /// <summary>
        /// Content length
        /// </summary>
        private long contentLength;
        /// <summary>
        /// Track how many bytes already downloaded
        /// </summary>
        private long currentLength;

        /// <summary>
        /// Output Stream
        /// </summary>
        private FileStream outputStream;

        /// <summary>
        /// Current progressed length
        /// </summary>
        public long CurrentLength { get { return this.currentLength; } protected set { this.currentLength = value; } }
        /// <summary>
        /// Content Length
        /// </summary>
        public long ContentLength { get { return this.contentLength; } protected set { this.contentLength = value; } }

        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get { return this.fileName; } protected set { this.fileName = value; } }
        /// <summary>
        /// Destination Directory
        /// </summary>
        public string DestinationDirectory { get { return this.destinationDirectory; } protected set { this.destinationDirectory = value; } }
        /// <summary>
        /// FTP Password
        /// </summary>
        public string Password { get { return this.password; } protected set { this.password = value; } }
        /// <summary>
        /// FTP User
        /// </summary>
        public string User { get { return this.user; } protected set { this.user = value; } }
        /// <summary>
        /// FTP Server IP or FDQN
        /// </summary>
        public string Server { get { return this.server; } protected set { this.server = value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">FTP Server</param>
        /// <param name="user">FTP User</param>
        /// <param name="password">FTP Password</param>
        /// <param name="destinationDirectory">Destination Directory</param>
        /// <param name="fileName">File name - Source file</param>
        public FtpDownloadWorker(string server, string user, string password, string destinationDirectory, string fileName)
        {
            this.Server = server;
            this.User = user;
            this.Password = password;
            this.FileName = fileName;
            this.DestinationDirectory = destinationDirectory;
            // The handler is attached once here, so reusing the worker repeats the same download
            // with the same settings.
            this.DoWork += new DoWorkEventHandler(FtpDownloadWorker_DoWork);
            this.WorkerReportsProgress = true;
        }

        /// <summary>
        /// Worker's event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FtpDownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FtpWebRequest ftpRequest;
            FtpWebResponse Response = null;
            Stream inputStream = null;
            const int bufferSize = 4096;

            // Counters are reset on each run.
            contentLength = 0;
            currentLength = 0;
            try
            {
                // The path is built by plain concatenation, so DestinationDirectory must already
                // end with a separator; an existing file is overwritten.
                outputStream = new FileStream(this.DestinationDirectory + this.FileName, FileMode.Create);
                ReportProgress(0, "Connecting ...");
                // The first request asks for the size only; a separate request does the download
                // because one FtpWebRequest can be sent only once.
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + this.Server + "/" + this.FileName));
                ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(this.User, this.Password);
                try
                {
                    Response = null;
                    Response = (FtpWebResponse)ftpRequest.GetResponse();
                    // ContentLength can be zero or negative if the server reports no size.
                    contentLength = Response.ContentLength;
                }
                finally
                {
                    if (Response != null)
                        Response.Close();
                }

                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + this.Server + "/" + this.FileName));
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(this.User, this.Password);
                try
                {
                    Response = null;
                    Response = (FtpWebResponse)ftpRequest.GetResponse();
                    inputStream = Response.GetResponseStream();
                    int read;
                    Byte[] buffer = new Byte[bufferSize];
                    ReportProgress(0, "Downloading ...");
                    read = inputStream.Read(buffer, 0, bufferSize);
                    currentLength += read;

                    // The zero guard avoids dividing by zero, e.g. 4096 of 8192 bytes gives 50.
                    ReportProgress(contentLength > 0 ? Convert.ToInt32(100d * currentLength / contentLength) : 0, "Downloading ...");

                    while (read > 0)
                    {

                        // The loop writes the block read before it, so the final zero-length read
                        // ends the loop without writing.
                        outputStream.Write(buffer, 0, read);
                        read = inputStream.Read(buffer, 0, bufferSize);
                        currentLength += read;

                        // The same zero guard as above: with contentLength 0 or less the progress
                        // stays 0.
                        ReportProgress(contentLength > 0 ? (int)(100d * currentLength / contentLength) : 0, "Downloading ...");

                    }
                }
                finally
                {
                    if (inputStream != null)
                        inputStream.Close();
                }
            }
            finally
            {
                // The output file is closed whether or not the download succeeded.
                if (this.outputStream != null)
                    this.outputStream.Close();
                if (Response != null)
                    Response.Close();
            }
            // Reached only if no exception occurred; otherwise the BackgroundWorker reports the
            // error in RunWorkerCompleted.
            ReportProgress(100, "Download Completed");
        }

        /// <summary>
        /// Manually close the outputstream / currentfile
        /// </summary>
        public void CloseStream()
        {
            // CloseStream lets a caller release the file from outside the worker thread.
            if (this.outputStream != null)
                this.outputStream.Close();
        }
    }
}
