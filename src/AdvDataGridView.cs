/*
 * Extends DataGridView with printing through a PrintDocument, sorting of unbound rows by a
 * comparer that understands numbers and dates and keeps each row's cells tied to an id column, and
 * headers painted with a vertical gradient plus optional alternating row colors. Print gathers the
 * columns and rows to print, picks the orientation, and hooks BeginPrint and PrintPage for one
 * call. Each rendering pass rewinds the page counters; on its first page, DoPrintCalculations
 * splits the columns into sub-pages that fit the page width and runs a dry pagination to count the
 * pages shown in the footer. Pages are then drawn band by band: each sub-page of columns is
 * printed for the same rows before the next rows start. Header clicks snapshot the cells by row
 * id, let the overridden Sort order the rows, and copy the cells back through an
 * ICopyDataGridViewCell. Exceptions raised while printing are caught and passed to the Error
 * event.
 */
using HelperLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace HelperLibrary
{
    // The AdvDataGridView adds sorting functionality for unbound rows and a Print function.
    // Also it allows a color backround for alternate rows. new in 2.0.0.0
    
    public class AdvDataGridView : DataGridView, IDataGridViewRowId<object>
    {
        /// <summary>
        /// Page count found by the dry run in DoPrintCalculations; PrintFooter shows it as the
        /// second number of its "n of m" text.
        /// </summary>
        protected int totalPages = 1;
        /// <summary>
        /// Number of column bands (sub-pages) the printed columns are split into when they are
        /// wider than the page; each band of rows is printed once per sub-page.
        /// </summary>
        protected int totalSubPages;

        //--- private members
        private int rowPos;
        /// <summary>
        /// Column band being printed or simulated, stepped from 0 to totalSubPages - 1 and back to
        /// 0 when the rows advance; rowPos holds the index in printRows of the first row of the
        /// current band.
        /// </summary>
        private int subPagePos;
        /// <summary>
        /// One-based number of the page being printed or simulated; it equals 1 only at the start
        /// of a pass, which is what triggers the layout work in PrintPage and DoPrintCalculations.
        /// </summary>
        private int pageNo;
        /// <summary>
        /// Set when a page is closed, so the next row first draws the title and column headers;
        /// cleared once the column headers are drawn.
        /// </summary>
        private bool newPage;
        /// <summary>
        /// Sum of the on-screen widths of the printed columns, the divisor used to scale columns
        /// under FitToPageWidth.
        /// </summary>
        private int totalWidth;
        /// <summary>
        /// Print height of the row being laid out, and of the header row; headerHeight starts at
        /// ColumnHeadersHeight and only grows when header text is measured.
        /// </summary>
        private int cellHeight, headerHeight;
        /// <summary>
        /// Text layouts for cell, header and combo box text, created on the first Print call and
        /// kept afterwards; the dry run measures with strFormat, so it must exist before
        /// ShouldPrintLandscape runs.
        /// </summary>
        protected StringFormat strFormat;
        protected StringFormat strHeaderFormat;
        protected StringFormat strFormatComboBox;
        /// <summary>
        /// Off-screen controls reused to render button, check box and combo box cells into bitmaps;
        /// each is resized and refilled for every cell it draws.
        /// </summary>
        private Button cellButton;
        private CheckBox cellCheckBox;
        private ComboBox cellComboBox;
        private PrintPageOrientation pageOrientation;
        private bool printWithDisplayedRowHeight;
        private bool fitToPageWidth;
        /// <summary>
        /// Printed columns with their page layout (x position, width, sub-page);
        /// DoPrintCalculations fills the layout in and the drawing methods read it.
        /// </summary>
        private ArrayList<PrintDGVColumnInfo> printOrderedColumns = new ArrayList<PrintDGVColumnInfo>();
        /// <summary>
        /// Rows to print with their print heights; rebuilt by every Print call, so heights raised
        /// by text measurement do not carry into the next call.
        /// </summary>
        private ArrayList<PrintDGVRowInfo> printRows = new ArrayList<PrintDGVRowInfo>();
        /// <summary>
        /// Colors cycled over rows by row index, on screen and on paper; an empty list means no
        /// alternating colors.
        /// </summary>
        private ArrayList<Color> rowsColorsCollection;
        /// <summary>
        /// Header texts of the columns chosen for printing; columns are matched by HeaderText, not
        /// by name or index.
        /// </summary>
        private List<string> printColumns = new List<string>();

        private bool printFooter = true;
        private string printTitle = string.Empty;
        private bool printAllRows = true;
        private PrintDocument printDocument = new PrintDocument();
        /// <summary>
        /// Snapshot taken at a header click: each row's id mapped to that row's cells in column
        /// order, sorted so the ids can be found by binary search once the rows have moved.
        /// </summary>
        private MapArrayList<object, ArrayList<DataGridViewCell>> oldCells;
        /// <summary>
        /// Name of the column that holds the row id; both custom sorting paths need it set.
        /// </summary>
        private string columnIDCaption;
        /// <summary>
        /// Index of the id column found at the last header click, -1 when ColumnIDCaption names no
        /// column; GetRowId reads it.
        /// </summary>
        private int columnIDCaptionIndex;
        /// <summary>
        /// Copier used to put cells back into their rows after a header-click sort; a null value
        /// turns that path off.
        /// </summary>
        private ICopyDataGridViewCell copyDataGridViewCell;
        private DataGridViewCellEventArgs LastOnCellClickArgs = new DataGridViewCellEventArgs(-1, -1);  // initialize to invalid datagrid position

        /// <summary>
        /// Switches the on-screen and printed column headers between gradient drawing and the
        /// default look (LightGray on paper).
        /// </summary>
        private bool useGradientHeaders = true;
        /// <summary>
        /// Header text color on screen and, with gradients on, on paper.
        /// </summary>
        private Color gradientTextColor = Color.FromArgb(21, 66, 139);
        /// <summary>
        /// End color of the vertical gradient that starts from white in header backgrounds.
        /// </summary>
        private Color gradientBackColor = Color.FromArgb(215, 222,235);



        //--- public properties

        public PrintDocument PrintDocument
        {
            // Subclasses may replace the document; Print hooks its handlers to whichever instance
            // is set when it runs.
            get { return this.printDocument; }
            protected set { this.printDocument = value; }
        }

        /// <summary>
        /// Portrait, Landscape or Auto; Auto lets ShouldPrintLandscape choose the orientation that
        /// needs fewer pages.
        /// </summary>
        public PrintPageOrientation PageOrientation
        {
            get { return this.pageOrientation; }
            set { this.pageOrientation = value; }
        }

        /// <summary>
        /// Title drawn in bold above the top margin of a page, and used as the document name (empty
        /// when null).
        /// </summary>
        public string PrintTitle
        {
            get { return this.printTitle; }
            set { this.printTitle = value; }
        }

        /// <summary>
        /// When false, only rows with Selected set are printed.
        /// </summary>
        public bool PrintAllRows
        {
            get { return this.printAllRows; }
            set { this.printAllRows = value; }
        }

        /// <summary>
        /// When true, column widths are scaled proportionally so the printed columns together span
        /// the margin width.
        /// </summary>
        public bool FitToPageWidth
        {
            get { return this.fitToPageWidth; }
            set { this.fitToPageWidth = value; }
        }

        /// <summary>
        /// When false, PrintFooter draws nothing and no page numbers appear.
        /// </summary>
        public bool IsPrintFooter
        {
            get { return this.printFooter; }
            set { this.printFooter = value; }
        }

        /// <summary>
        /// When true, rows and headers keep their on-screen heights; when false, heights grow to
        /// fit the measured text.
        /// </summary>
        public bool PrintWithDisplayedRowHeight
        {
            get { return this.printWithDisplayedRowHeight; }
            set { this.printWithDisplayedRowHeight = value; }
        }

        /// <summary>
        /// Pairs a row with its print height, which starts at the on-screen height and may be
        /// raised by DoPrintCalculations.
        /// </summary>
        protected class PrintDGVRowInfo
        {
            public PrintDGVRowInfo()
            {
            }

            public PrintDGVRowInfo(DataGridViewRow row)
            {
                this.Row = row;
                this.Height = row.Height;
            }

            public int Height;
            public DataGridViewRow Row;
        }

        public virtual void Print(Boolean showPrintPreview, PrintPageOrientation pageOrientation, string printTitle,
            bool fitToPageWidth, bool printAllRows, bool printFooter, bool printWithDisplayedRowHeight)
        {
            // Prints with the given options and every visible column.
            Print(showPrintPreview, pageOrientation, printTitle, fitToPageWidth, printAllRows, printFooter, printWithDisplayedRowHeight, null);
        }

        public virtual void Print(bool showPrintPreview, PrintPageOrientation pageOrientation)
        {
            // Prints with the options last stored in the properties, every visible column, and the
            // given orientation.
            Print(showPrintPreview, pageOrientation, this.printTitle, this.fitToPageWidth, this.printAllRows, this.printFooter, this.printWithDisplayedRowHeight, null);
        }

        /// <summary>
        /// Stores the options, builds the column and row lists, sets the orientation and runs the
        /// PrintDocument, optionally behind a preview dialog. The order matters: rows and columns
        /// must be collected and the string formats created before the Auto check, because
        /// ShouldPrintLandscape runs the same layout and pagination as printing. Handlers are
        /// attached for one call and removed on each exit, so repeated calls do not stack them.
        /// </summary>
        public virtual void Print(Boolean showPrintPreview, PrintPageOrientation pageOrientation, string printTitle,
            bool fitToPageWidth, bool printAllRows, bool printFooter, bool printWithDisplayedRowHeight, List<string> printColumns)
        {
            try
            {
                // A null list selects all visible columns, identified by header text.
                if (printColumns == null)
                {
                    this.printColumns.Clear();

                    foreach (DataGridViewColumn dgvcol in this.Columns)
                    {
                        if (dgvcol.Visible)
                        {
                            this.printColumns.Add(dgvcol.HeaderText);
                        }
                    }
                }
                else
                {
                    this.printColumns.Clear();
                    this.printColumns.AddRange(printColumns);
                }

                this.printTitle = printTitle;
                this.printDocument.DocumentName = printTitle ?? string.Empty;
                this.printAllRows = printAllRows;
                this.fitToPageWidth = fitToPageWidth;
                this.printFooter = printFooter;
                this.pageOrientation = pageOrientation;
                this.printWithDisplayedRowHeight = printWithDisplayedRowHeight;

                // Formats are created once and reused; cell text is left-aligned and header text
                // centered, both vertically centered and ending with an ellipsis when cut.
                if (strFormat == null)
                {
                    strFormat = new StringFormat();
                    strFormat.Alignment = StringAlignment.Near;
                    strFormat.LineAlignment = StringAlignment.Center;
                    strFormat.Trimming = StringTrimming.EllipsisCharacter;
                }

                if (strHeaderFormat == null)
                {
                    strHeaderFormat = new StringFormat();
                    strHeaderFormat.Alignment = StringAlignment.Center;
                    strHeaderFormat.LineAlignment = StringAlignment.Center;
                    strHeaderFormat.Trimming = StringTrimming.EllipsisCharacter;
                }

                if (strFormatComboBox == null)
                {
                    strFormatComboBox = new StringFormat();
                    strFormatComboBox.LineAlignment = StringAlignment.Center;
                    strFormatComboBox.FormatFlags = StringFormatFlags.NoWrap;
                    strFormatComboBox.Trimming = StringTrimming.EllipsisCharacter;
                }

                if (cellButton == null)
                {
                    cellButton = new Button();
                }

                if (cellCheckBox == null)
                {
                    cellCheckBox = new CheckBox();
                }

                if (cellComboBox == null)
                {
                    cellComboBox = new ComboBox();
                }

                // Reset per call; headerHeight restarts from the on-screen header height, so
                // growth measured in an earlier call does not persist.
                totalPages = 1;
                totalSubPages = 1;
                headerHeight = ColumnHeadersHeight;
                cellHeight = 0;
                totalWidth = 0;

                printOrderedColumns.Clear();

                foreach (DataGridViewColumn dgvcol in this.Columns)
                {
                    // Hidden columns are not printed, even when named in printColumns.
                    if (dgvcol.Visible && this.printColumns.Contains(dgvcol.HeaderText))
                    {
                        PrintDGVColumnInfo itm = new PrintDGVColumnInfo(dgvcol);
                        // Inserted with BinaryAdd; the items compare by DisplayIndex.
                        printOrderedColumns.BinaryAdd(itm);
                        totalWidth += dgvcol.Width;
                    }
                }

                printRows.Clear();

                foreach (DataGridViewRow row in this.Rows)
                {
                    // The empty new-row placeholder is skipped.
                    if (!row.IsNewRow && (this.printAllRows || row.Selected))
                    {
                        printRows.Add(new PrintDGVRowInfo(row));
                    }
                }

                // Auto runs the full layout and pagination twice through ShouldPrintLandscape,
                // once per orientation, before any page is drawn.
                switch (pageOrientation)
                {
                    case PrintPageOrientation.Portrait:
                        printDocument.DefaultPageSettings.Landscape = false;
                        break;

                    case PrintPageOrientation.Landscape:
                        printDocument.DefaultPageSettings.Landscape = true;
                        break;

                    case PrintPageOrientation.Auto:
                        printDocument.DefaultPageSettings.Landscape = ShouldPrintLandscape();
                        break;
                }

                // Delegates built from the same instance and method compare equal, so the new
                // instances in the -= lines below remove the ones added here.
                printDocument.BeginPrint += new PrintEventHandler(this.PrintDoc_BeginPrint);
                printDocument.PrintPage += new PrintPageEventHandler(this.PrintDoc_PrintPage);

                if (showPrintPreview)
                {
                    // The preview renders the document itself; only a DialogResult of OK goes on
                    // to send it to the printer.
                    using (PrintPreviewDialog pp = new PrintPreviewDialog())
                    {
                        pp.Document = this.printDocument;
                        if (pp.ShowDialog() != DialogResult.OK)
                        {
                            printDocument.BeginPrint -= new PrintEventHandler(this.PrintDoc_BeginPrint);
                            printDocument.PrintPage -= new PrintPageEventHandler(this.PrintDoc_PrintPage);
                            return;
                        }
                    }
                }

                // Printing raises BeginPrint, which rewinds the counters, then PrintPage once per
                // page until HasMorePages is false.
                this.printDocument.Print();
                printDocument.BeginPrint -= new PrintEventHandler(this.PrintDoc_BeginPrint);
                printDocument.PrintPage -= new PrintPageEventHandler(this.PrintDoc_PrintPage);
            }
            catch (Exception ex)
            {
                // On failure the handlers are still detached and the exception goes to the Error
                // event.
                printDocument.BeginPrint -= new PrintEventHandler(this.PrintDoc_BeginPrint);
                printDocument.PrintPage -= new PrintPageEventHandler(this.PrintDoc_PrintPage);
                HandleError(ex);
            }
        }

        /// <summary>
        /// Runs at the start of each rendering pass (preview and printing are separate passes), so
        /// each pass starts at page 1, row 0, sub-page 0.
        /// </summary>
        protected virtual void PrintDoc_BeginPrint(object sender, PrintEventArgs e)
        {
            try
            {
                ResetPrintCalculations();
            }
            catch (Exception ex)
            {
                this.HandleError(ex);
            }
        }

        /// <summary>
        /// Draws one page: the band of rows starting at rowPos, limited to the columns of the
        /// current sub-page. When a row no longer fits, the page ends and the counters decide
        /// whether the next page repeats the rows for the next sub-page or moves on to the
        /// following rows.
        /// </summary>
        protected virtual void PrintDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            // j walks the rows of this page; rowPos stays at the first of them until all sub-pages
            // of the band are done.
            int j = rowPos;
            int yPos = e.MarginBounds.Top;

            // One brush serves all cells of the page; PrintCell recolors it as needed and it is
            // disposed in finally.
            SolidBrush br = null;
            try
            {
                // new brush with Default background color (White)
                br = new SolidBrush(Color.White);

                // On the first page of a pass: lay out the columns, measure the rows and count the
                // pages by a dry run on this page's Graphics, then rewind the counters the dry run
                // moved, so drawing starts again at page 1.
                if (pageNo == 1)
                {
                    DoPrintCalculations(e);
                    ResetPrintCalculations(e);
                }

                while (j <= printRows.Count - 1)
                {
                    DataGridViewRow GridRow = printRows[j].Row;
                    cellHeight = printRows[j].Height;

                    // The row does not fit above the bottom margin. The page is closed and the
                    // same row is tried again on the next page. The first row of a page is
                    // printed even when it is taller than the page, so the rows move on.
                    if (yPos + cellHeight >= e.MarginBounds.Height + e.MarginBounds.Top && j > rowPos)
                    {
                        // The test is against the bottom margin: with Top 100 and Height 900, a
                        // row at yPos 980 with height 22 reaches 1002, which is at least 1000, so
                        // it goes to the next page.
                        PrintFooter(e);
                        newPage = true;
                        subPagePos++;
                        // After the last sub-page of this band the band advances to row j;
                        // otherwise rowPos is kept and the next page repeats the same rows with
                        // the next column band. Example with 2 sub-pages and 40 rows per page:
                        // pages 1 and 2 print rows 0 to 39, page 3 starts at row 40.
                        if (subPagePos == totalSubPages)
                        {
                            subPagePos = 0;
                            rowPos = j;
                        }

                        pageNo++;
                        e.HasMorePages = true;
                        return;
                    }
                    else
                    {
                        // The title and column headers are drawn only at the start of a page.
                        if (newPage)
                        {
                            // print header
                            PrintHeader(e);

                            // Header cells are drawn only for the columns of the current sub-page,
                            // and the rows start below them.
                            if (this.ColumnHeadersVisible)
                            {
                                // set to the start position for the column header
                                yPos = e.MarginBounds.Top;

                                foreach (PrintDGVColumnInfo itm in printOrderedColumns)
                                {
                                    if (itm.SubPage == subPagePos)
                                    {
                                        PrintHeaderColumn(e, itm, yPos);
                                    }
                                }

                                newPage = false;

                                // set for next row start
                                yPos += headerHeight;
                            }
                        }

                        // Cells are read by the column's grid index, so the display order does not
                        // change which cell is printed.
                        foreach (PrintDGVColumnInfo itm in printOrderedColumns)
                        {
                            if (itm.SubPage == subPagePos)
                            {
                                DataGridViewCell Cel = GridRow.Cells[itm.Index];
                                PrintCell(e, itm, Cel, yPos, ref br);
                            }
                        }

                        yPos += cellHeight;
                        j++;
                    }
                }

                // All rows of the band are drawn: close this page and either start the next
                // sub-page for the same rows (rowPos unchanged) or, after the last sub-page,
                // finish the document.
                if ((j > 0) && (subPagePos < totalSubPages))
                {
                    PrintFooter(e);
                    newPage = true;
                    subPagePos++;
                    if (subPagePos == totalSubPages)
                    {
                        subPagePos = 0;
                        rowPos = j;
                        e.HasMorePages = false;
                    }
                    else
                    {
                        pageNo++;
                        e.HasMorePages = true;
                        return;
                    }
                }

                // With no rows, the title and date are still printed.
                if (j == 0)
                {
                    PrintHeader(e);
                }

                PrintFooter(e);
                e.HasMorePages = false;
            }
            catch (Exception ex)
            {
                this.HandleError(ex);
            }
            finally
            {
                if (br != null)
                {
                    br.Dispose();
                }
            }
        }

        protected virtual void ResetPrintCalculations()
        {
            ResetPrintCalculations(null);
        }

        /// <summary>
        /// Rewinds the page, row and sub-page counters to the start of a document and clears
        /// HasMorePages when page arguments are given; the column layout and row heights are kept.
        /// </summary>
        protected virtual void ResetPrintCalculations(PrintPageEventArgs e)
        {
            if (e != null)
            {
                e.HasMorePages = false;
            }
            pageNo = 1;
            newPage = true;
            rowPos = 0;
            subPagePos = 0;
        }

        /// <summary>
        /// Picks the Auto orientation by laying out and paginating the document twice on a screen
        /// Graphics, once with the current page size and once with width and height swapped, and
        /// returns true when landscape needs fewer pages; a tie keeps portrait.
        /// </summary>
        protected virtual bool ShouldPrintLandscape()
        {
            Graphics grp = null;
            try
            {
                PrintPageEventArgs pgEventArgs;
                Rectangle marginBounds, pageBounds;
                int x, y;

                // The dry runs measure text with the control's screen Graphics rather than a
                // printer's.
                grp = CreateGraphics();

                // Margin bounds are built from the page bounds and margins. Example: bounds
                // 0,0,850,1100 with margins of 100 give 100,100,650,900.
                x = printDocument.DefaultPageSettings.Bounds.X + printDocument.DefaultPageSettings.Margins.Left;
                y = printDocument.DefaultPageSettings.Bounds.Y + printDocument.DefaultPageSettings.Margins.Top;
                marginBounds = new Rectangle(x, y, printDocument.DefaultPageSettings.Bounds.Width - printDocument.DefaultPageSettings.Margins.Right - x, printDocument.DefaultPageSettings.Bounds.Height - printDocument.DefaultPageSettings.Margins.Bottom - y);
                pageBounds = printDocument.DefaultPageSettings.Bounds;

                pgEventArgs = new PrintPageEventArgs(grp, marginBounds, pageBounds, printDocument.DefaultPageSettings);

                // Calculate print result when not rotated, from page 1 as each pass starts
                ResetPrintCalculations(pgEventArgs);
                DoPrintCalculations(pgEventArgs);
                ResetPrintCalculations(pgEventArgs);

                // Page count with the current orientation; totalPages is overwritten by the second
                // run.
                var verticResult = totalPages;

                // Swapping width and height simulates the other orientation and keeps the same
                // top-left corner; with the example above the margins become 100,100,900,650.
                marginBounds = new Rectangle(x, y, marginBounds.Height, marginBounds.Width);
                pageBounds = new Rectangle(pageBounds.X, pageBounds.Y, pageBounds.Height, pageBounds.Width);

                pgEventArgs = new PrintPageEventArgs(grp, marginBounds, pageBounds, printDocument.DefaultPageSettings);

                // Calculate print result when rotated
                DoPrintCalculations(pgEventArgs);
                // Rewinds the counters the second run moved, so printing later starts from page 1.
                ResetPrintCalculations(pgEventArgs);

                // If the DefaultPageSettings are rotated, the Portrait and Landscape settings are inverted.
                // So if rotated, Portrait widths are used to check if landscape should be activated and vice versa.
                if (printDocument.DefaultPageSettings.Landscape)
                {
                    // Result is better in portrait mode

                    return verticResult < totalPages; // print in landscape if vertical result is better (fewer pages)
                }
                else
                {
                    // Result is better in landscape mode

                    return totalPages < verticResult; // print in landscape if horizontal result is better (fewer pages)
                }
            }
            finally
            {
                if (grp != null)
                {
                    grp.Dispose();
                }
            }
        }

        /// <summary>
        /// Dry run of the pagination in PrintPage, with no drawing. On page 1 it also gives each
        /// printed column a width, x position and sub-page, and raises header and row heights to
        /// fit measured text. It handles one page per call and calls itself from finally while
        /// pages remain, so the call depth equals the page count; at the end totalPages takes the
        /// last page number. It moves rowPos, subPagePos, pageNo and newPage, so callers rewind
        /// them afterwards.
        /// </summary>
        protected virtual void DoPrintCalculations(PrintPageEventArgs e)
        {
            int moveX, i, subPage, j = rowPos;
            int yPos = e.MarginBounds.Top, xPos = e.MarginBounds.Left;

            try
            {
                if (pageNo == 1)
                {
                    i = 0;
                    subPage = 0;

                    foreach (PrintDGVColumnInfo itm in printOrderedColumns)
                    {
                        DataGridViewColumn GridCol = this.Columns[itm.Index];

                        if (fitToPageWidth)
                        {
                            // The expression reduces to Width * MarginWidth / totalWidth, floored:
                            // a 150 px column among 600 px of columns on a 700 px margin becomes
                            // 175 px.
                            moveX = (int)Math.Floor((double)GridCol.Width / totalWidth * totalWidth * ((double)e.MarginBounds.Width / totalWidth));
                        }
                        else
                        {
                            moveX = GridCol.Width;
                        }

                        // A single column is never wider than the printable width.
                        if (moveX > e.MarginBounds.Width)
                        {
                            moveX = e.MarginBounds.Width;
                        }

                        // Header height grows to the tallest header text wrapped to its column
                        // width, plus 2.
                        if (!printWithDisplayedRowHeight)
                        {
                            int tmpHeight = (int)e.Graphics.MeasureString(GridCol.HeaderText, GridCol.InheritedStyle.Font, moveX).Height + 2;
                            if (tmpHeight > headerHeight)
                            {
                                headerHeight = tmpHeight;
                            }
                        }

                        itm.Width = moveX;
                        itm.DrawPos = xPos;
                        itm.SubPage = subPage;

                        // The last column is cut to the remaining space when its MinimumWidth
                        // still fits there, so it stays on the current sub-page. Example: right
                        // edge 750, xPos 600, width 200, minimum 100: it is cut to 150.
                        if (i == printOrderedColumns.Count - 1)
                        {
                            if (GridCol.MinimumWidth + xPos <= e.MarginBounds.Width + e.MarginBounds.Left)
                            {
                                if (moveX + xPos > e.MarginBounds.Width + e.MarginBounds.Left)
                                {
                                    itm.Width = moveX = (e.MarginBounds.Width + e.MarginBounds.Left) - xPos;
                                }
                            }
                        }

                        // A column that runs past the right margin starts a new sub-page at the
                        // left margin.
                        if (moveX + xPos > e.MarginBounds.Width + e.MarginBounds.Left)
                        {
                            itm.DrawPos = e.MarginBounds.Left;
                            subPage++;
                            itm.SubPage = subPage;
                            xPos = e.MarginBounds.Left + moveX;
                        }
                        else
                        {
                            xPos += moveX;
                        }

                        i++;
                    }

                    // subPage counts from 0, so a layout with no break gives one sub-page.
                    totalSubPages = subPage + 1;

                    // After ColumnClick/PrintCalc cell height was not correct. 
                    // Recalc in case of different fontsize of data
                    if (!printWithDisplayedRowHeight)
                    {
                        // Each printed row's height grows to fit its tallest cell text, measured
                        // at the column's print width with strFormat, plus 2; only columns on
                        // sub-page subPagePos are measured.
                        foreach (PrintDGVRowInfo rowP in printRows)
                        {
                            foreach (PrintDGVColumnInfo itm in printOrderedColumns)
                            {
                                if (itm.SubPage == subPagePos)
                                {
                                    int tmpHeight = (int)e.Graphics.MeasureString(
                                        Convert.ToString(rowP.Row.Cells[itm.Index].Value),
                                        rowP.Row.Cells[itm.Index].InheritedStyle.Font,
                                        itm.Width, strFormat).Height + 2;

                                    // Replace height if larger
                                    if (tmpHeight > rowP.Height)
                                        rowP.Height = tmpHeight;

                                }
                            }
                        }
                    }
                }

                // Same page-break rule and band handling as in PrintPage, only advancing yPos.
                while (j <= printRows.Count - 1)
                {
                    cellHeight = printRows[j].Height;

                    if (yPos + cellHeight >= e.MarginBounds.Height + e.MarginBounds.Top && j > rowPos)
                    {
                        newPage = true;
                        subPagePos++;
                        if (subPagePos == totalSubPages)
                        {
                            subPagePos = 0;
                            rowPos = j;
                        }

                        pageNo++;
                        e.HasMorePages = true;
                        return;
                    }
                    else
                    {
                        if (newPage)
                        {
                            if (this.ColumnHeadersVisible)
                            {
                                // set to the start position for the column header
                                yPos = e.MarginBounds.Top;
                                newPage = false;

                                // set for next row start
                                yPos += headerHeight;
                            }
                        }

                        // set for next row start
                        yPos += cellHeight;
                        j++;
                    }
                }

                // Mirrors the end-of-rows step in PrintPage: more sub-pages mean another simulated
                // page for the same rows.
                if ((j > 0) && (subPagePos < totalSubPages))
                {
                    newPage = true;
                    subPagePos++;

                    if (subPagePos == totalSubPages)
                    {
                        subPagePos = 0;
                        rowPos = j;
                        e.HasMorePages = false;
                    }
                    else
                    {
                        pageNo++;
                        e.HasMorePages = true;
                        return;
                    }
                }

                e.HasMorePages = false;

            }
            catch (Exception ex)
            {
                this.HandleError(ex);
            }
            finally
            {
                // Recursion drives the dry run page by page; this step also runs after an
                // exception caught above.
                if (e.HasMorePages)
                {
                    DoPrintCalculations(e);
                }
                else
                {
                    totalPages = pageNo;
                }
            }
        }

        /// <summary>
        /// Draws the bold title at the left and the print date and time at the right, on one line
        /// placed above the top margin by the title's height plus 13.
        /// </summary>
        protected virtual void PrintHeader(PrintPageEventArgs e)
        {
            using (Font f = new Font(Font, FontStyle.Bold))
            {
                e.Graphics.DrawString(printTitle, f, Brushes.Black,
                   (float)e.MarginBounds.Left, e.MarginBounds.Top -
                       e.Graphics.MeasureString(printTitle, f,
                           e.MarginBounds.Width).Height - 13);

                // Date and time use the current culture's long date and short time formats.
                string s = string.Format("Printed on {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString());

                e.Graphics.DrawString(s, f, Brushes.Black,
                  e.MarginBounds.Left + (e.MarginBounds.Width -
                      e.Graphics.MeasureString(s, f,
                          e.MarginBounds.Width).Width),
                  e.MarginBounds.Top - e.Graphics.MeasureString(printTitle,
                      f, e.MarginBounds.Width).Height - 13);

            }
        }

        /// <summary>
        /// Draws one header cell at the column's print position: gradient or LightGray fill, black
        /// frame, and the header text centered, in gradientTextColor when gradients are on,
        /// otherwise in the column's own fore color.
        /// </summary>
        protected virtual void PrintHeaderColumn(PrintPageEventArgs e, PrintDGVColumnInfo itm, int y)
        {
            DataGridViewColumn GridCol = this.Columns[itm.Index];

            if (!useGradientHeaders)
            {
                e.Graphics.FillRectangle(Brushes.LightGray,
                       new Rectangle(itm.DrawPos, y, itm.Width,
                       headerHeight));
            }
            else
            {
                TekenAchtergrond(e.Graphics, new Rectangle(itm.DrawPos, y, itm.Width, headerHeight));
            }

            e.Graphics.DrawRectangle(Pens.Black,
                new Rectangle(itm.DrawPos, y,
                itm.Width, headerHeight));

            using (Brush br = new SolidBrush(useGradientHeaders ? gradientTextColor : GridCol.InheritedStyle.ForeColor))
            {
                e.Graphics.DrawString(GridCol.HeaderText, GridCol.InheritedStyle.Font,
                    br, new RectangleF(itm.DrawPos, y,
                       itm.Width, headerHeight),
                            strHeaderFormat);
            }
        }

        /// <summary>
        /// Fills the cell background, draws its content according to the column type, and frames it
        /// in black; null and DBNull values get only the background and frame.
        /// </summary>
        protected virtual void PrintCell(PrintPageEventArgs e, PrintDGVColumnInfo itm, DataGridViewCell Cel, int y, ref SolidBrush cellBrush)
        {
            if (Cel.Style != null)
            {
                // Set row color when using RowsColorsCollection
                Color current;
                // Cells left at the Window color or with an empty color take the alternating color
                // by row index; with 2 colors, row 5 uses colors[1]. Cells with their own back
                // color keep it.
                if (rowsColorsCollection.Count > 0)
                {
                    if (Cel.Style.BackColor.Name == "Window" || Cel.Style.BackColor == Color.Empty)
                    {
                        current = rowsColorsCollection[Cel.RowIndex % rowsColorsCollection.Count];
                    }
                    else
                    {
                        current = Cel.Style.BackColor;
                    }
                }
                else
                {
                    current = Cel.Style.BackColor;
                }

                // The shared brush is created on first use and recolored only when the color
                // changes.
                if (cellBrush == null)
                {
                    cellBrush = new SolidBrush(current);
                }
                else if (cellBrush.Color != current)
                {
                    cellBrush.Color = current;
                }

                e.Graphics.FillRectangle(cellBrush, new Rectangle(itm.DrawPos,
                    y, itm.Width, cellHeight));
            }

            if (Cel.Value != null && !(Cel.Value is DBNull))
            {
                // Column types are matched by a substring of their type name, so a derived column
                // type is handled only if its name contains one of these.
                if (itm.Type.Name.Contains("DataGridViewTextBoxColumn") ||
                    itm.Type.Name.Contains("DataGridViewLinkColumn"))
                {
                    using (Brush cellForeBrush = new SolidBrush(Cel.InheritedStyle.ForeColor))
                    {
                        e.Graphics.DrawString(Cel.Value.ToString(),
                            Cel.InheritedStyle.Font, cellForeBrush, new RectangleF(itm.DrawPos,
                            y, itm.Width, cellHeight), strFormat);
                    }
                }
                else if (itm.Type.Name.Contains("DataGridViewButtonColumn"))
                {
                    // The button control is sized to the cell, rendered into a bitmap, and the
                    // bitmap is copied to the page.
                    cellButton.Text = Cel.Value.ToString();
                    cellButton.Size = new Size(itm.Width, cellHeight);

                    using (Bitmap bmp = new Bitmap(cellButton.Width, cellButton.Height))
                    {
                        cellButton.DrawToBitmap(bmp, new Rectangle(0, 0,
                            bmp.Width, bmp.Height));
                        e.Graphics.DrawImage(bmp, new Point(itm.DrawPos, y));
                    }
                }
                else if (itm.Type.Name.Contains("DataGridViewCheckBoxColumn"))
                {
                    // A 14 by 14 check box is centered on a white bitmap of the cell size;
                    // Math.Abs keeps the x offset non-negative when the column is narrower than
                    // the box.
                    cellCheckBox.Size = new Size(14, 14);
                    cellCheckBox.Checked = Convert.ToBoolean(Cel.Value);

                    using (Bitmap bmp = new Bitmap(itm.Width, cellHeight))
                    using (Graphics gp = Graphics.FromImage(bmp))
                    {
                        gp.FillRectangle(Brushes.White, new Rectangle(0, 0, bmp.Width, bmp.Height));
                        cellCheckBox.DrawToBitmap(bmp, new Rectangle(Math.Abs((bmp.Width - cellCheckBox.Width)) / 2, (bmp.Height - cellCheckBox.Height) / 2, cellCheckBox.Width, cellCheckBox.Height));
                        e.Graphics.DrawImage(bmp, new Point(itm.DrawPos, y));
                    }
                }
                else if (itm.Type.Name.Contains("DataGridViewComboBoxColumn"))
                {
                    // The combo control is drawn empty, then the value is written over it, leaving
                    // the rightmost 16 px free of text.
                    cellComboBox.Size = new Size(itm.Width, cellHeight);

                    using (Brush cellForeBrush = new SolidBrush(Cel.InheritedStyle.ForeColor))
                    using (Bitmap bmp = new Bitmap(cellComboBox.Width, cellComboBox.Height))
                    {
                        cellComboBox.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                        e.Graphics.DrawImage(bmp, new Point(itm.DrawPos, y));
                        e.Graphics.DrawString(Cel.Value.ToString(), Cel.InheritedStyle.Font, cellForeBrush,
                         new RectangleF(itm.DrawPos + 1, y, itm.Width - 16, cellHeight), strFormatComboBox);

                    }
                }
                else if (itm.Type.Name.Contains("DataGridViewImageColumn"))
                {
                    // The formatted value is drawn as an image at its own size, centered in the
                    // cell and not scaled.
                    Rectangle box = new Rectangle(itm.DrawPos, y, itm.Width, cellHeight);
                    var imgSize = ((Image)Cel.FormattedValue).Size;
                    e.Graphics.DrawImage((Image)Cel.FormattedValue, new Rectangle(itm.DrawPos + (box.Width - imgSize.Width) / 2, y + (box.Height - imgSize.Height) / 2,
                        ((Image)Cel.FormattedValue).Width, ((Image)Cel.FormattedValue).Height));
                }
            }

            e.Graphics.DrawRectangle(System.Drawing.Pens.Black, new System.Drawing.Rectangle(itm.DrawPos, y, itm.Width, cellHeight));
        }

        /// <summary>
        /// Writes "page of total" centered 31 px below the bottom margin, with totalPages taken
        /// from the dry run.
        /// </summary>
        protected virtual void PrintFooter(System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (!printFooter)
            {
                return;
            }

            string s = pageNo.ToString() + " of " + totalPages;

            e.Graphics.DrawString(s, this.Font, Brushes.Black,
                 e.MarginBounds.Left + (e.MarginBounds.Width -
                    e.Graphics.MeasureString(s, this.Font,
                     e.MarginBounds.Width).Width) / 2,
                     e.MarginBounds.Top + e.MarginBounds.Height + 31);
        }
        
        /// <summary>
        /// Layout record for one printed column: the grid Index for reading cells, DisplayIndex for
        /// ordering, Type for choosing how cells are drawn, and DrawPos, Width and SubPage set by
        /// DoPrintCalculations. Its comparisons order items by DisplayIndex.
        /// </summary>
        protected class PrintDGVColumnInfo : IComparable, System.Collections.IComparer, IComparer<PrintDGVColumnInfo>, IComparable<PrintDGVColumnInfo>
        {
            public PrintDGVColumnInfo()
            {
            }

            /// <summary>
            /// Layout fields stay 0 until DoPrintCalculations fills them.
            /// </summary>
            public PrintDGVColumnInfo(DataGridViewColumn col)
                : this()
            {
                this.Type = col.GetType();
                this.Index = col.Index;
                this.DisplayIndex = col.DisplayIndex;
            }

            public PrintDGVColumnInfo(DataGridViewColumn col, int drawPos, int width,
                int subPage)
                : this(col)
            {
                this.DrawPos = drawPos;
                this.Width = width;
                this.SubPage = subPage;
            }

            public int DrawPos;
            public int Width;
            public int Index;
            public int DisplayIndex;
            public int SubPage;
            public Type Type;

            public int CompareTo(object obj)
            {
                return Compare(this, obj);
            }

            public int CompareTo(PrintDGVColumnInfo other)
            {
                return Compare(this, other);
            }

            public int Compare(PrintDGVColumnInfo x, PrintDGVColumnInfo y)
            {
                return Compare((object)x, (object)y);
            }

            /// <summary>
            /// A null or DBNull second argument returns 1; otherwise the two DisplayIndex values
            /// are compared.
            /// </summary>
            public int Compare(object x, object y)
            {
                int retVal = 0;

                if (x == null || x is DBNull)
                {
                    if (y == null || y is DBNull)
                    {
                        retVal = 0;
                    }
                    else
                    {
                        retVal = -1;
                    }
                }

                if (y == null || y is DBNull)
                {
                    retVal = 1;
                }
                else
                {
                    retVal = ((PrintDGVColumnInfo)x).DisplayIndex.CompareTo(
                        ((PrintDGVColumnInfo)y).DisplayIndex);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Default copier: value, context menu, style and tag are copied only when set on the
        /// source, so a null there leaves the target as it was; tooltip, selection and error text
        /// are copied even when empty.
        /// </summary>
        public class CopyDataGridViewCellClass : ICopyDataGridViewCell
        {
            #region ICopyDataGridViewCell Members

            public virtual void Copy(DataGridViewCell from, DataGridViewCell to)
            {
                if (from != null && to != null)
                {
                    if (from.Value != null)
                    {
                        to.Value = from.Value;
                    }

                    if (from.ContextMenuStrip != null)
                    {
                        to.ContextMenuStrip = from.ContextMenuStrip;
                    }

                    if (from.Style != null)
                    {
                        to.Style = from.Style;
                    }

                    if (from.Tag != null)
                    {
                        to.Tag = from.Tag;
                    }

                    to.ToolTipText = from.ToolTipText;
                    to.Selected = from.Selected;
                    to.ErrorText = from.ErrorText;
                }
            }

            #endregion ICopyDataGridViewCell Members
        }

        /// <summary>
        /// Compares two DataGridViewRow objects by the value in column Col, trying integer, then
        /// floating-point, then date comparison before falling back to string comparison;
        /// Descending negates the result.
        /// </summary>
        public class AdvDataGridViewComparer : IComparer
        {
            private int col;
            private ListSortDirection order;

            public AdvDataGridViewComparer()
            {
                col = 0;
                order = ListSortDirection.Ascending;
            }

            public AdvDataGridViewComparer(int column, ListSortDirection order)
            {
                this.col = column;
                this.order = order;
            }

            public int Col
            {
                get { return this.col; }
                set { this.col = value; }
            }

            public ListSortDirection Order
            {
                get { return this.order; }
                set { this.order = value; }
            }

            // Compare the items in the columns.
            public int Compare(object x, object y)
            {
                // -2 marks a result not decided yet; each check against it comes before any value
                // comparison.
                int result = -2;

                // Null rows sort before rows that exist.
                if (x == null)
                {
                    #region rowX is null
                    if (y == null)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = -1;
                    }
                    #endregion
                }
                else if (y == null)
                {
                    #region rowX isn't null
                    result = 1;
                    #endregion
                }

                if (result == -2)
                {
                    object cellValueX, cellValueY;

                    #region Set cellValueX
                    // A column index beyond the row's cells is read as a null value.
                    if (this.col < ((DataGridViewRow)x).Cells.Count)
                    {
                        cellValueX = ((DataGridViewRow)x).Cells[this.col].Value;
                    }
                    else
                    {
                        cellValueX = null;
                    }
                    #endregion

                    #region Set cellValueY
                    if (this.col < ((DataGridViewRow)y).Cells.Count)
                    {
                        cellValueY = ((DataGridViewRow)y).Cells[this.col].Value;
                    }
                    else
                    {
                        cellValueY = null;
                    }
                    #endregion

                    #region Check if some value is null
                    // Null values sort before non-null ones; below, DBNull sorts before real
                    // values.
                    if (cellValueX == null)
                    {
                        if (cellValueY == null)
                        {
                            result = 0;
                        }
                        else
                        {
                            result = -1;
                        }
                    }
                    else if (cellValueY == null)
                    {
                        result = 1;
                    }
                    #endregion

                    if (result == -2)
                    {
                        #region DBNull
                        if (cellValueX is DBNull)
                        {
                            if (cellValueY is DBNull)
                            {
                                result = 0;
                            }
                            else
                            {
                                result = -1;
                            }
                        }
                        else if (cellValueY is DBNull)
                        {
                            result = 1;
                        }
                        #endregion

                        if (result == -2)
                        {
                            string strX = Convert.ToString(cellValueX);
                            string strY = Convert.ToString(cellValueY);

                            #region Check if is numeric
                            int intX;
                            int intY;

                            double doubleX;
                            double doubleY;

                            DateTime dtX;
                            DateTime dtY;

                            // Both values must parse as the same kind for that kind to be used:
                            // "10" and "9" compare as integers (9 first), whereas as strings "10"
                            // would come first; "1.5" and "2" fall through to doubles; "abc" and
                            // "5" compare as strings. Parsing and the string comparison follow the
                            // current culture.
                            if (int.TryParse(strX, out intX) && int.TryParse(strY, out intY))
                            {
                                result = intX.CompareTo(intY);
                            }
                            else if (double.TryParse(strX, out doubleX) && double.TryParse(strY, out doubleY))
                            {
                                result = doubleX.CompareTo(doubleY);
                            }
                            else if (DateTime.TryParse(strX, out dtX) && DateTime.TryParse(strY, out dtY))
                            {
                                result = dtX.CompareTo(dtY);
                            }
                            else
                            {
                                result = strX.CompareTo(strY);
                            }
                            #endregion
                        }
                    }
                }

                // Flipping the sign also moves null and DBNull values to the end in descending
                // order.
                if (this.order == ListSortDirection.Descending)
                {
                    result = -result;
                }

                return result;
            }
        }

        /// <summary>
        /// Header height 28 matches the DefaultValue(28) on the redeclared ColumnHeadersHeight, so
        /// the designer treats it as the default. The CellPainting handler draws gradient headers;
        /// alternating colors are applied in OnCellPainting before that event is raised.
        /// </summary>
        public AdvDataGridView()
        {
            ColumnHeadersHeight = 28;
            rowsColorsCollection = new ArrayList<Color>();
            columnIDCaption = null;
            CopyDataGridViewCell = new CopyDataGridViewCellClass();
            CellPainting += new DataGridViewCellPaintingEventHandler(EventCellPainting);
        }

        //--- public properties
        [DefaultValue(28)]
        public new int ColumnHeadersHeight
        {
            get
            {
                return base.ColumnHeadersHeight;
            }
            set
            {
                base.ColumnHeadersHeight = value;
            }
        }

        /// <summary>
        /// Defaults to CopyDataGridViewCellClass; null turns off putting cells back after
        /// header-click sorts.
        /// </summary>
        public ICopyDataGridViewCell CopyDataGridViewCell
        {
            get { return this.copyDataGridViewCell; }
            set { this.copyDataGridViewCell = value; }
        }

        /// <summary>
        /// Looked up in Columns by name at each header click.
        /// </summary>
        public string ColumnIDCaption
        {
            get { return this.columnIDCaption; }
            set { this.columnIDCaption = value; }
        }

        /// <summary>
        /// Returns the live list; callers add or remove colors in it directly.
        /// </summary>
        public ArrayList<Color> RowsColorsCollection
        {
            get { return rowsColorsCollection; }
        }

        /// <summary>
        /// For data cells only (the header row has index -1), replaces the style's Window back
        /// color with the row's alternating color, and a Transparent selection color likewise,
        /// before the base paints. Colors set as plain values or other named colors are left alone;
        /// with 3 colors, row 7 takes colors[1].
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (rowsColorsCollection.Count > 0 && e.RowIndex >= 0)
            {
                int colorIndex;

                if (e.CellStyle.BackColor.Name == "Window")
                {
                    colorIndex = e.RowIndex % rowsColorsCollection.Count;
                    e.CellStyle.BackColor = rowsColorsCollection[colorIndex];
                }

                if (e.CellStyle.SelectionBackColor.Name == "Transparent")
                {
                    colorIndex = e.RowIndex % rowsColorsCollection.Count;
                    e.CellStyle.SelectionBackColor = rowsColorsCollection[colorIndex];
                }
            }

            base.OnCellPainting(e);
        }

        /// <summary>
        /// Left clicks outside column-selection modes, with an existing id column, a copier, and
        /// rows and columns present, sort through the custom path: cells are snapshotted by row id,
        /// the sort runs, and each row with a unique id gets its cells back. Other clicks go to the
        /// base handler.
        /// </summary>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            #region Sort the rows
            if (e.Button == MouseButtons.Left)
            {
                if ((SelectionMode != DataGridViewSelectionMode.FullColumnSelect) &&
                    (SelectionMode != DataGridViewSelectionMode.ColumnHeaderSelect))
                {
                    if (ColumnIDCaption != null && Columns.Contains(ColumnIDCaption))
                    {
                        columnIDCaptionIndex = Columns[ColumnIDCaption].Index;
                    }
                    else
                    {
                        columnIDCaptionIndex = -1;
                    }

                    if (CopyDataGridViewCell != null && columnIDCaptionIndex >= 0 && Rows.Count > 0 && Columns.Count > 0)
                    {
                        // The snapshot holds the cell objects of each row, in column order, keyed
                        // by the row's id value.
                        oldCells = new MapArrayList<object, ArrayList<DataGridViewCell>>();

                        foreach (DataGridViewRow oldRow in Rows)
                        {
                            int sIndex = oldCells.Add(new MapItem<object, ArrayList<DataGridViewCell>>(GetRowId(oldRow), new ArrayList<DataGridViewCell>()));

                            foreach (DataGridViewCell gridViewCell in oldRow.Cells)
                            {
                                oldCells[sIndex].Value.Add(gridViewCell);
                            }
                        }

                        // Sorted so BinarySearch and BinarySearchAll can find ids after the rows
                        // move.
                        oldCells.Sort();

                        // A first click, or a click on another column, uses the current SortOrder
                        // (None counts as ascending); a repeat click on the same column toggles
                        // the comparer's order.
                        ListSortDirection order = (SortOrder == SortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);

                        if (rowComparer == null)
                        {
                            rowComparer = new AdvDataGridViewComparer(e.ColumnIndex, order);
                        }
                        else if (rowComparer.Col == e.ColumnIndex)
                        {
                            rowComparer.Order = (rowComparer.Order == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                        }
                        else
                        {
                            rowComparer.Col = e.ColumnIndex;
                            rowComparer.Order = order;
                        }

                        // Makes the overridden Sort keep the direction chosen here instead of the
                        // one it receives; Sort clears the flag.
                        sortOrderHandled = true;
                        base.OnColumnHeaderMouseClick(e);

                        foreach (DataGridViewRow newRow in Rows)
                        {
                            // Rows whose id is not in the snapshot, or is shared by several rows,
                            // keep the cells they have. Cells are copied back by position within
                            // the row.
                            int oldCellIndex = oldCells.BinarySearch(GetRowId(newRow));
                            if (oldCellIndex >= 0 && oldCells.BinarySearchAll(GetRowId(newRow)).Count == 1)
                            {
                                int newCellIndex = -1;

                                foreach (DataGridViewCell newGridViewCell in newRow.Cells)
                                {
                                    newCellIndex++;

                                    CopyDataGridViewCell.Copy(oldCells[oldCellIndex].Value[newCellIndex], newGridViewCell);
                                }
                            }
                        }

                        // Refreshes the edited cell, then returns without calling the base handler
                        // a second time.
                        RefreshEdit();

                        return;
                    }
                }
            }
            #endregion

            base.OnColumnHeaderMouseClick(e);
        }

        /// <summary>
        /// A click on a combo box cell other than the last clicked cell sends F4, which opens the
        /// drop-down, so one click opens the list; clicking the same cell again does not resend it.
        /// The last click is remembered for every cell, combo or not.
        /// </summary>
        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            base.OnCellClick (e);
            if (e.ColumnIndex >= 0 && e.ColumnIndex < Columns.Count && e.RowIndex >= 0 && e.RowIndex < Rows.Count &&
                Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
            {
                // combobox cell event handling starts here:
                if (e.ColumnIndex != LastOnCellClickArgs.ColumnIndex || e.RowIndex != LastOnCellClickArgs.RowIndex)
                {
                    SendKeys.Send("{F4}");
                }
            }
            LastOnCellClickArgs = e;
        }

        /// <summary>
        /// Re-applies the current sort. A sorted column object no longer in Columns is replaced by
        /// the column with the same name; with no such column nothing happens. Setting
        /// sortOrderHandled keeps the comparer's direction.
        /// </summary>
        public void RefreshSort()
        {
            if (SortedColumn != null)
            {
                if (Columns.IndexOf(SortedColumn) < 0)
                {
                    if (Columns.Contains(this.SortedColumn.Name))
                    {
                        sortedColumn = Columns[SortedColumn.Name];
                    }
                    else
                    {
                        return;
                    }
                }

                sortOrderHandled = true;
                Sort(SortedColumn, SortOrder == SortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
            }
        }

        private DataGridViewColumn sortedColumn;
        /// <summary>
        /// Hides the base property: the column last passed to Sort, or the base value before that.
        /// Because it is new rather than an override, code holding a DataGridView reference sees
        /// only the base value.
        /// </summary>
        new public DataGridViewColumn SortedColumn
        {
            get
            {
                if (sortedColumn != null)
                {
                    return sortedColumn;
                }

                return base.SortedColumn;
            }
        }

        private SortOrder sortOrder;
        /// <summary>
        /// Same pattern: the order recorded by Sort, or the base order while none is recorded.
        /// </summary>
        new public SortOrder SortOrder
        {
            get
            {
                if (sortOrder != SortOrder.None)
                {
                    return this.sortOrder;
                }

                return base.SortOrder;
            }
        }

        /// <summary>
        /// Created on the first custom sort and reused; its Col and Order carry the current sort
        /// between calls.
        /// </summary>
        private AdvDataGridViewComparer rowComparer = null;
        /// <summary>
        /// Set just before a sort that should keep rowComparer.Order; the next custom Sort reads
        /// and clears it.
        /// </summary>
        private bool sortOrderHandled;

        /// <summary>
        /// For unbound grids with an id column name, sorts rows with rowComparer; bound grids,
        /// columns without a valid index or an empty id column name use the base sort. The
        /// direction argument is ignored once when sortOrderHandled is set. Rows are re-sorted only
        /// when the column or order changed or the rows are out of order; otherwise the grid is
        /// just repainted.
        /// </summary>
        public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
        {
            // The previous order and column are read before the fields change, for the comparison
            // below.
            SortOrder prevOrder = this.SortOrder;
            DataGridViewColumn prevColumn = this.SortedColumn;

            sortedColumn = dataGridViewColumn;

            if (dataGridViewColumn != null &&
                dataGridViewColumn.Index >= 0 && DataSource == null &&
                !string.IsNullOrEmpty(this.ColumnIDCaption))
            {
                if (rowComparer == null)
                {
                    rowComparer = new AdvDataGridViewComparer(dataGridViewColumn.Index, direction);
                }
                rowComparer.Col = dataGridViewColumn.Index;

                if (!sortOrderHandled)
                {
                    rowComparer.Order = direction;
                }
                else
                {
                    sortOrderHandled = false;
                }

                this.sortOrder = (rowComparer.Order == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending);

                // Example: Sort called again for the same column and order over rows already in
                // order only repaints.
                if (prevOrder != sortOrder || prevColumn != sortedColumn || !CheckSortDirection(rowComparer))
                {
                    this.Sort(rowComparer);
                }
                else
                {
                    Invalidate();
                }
            }
            else
            {
                base.Sort(dataGridViewColumn, direction);
                this.sortOrder = (direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending);
            }
        }

        private EventHandler<EventArgs<Exception>> errorHandler;
        /// <summary>
        /// Add and remove are synchronized on the instance, so handlers can be attached from
        /// several threads.
        /// </summary>
        public event EventHandler<EventArgs<Exception>> Error
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                errorHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                errorHandler -= value;
            }
        }

        /// <summary>
        /// Raises Error with the exception; with no subscriber the exception is dropped, since each
        /// caller has already caught it.
        /// </summary>
        protected virtual void HandleError(Exception ex)
        {
            if (errorHandler != null)
            {
                errorHandler(this, new EventArgs<Exception>(ex));
            }
        }

        #region IDataGridViewRowId<object> Members

        /// <summary>
        /// Returns a row's id-column value, using the index found at the last header click; an
        /// index outside Columns gives null, and then all rows share the null id.
        /// </summary>
        public object GetRowId(DataGridViewRow dgvRow)
        {
            if (this.columnIDCaptionIndex < 0 || this.columnIDCaptionIndex >= Columns.Count)
            {
                return null;
            }

            return dgvRow.Cells[columnIDCaptionIndex].Value;
        }

        #endregion IDataGridViewRowId<object> Members

        /// <summary>
        /// Reports whether the rows already follow the comparer's column and order, by comparing
        /// adjacent pairs ascending and checking the sign; equal neighbours pass. Fewer than 2 rows
        /// report false, which lets Sort run anyway. Example ascending over 1, 3, 2: comparing 3
        /// with 2 gives a positive value, so false.
        /// </summary>
        private bool CheckSortDirection(AdvDataGridViewComparer comparer)
        {
            AdvDataGridViewComparer tmpComparer = new AdvDataGridViewComparer(comparer.Col, ListSortDirection.Ascending);

            DataGridViewRow prevRow = null;

            if (Rows.Count < 2)
            {
                return false;
            }

            foreach (DataGridViewRow row in Rows)
            {
                if (prevRow != null)
                {
                    int cmpValue = tmpComparer.Compare(prevRow, row);
                    if ((comparer.Order == ListSortDirection.Ascending && cmpValue > 0) ||
                        (comparer.Order == ListSortDirection.Descending && cmpValue < 0))
                    {
                        return false;
                    }
                }
                prevRow = row;
            }
            return true;
        }

        #region public properties

        /// <summary>
        /// Read by EventCellPainting for on-screen headers and by PrintHeaderColumn for printed
        /// ones.
        /// </summary>
        [DefaultValue(true)]
        public bool UseGradientHeaders
        {
            get { return this.useGradientHeaders; }
            set { this.useGradientHeaders = value; }
        }

        #endregion public properties

        /// <summary>
        /// Background without an image: the vertical gradient from white to gradientBackColor.
        /// </summary>
        private void TekenAchtergrond(Graphics g, Rectangle r)
        {
            TekenAchtergrond(g, null, r, 1);
        }

        /*
         * The index parameter determines which part of the picture gets drawn
         * When index = 1, the 'normal' part of the picture gets drawn.
         * 
         * The index parameter is the 'n'th part of the picture that gets drawn, from left to right.
         * 
         * Asume that obj has a width of 2000, and you need to make a stretched background of 30,000 wide.
         * You should call this function 15 times with the index parameter set from 1 up to and including 15
         * to properly retrieve the background, as a tiled background.
         * 
         * Writing 'index' in stead of (index-1) will cause the function to retrieve a slightly different
         * part of the picture, for reasons currently still unknown.
         *
         * Without a picture a vertical gradient background is drawn.
         */

        private void TekenAchtergrond(Graphics g, Image obj, Rectangle r, int index)
        {
            // With no image only the gradient is drawn.
            if (obj == null)
            {
                using (Brush gradientBrush = new LinearGradientBrush(r, Color.White, gradientBackColor, LinearGradientMode.Vertical))
                {
                    g.FillRectangle(gradientBrush, r);
                }
                return;
            }

            int width = obj.Width;
            Rectangle _dest = new Rectangle();
            Rectangle _src = new Rectangle();
            // All border widths are zero, so edge and corner pieces have zero size and the middle
            // pieces cover the target.
            Rectangle _border = Rectangle.FromLTRB(0, 0, 0, 0);

            int dx = (index - 1) * width;
            int dy = 0;
            int dest_x = r.Left;
            int dest_y = r.Top;

            // Four cases by whether the target is taller and whether it is wider than the image
            // slice; a direction in which the target is larger is split into edge and middle
            // pieces.
            if (r.Height > obj.Height && r.Width <= width)
            {
                // bovenkant
                _src = new Rectangle(dx, dy, width, _border.Top);
                _dest = new Rectangle(dest_x, dest_y, r.Width, _border.Top);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // midden
                _src = new Rectangle(dx, dy + _border.Top, width, obj.Height - (_border.Top - _border.Bottom));
                _dest = new Rectangle(dest_x, dest_y + _border.Top, r.Width, r.Height - (_border.Top - _border.Bottom));
                if ((_border.Top + _border.Bottom) == 0)
                    _src.Height--;
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // onderkant
                _src = new Rectangle(dx, dy + (obj.Height - _border.Bottom), width, _border.Bottom);
                _dest = new Rectangle(dest_x, dest_y + (r.Height - _border.Bottom), r.Width, _border.Bottom);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);
            }
            else if (r.Height <= obj.Height && r.Width > width)
            {
                // linker zijde
                _src = new Rectangle(dx, dy, _border.Left, obj.Height);
                _dest = new Rectangle(dest_x, dest_y, _border.Left, r.Height);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // midden
                _src = new Rectangle(dx + _border.Left, dy, width - (_border.Left - _border.Right), obj.Height);
                _dest = new Rectangle(dest_x + _border.Left, dest_y, r.Width - (_border.Left - _border.Right), r.Height);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // rechter zijde
                _src = new Rectangle(dx + (width - _border.Right), dy, _border.Right, obj.Height);
                _dest = new Rectangle(dest_x + (r.Width - _border.Right), dest_y, _border.Right, r.Height);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);
            }

            else if (r.Height <= obj.Height && r.Width <= width)
            {
                _src = new Rectangle(((index - 1) * width), 0, width, obj.Height - 1);
                g.DrawImage(obj, new Rectangle(dest_x, dest_y, r.Width, r.Height), _src, GraphicsUnit.Pixel);
            }


            else if (r.Height > obj.Height && r.Width > width)
            {
                // linkerbovenhoek
                _src = new Rectangle(dx, dy, _border.Left, _border.Top);
                _dest = new Rectangle(dest_x, dest_y, _border.Left, _border.Top);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // linkeronderhoek
                _src = new Rectangle(dx, dy + (obj.Height - _border.Bottom), _border.Left, _border.Bottom);
                _dest = new Rectangle(dest_x, dest_y + (r.Height - _border.Bottom), _border.Left, _border.Bottom);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // linkermidden
                _src = new Rectangle(dx, dy + _border.Top, _border.Left, obj.Height - (_border.Top - _border.Bottom));
                _dest = new Rectangle(dest_x, dest_y + _border.Top, _border.Left, r.Height - (_border.Top - _border.Bottom));
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // midden boven
                _src = new Rectangle(dx + _border.Left, dy, width - (_border.Left - _border.Right), _border.Top);
                _dest = new Rectangle(dest_x + _border.Left, dest_y, r.Width - (_border.Left - _border.Right), _border.Top);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // rechterbovenhoek
                _src = new Rectangle(dx + (width - _border.Right), dy, _border.Right, _border.Top);
                _dest = new Rectangle(dest_x + (r.Width - _border.Right), dest_y, _border.Right, _border.Top);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // rechtermidden
                _src = new Rectangle(dx + (width - _border.Right), dy + _border.Top, _border.Right, obj.Height - (_border.Top - _border.Bottom));
                _dest = new Rectangle(dest_x + (r.Width - _border.Right), dest_y + _border.Top, _border.Right, r.Height - (_border.Top - _border.Bottom));
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // rechteronderhoek
                _src = new Rectangle(dx + (width - _border.Right), dy + (obj.Height - _border.Bottom), _border.Right, _border.Bottom);
                _dest = new Rectangle(dest_x + (r.Width - _border.Right), dest_y + (r.Height - _border.Bottom), _border.Right, _border.Bottom);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // onderkant
                _src = new Rectangle(dx + _border.Left, dy + (obj.Height - _border.Bottom), width - (_border.Left - _border.Right), _border.Bottom);
                _dest = new Rectangle(dest_x + _border.Left, dest_y + (r.Height - _border.Bottom), r.Width - (_border.Left - _border.Right), _border.Bottom);
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);

                // midden
                _src = new Rectangle(dx + _border.Left, dy + _border.Top, width - (_border.Left - _border.Right), obj.Height - (_border.Top - _border.Bottom));
                _dest = new Rectangle(dest_x + _border.Left, dest_y + _border.Top, r.Width - (_border.Left - _border.Right), r.Height - (_border.Top - _border.Bottom));
                g.DrawImage(obj, _dest, _src, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Masks grouping the nine ContentAlignment values by column or row, so one AND tells
        /// whether an alignment is right, bottom, centered or middle.
        /// </summary>
        private static ContentAlignment anyRight = ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight;
        private static ContentAlignment anyBottom = ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight;
        private static ContentAlignment anyCenter = ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter;
        private static ContentAlignment anyMiddle = ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight;

        //--------------------------------------------------------------------

        private Rectangle HAlignWithin(Size alignThis, Rectangle withinThis, ContentAlignment align)
        {
            // Right alignment puts the box against the right edge; center splits the spare width,
            // the extra pixel of an odd remainder going left: 100 px width and 39 px text give X +
            // 31. The width becomes the text width.
            if ((align & anyRight) != 0)
            {
                withinThis.X = withinThis.X + (withinThis.Width - alignThis.Width);
            }
            else if ((align & anyCenter) != 0)
            {
                withinThis.X = withinThis.X + (withinThis.Width - alignThis.Width + 1) / 2;
            }
            withinThis.Width = alignThis.Width;
            return withinThis;
        }

        private Rectangle VAlignWithin(Size alignThis, Rectangle withinThis, ContentAlignment align)
        {
            // Same for height: a 25 px cell with 14 px text aligned middle gives Y + 6, and the
            // height becomes the text height.
            if ((align & anyBottom) != 0)
            {
                withinThis.Y = withinThis.Y + (withinThis.Height - alignThis.Height);
            }
            else if ((align & anyMiddle) != 0)
            {
                withinThis.Y = withinThis.Y + (withinThis.Height - alignThis.Height + 1) / 2;
            }
            withinThis.Height = alignThis.Height;
            return withinThis;
        }

        /// <summary>
        /// Paints header cells (row index -1, the top-left corner cell included) when gradients are
        /// on and no earlier handler has painted them: gradient, centered text, a LightSlateGray
        /// frame and, on the sorted column, the sort arrow. Setting Handled stops the default
        /// header painting.
        /// </summary>
        private void EventCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex == -1 && !e.Handled && useGradientHeaders)
            {
                this.TekenAchtergrond(e.Graphics, e.CellBounds);  // needed, because otherwise Windows will (if not using VisualStyles), initially dispose the gradient background brush.

                Rectangle textBounds;

                //-----------------this is for calculate vertical position for text
                using (StringFormat stringFormat = new StringFormat())
                {
                    // Show draws an ampersand prefix as an underlined character, matching the
                    // drawing below.
                    stringFormat.HotkeyPrefix = HotkeyPrefix.Show;

                    SizeF preferredSize = e.Graphics.MeasureString(e.Value == null ? string.Empty : e.Value.ToString(), this.Font, new SizeF(e.CellBounds.Width, e.CellBounds.Height), stringFormat);
                    Size preferedSizeText = Size.Ceiling(preferredSize);

                    textBounds = e.CellBounds;
                    // The text bounds are centered in the cell at the measured text size.
                    textBounds = HAlignWithin(preferedSizeText, textBounds, ContentAlignment.MiddleCenter);
                    textBounds = VAlignWithin(preferedSizeText, textBounds, ContentAlignment.MiddleCenter);
                }
                //--------------------------

                using (StringFormat format = new StringFormat())
                {
                    format.HotkeyPrefix = HotkeyPrefix.Show;

                    SizeF size = e.Graphics.MeasureString(e.Value == null ? string.Empty : e.Value.ToString(), this.Font, new SizeF(textBounds.Width, textBounds.Height), format);

                    // The sorted column's text counts 5 px taller, so on the column showing the
                    // sort arrow it is trimmed sooner.
                    if (sortedColumn != null && sortedColumn.Index == e.ColumnIndex && SortOrder != SortOrder.None) // filled header
                    {
                        size.Height += 5;
                    }

                    // Text that does not fit the bounds is limited to whole lines and ends with an
                    // ellipsis.
                    if ((size.Height + 1) > textBounds.Height)
                    {
                        format.FormatFlags = StringFormatFlags.LineLimit;
                        format.Trimming = StringTrimming.EllipsisCharacter;
                    }

                    using (Brush fBrush = new SolidBrush(gradientTextColor))
                    {
                        e.Graphics.DrawString(e.Value == null ? string.Empty : e.Value.ToString(),
                                        this.Font,
                                        fBrush,
                                        textBounds, format);
                    }

                    // The frame starts one pixel left of the cell and stops one pixel short at the
                    // bottom.
                    Rectangle newRect = new Rectangle(e.CellBounds.X - 1, e.CellBounds.Y, e.CellBounds.Width, e.CellBounds.Height - 1);

                    e.Graphics.DrawRectangle(Pens.LightSlateGray, newRect);

                    if (sortedColumn != null && sortedColumn.Index == e.ColumnIndex)
                    {
                        // The arrow follows the sortOrder field recorded by Sort.
                        HelperLibrary.TreeList.ColumnHeaderPainter.DrawSortArrow(e.Graphics, sortOrder, e.CellBounds, gradientTextColor);
                    }
                }

                e.Handled = true;
            }
        }
    }
}
