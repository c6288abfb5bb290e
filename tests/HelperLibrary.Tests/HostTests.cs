/*
 * Printing is measured by giving the grid's PrintDocument a PreviewPrintController and counting
 * the preview pages it collects. Print failures are read from the grid's Error event, which
 * carries the exception in Tag. FTP downloads run on an FtpDownloadWorker that the test polls
 * until it completes. Progress lines are collected under a lock because worker events may arrive
 * off the test thread. The clipboard test holds the clipboard open through the same native calls
 * and shows that clearing fails while it is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices.APIs;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HelperLibrary.Tests
{
    /// <summary>
    /// The jobs that talk to something outside the library: the printer (CUPS-PDF), an FTP server
    /// (vsftpd on 127.0.0.1) and the clipboard (stubs/user32). test.sh starts all three.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Subclassing APIsClipboard gives direct access to OpenClipboard and CloseClipboard, so
        /// the test can hold the clipboard itself.
        /// </summary>
        private class HeldClipboard : APIsClipboard
        {
            public static bool Open() { return OpenClipboard(IntPtr.Zero); }
            public static bool Close() { return CloseClipboard(); }
        }

        /// <summary>
        /// Throws as soon as the first page starts, so Print fails after the document has begun
        /// printing.
        /// </summary>
        private class JammedPrinter : PreviewPrintController
        {
            public override System.Drawing.Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
            {
                throw new InvalidOperationException("paper jam");
            }
        }

        /// <summary>
        /// Prints the grid through a preview controller and returns the pages it made.
        /// </summary>
        private static int PrintedPages(TestGrid grid, PrintPageOrientation orientation, bool fitToPageWidth)
        {
            // A new controller is used on each call, so the page count covers this print only.
            PreviewPrintController preview = new PreviewPrintController();
            grid.PrintDocument.PrintController = preview;
            // Only orientation and fitToPageWidth vary between calls; the other flags stay fixed.
            grid.Print(false, orientation, "Report", fitToPageWidth, true, true, false);
            return preview.GetPreviewPageInfo().Length;
        }

        [Fact]
        public void Print_MakesThePagesAndSubPagesItsFooterCounts()
        {
            // Six 220-pixel columns make each row 1320 pixels wide. The assertions require this to
            // be too wide for one page, so each band of rows is split into horizontal slices.
            TestGrid grid = GridTests.Grid(100, 6);
            foreach (DataGridViewColumn column in grid.Columns) column.Width = 220;
            Exception error = null;
            grid.Error += (s, e) => error = e.Tag;
            using (Form form = Ui.Show(grid))
            {
                int portrait = PrintedPages(grid, PrintPageOrientation.Portrait, false);
                Assert.Equal(grid.TotalPages, portrait);
                int portraitSlices = grid.TotalSubPages;
                // Every band of rows is printed once per slice, so the page total is a multiple of
                // TotalSubPages.
                Assert.True(portraitSlices > 1 && portrait > portraitSlices);
                Assert.Equal(0, portrait % portraitSlices);
                Assert.False(grid.PrintDocument.DefaultPageSettings.Landscape);

                // The wider landscape page needs fewer slices and so fewer pages.
                int landscape = PrintedPages(grid, PrintPageOrientation.Landscape, false);
                Assert.Equal(grid.TotalPages, landscape);
                Assert.True(grid.TotalSubPages < portraitSlices);
                Assert.True(landscape < portrait);

                // Auto picks landscape on a grid's first print too.
                TestGrid first = GridTests.Grid(100, 6);
                // A fresh grid with the same layout, so Auto has no earlier print of this grid to
                // go on.
                foreach (DataGridViewColumn column in first.Columns) column.Width = 220;
                using (Form firstForm = Ui.Show(first))
                {
                    Assert.Equal(landscape, PrintedPages(first, PrintPageOrientation.Auto, false));
                }

                // Auto on the grid that has already printed both ways gives the landscape count
                // and leaves DefaultPageSettings in landscape.
                int auto = PrintedPages(grid, PrintPageOrientation.Auto, false);
                Assert.Equal(grid.TotalPages, auto);
                Assert.Equal(landscape, auto);
                Assert.True(grid.PrintDocument.DefaultPageSettings.Landscape);

                // Fitting to the page width scales every column into one slice.
                int fitted = PrintedPages(grid, PrintPageOrientation.Portrait, true);
                Assert.Equal(grid.TotalPages, fitted);
                Assert.Equal(1, grid.TotalSubPages);
                Assert.True(fitted < portrait);
            }
            // None of the prints above raised Error.
            Assert.Null(error);

            // A row taller than the page is printed alone on its page.
            grid = GridTests.Grid(3);
            // With one row 2000 pixels high, three rows give exactly three pages, so the tall row
            // is neither split nor dropped.
            grid.Rows[1].Height = 2000;
            using (Form form = Ui.Show(grid))
            {
                Assert.Equal(3, PrintedPages(grid, PrintPageOrientation.Portrait, false));
            }
        }

        [Fact]
        public void Print_FailureReachesTheErrorEvent()
        {
            TestGrid grid = GridTests.Grid(100);
            Exception error = null;
            grid.Error += (s, e) => error = e.Tag;
            // Set before Print, so the overload without fit options prints through JammedPrinter.
            grid.PrintDocument.PrintController = new JammedPrinter();
            using (Form form = Ui.Show(grid))
            {
                // Print does not throw here; the exception comes through the Error event's Tag.
                grid.Print(false, PrintPageOrientation.Portrait);
                Assert.Equal("paper jam", error.Message);

                // The next print handles each page once.
                int pages = PrintedPages(grid, PrintPageOrientation.Portrait, false);
                // After the failed run, TotalPages must match the preview's page count exactly.
                Assert.Equal(grid.TotalPages, pages);
                Assert.True(pages > 1);
            }
        }

        /// <summary>
        /// Fails the calling test with a clear message when the variable is unset, before any
        /// connection is tried.
        /// </summary>
        private static string FtpServer
        {
            get
            {
                string server = Environment.GetEnvironmentVariable("HELPERLIBRARY_TEST_FTP_SERVER");
                Assert.False(string.IsNullOrEmpty(server), "HELPERLIBRARY_TEST_FTP_SERVER is not set: run the tests through test.sh");
                return server;
            }
        }

        private static RunWorkerCompletedEventArgs Download(string fileName, string directory, List<string> progress)
        {
            // Logs in anonymously with an empty password. The tests read the result back at
            // directory + fileName.
            FtpDownloadWorker worker = new FtpDownloadWorker(FtpServer, "anonymous", "", directory, fileName);
            RunWorkerCompletedEventArgs completed = null;
            // Both the handler and the test lock the list, since progress events may come from the
            // worker thread.
            worker.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage + " " + e.UserState); };
            worker.RunWorkerCompleted += (s, e) => completed = e;
            worker.RunWorkerAsync();
            // Waits up to 20 seconds for RunWorkerCompleted; its arguments carry any download
            // error.
            Assert.True(Ui.WaitFor(() => completed != null, 20000));
            return completed;
        }

        [Fact]
        public void Ftp_DownloadsTheWholeFileWithProgress()
        {
            // A unique temporary directory ending in a separator, because the file is read back as
            // directory + name.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(directory);
            List<string> progress = new List<string>();

            RunWorkerCompletedEventArgs completed = Download("sample.bin", directory, progress);

            Assert.Null(completed.Error);
            // Progress and completion events are posted separately, so the 100% line is awaited
            // rather than assumed present at completion.
            Assert.True(Ui.WaitFor(() => { lock (progress) return progress.Contains("100 Download Completed"); }, 5000));
            Assert.Equal("0 Connecting ...", progress[0]);
            // The downloaded bytes must equal the reference copy in the test output's data folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.bin")),
                File.ReadAllBytes(directory + "sample.bin"));
            Directory.Delete(directory, true);
        }

        [Fact]
        public void Ftp_MissingFileEndsWithAnError()
        {
            // A remote file that does not exist ends the worker with a WebException in Error. A
            // local file of that name may have been created, so it is deleted; File.Delete does
            // not throw if it is absent.
            string directory = Path.GetTempPath();
            RunWorkerCompletedEventArgs completed = Download("missing.bin", directory, new List<string>());
            Assert.IsType<System.Net.WebException>(completed.Error);
            File.Delete(Path.Combine(directory, "missing.bin"));
        }

        [Fact]
        public void Clipboard_ClearsOnlyWhenNotHeldOpen()
        {
            // Clearing succeeds while no one holds the clipboard, fails while this process holds
            // it open, and succeeds again once it is closed. The finally block closes it even if
            // the assertion fails.
            Assert.True(APIsClipboard.ClearClipboard(IntPtr.Zero));
            Assert.True(HeldClipboard.Open());
            try
            {
                Assert.False(APIsClipboard.ClearClipboard(IntPtr.Zero));
            }
            finally
            {
                HeldClipboard.Close();
            }
            Assert.True(APIsClipboard.ClearClipboard(IntPtr.Zero));
        }
    }
}
