/*
 * Exercises the sortable grid, its row comparer, its alternating row colours and its combo box
 * cell on real controls. Grid builds every fixture: an ID column holding 1-based row numbers,
 * followed by value columns. The first value column cycles through strings whose text order
 * differs from their numeric order. Column reads a column back as strings, so sort results are
 * compared as arrays. Each UI test shows the grid with Ui.Show in a using block before it clicks,
 * edits or draws, so the form is disposed when the test ends.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HelperLibrary.Tests
{
    public class GridTests
    {
        /// <summary>
        /// Cycled by row index in Grid. With 5 rows each value appears once; with more rows, row r
        /// gets Values[r % 5], so row 7 gets "100". As text these sort 10, 100, 2, 33, 9; as
        /// numbers they sort 2, 9, 10, 33, 100.
        /// </summary>
        private static readonly string[] Values = { "10", "9", "100", "2", "33" };

        /// <summary>
        /// An unbound grid with an ID column (the row id) and a Value column.
        /// </summary>
        internal static TestGrid Grid(int rows, int columns = 2)
        {
            // With AllowUserToAddRows off, Rows holds only the rows added below. Otherwise the
            // editable new row would also be read by Column and by the row assertions.
            TestGrid grid = new TestGrid { AllowUserToAddRows = false, ColumnIDCaption = "ID" };
            grid.Columns.Add("ID", "ID");
            // Column 0 is the ID column and the later columns are named Value1, Value2 and so on,
            // so the default columns = 2 gives ID and Value1 only.
            for (int c = 1; c < columns; c++) grid.Columns.Add("Value" + c, "Value " + c);
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // Mono leaves the column font null unless it is set (see shared/ENV.md).
                column.DefaultCellStyle.Font = grid.Font;
            }
            // Row r gets ID r + 1, a Values entry in Value1, and "cell r/c" in later columns. For
            // example, row 0 of a 6-column grid is 1, "10", "cell 0/2" … "cell 0/5".
            for (int r = 0; r < rows; r++)
            {
                object[] cells = new object[columns];
                cells[0] = r + 1;
                for (int c = 1; c < columns; c++) cells[c] = c == 1 ? Values[r % Values.Length] : "cell " + r + "/" + c;
                grid.Rows.Add(cells);
            }
            return grid;
        }

        /// <summary>
        /// Convert.ToString turns a null or DBNull cell value into an empty string, so empty cells
        /// appear as "" in the returned array.
        /// </summary>
        private static string[] Column(DataGridView grid, int column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        [Fact]
        public void HeaderClick_SortsRowsNumerically_ThenReverses_CellsStayWithTheirRow()
        {
            TestGrid grid = Grid(5);
            // Row 2 holds "100". Its tooltip and tag are marked so that after sorting the test can
            // tell whether whole rows moved or only the values.
            grid.Rows[2].Cells[1].ToolTipText = "tip of 100";
            grid.Rows[2].Cells[1].Tag = "tag of 100";
            using (Form form = Ui.Show(grid))
            {
                // The first header click sorts ascending and numerically: "9" comes before "10",
                // though as text "10" < "9".
                grid.ClickHeader(1);
                Assert.Equal(new[] { "2", "9", "10", "33", "100" }, Column(grid, 1));
                Assert.Equal(SortOrder.Ascending, grid.SortOrder);
                Assert.Same(grid.Columns[1], grid.SortedColumn);
                // "100" now sits in row 4 and still carries row 2's tooltip, tag and ID 3, which
                // shows the row objects moved rather than their values.
                DataGridViewCell moved = grid.Rows[4].Cells[1];
                Assert.Equal("tip of 100", moved.ToolTipText);
                Assert.Equal("tag of 100", moved.Tag);
                Assert.Equal(3, grid.GetRowId(grid.Rows[4]));

                // A second click on the same header reverses the order to descending.
                grid.ClickHeader(1);
                Assert.Equal(new[] { "100", "33", "10", "9", "2" }, Column(grid, 1));
                Assert.Equal(SortOrder.Descending, grid.SortOrder);
                Assert.Equal("tip of 100", grid.Rows[0].Cells[1].ToolTipText);

                // RefreshSort reapplies the current descending sort. The top row, changed to "1",
                // drops to the bottom and keeps its tooltip.
                grid.Rows[0].Cells[1].Value = "1";
                grid.RefreshSort();
                Assert.Equal(new[] { "33", "10", "9", "2", "1" }, Column(grid, 1));
                Assert.Equal("tip of 100", grid.Rows[4].Cells[1].ToolTipText);

                // Sort on another column after a header click sorts by that column.
                grid.Sort(grid.Columns[0], System.ComponentModel.ListSortDirection.Descending);
                // An explicit Sort on the ID column replaces the header-click sort, and the IDs
                // come back as text through Column.
                Assert.Equal(new[] { "5", "4", "3", "2", "1" }, Column(grid, 0));
            }

            // Rows that share an ID (here none) keep their own values.
            grid = Grid(0);
            // Both rows have a null ID and are added in reverse order, so the sort has to swap
            // them by the value column alone.
            grid.Rows.Add(null, "b");
            grid.Rows.Add(null, "a");
            using (Form form = Ui.Show(grid))
            {
                grid.ClickHeader(1);
                Assert.Equal(new[] { "a", "b" }, Column(grid, 1));
            }
        }

        [Fact]
        public void RowComparer_OrdersNullsFirst_ThenNumbersDatesAndText()
        {
            // Column 1 holds null, two date strings, a decimal, a negative number and DBNull. The
            // comparer is used directly, without showing the grid.
            TestGrid grid = Grid(0);
            grid.Rows.Add(1, null);
            grid.Rows.Add(2, "2026-03-01");
            grid.Rows.Add(3, "2025-12-31");
            grid.Rows.Add(4, "1.5");
            grid.Rows.Add(5, "-3");
            grid.Rows.Add(6, DBNull.Value);
            AdvDataGridView.AdvDataGridViewComparer comparer = new AdvDataGridView.AdvDataGridViewComparer(1, System.ComponentModel.ListSortDirection.Ascending);
            DataGridViewRow[] rows = grid.Rows.Cast<DataGridViewRow>().ToArray();
            // Null sorts before DBNull, DBNull before the negative number, and -3 before 1.5.
            // Between the two date strings, the earlier date sorts first.
            Assert.True(comparer.Compare(rows[0], rows[5]) < 0);
            Assert.True(comparer.Compare(rows[5], rows[4]) < 0);
            Assert.True(comparer.Compare(rows[4], rows[3]) < 0);
            Assert.True(comparer.Compare(rows[2], rows[1]) < 0);
            // A null row sorts before any row.
            Assert.True(comparer.Compare(null, rows[0]) < 0);
            // Order can be changed on an existing comparer. Descending flips the sign, so -3 now
            // sorts after 1.5.
            comparer.Order = System.ComponentModel.ListSortDirection.Descending;
            Assert.True(comparer.Compare(rows[4], rows[3]) > 0);
        }

        [Fact]
        public void Rows_PaintInAlternatingColours_SortedHeaderShowsTheArrow()
        {
            TestGrid grid = Grid(4);
            // The assertions below show row 0 painted in the first colour and row 1 in the second.
            grid.RowsColorsCollection.Add(Color.FromArgb(255, 200, 0));
            grid.RowsColorsCollection.Add(Color.FromArgb(0, 200, 255));
            // With row headers hidden, column 0 begins at the grid's left edge. Column 1 is made
            // wide enough to hold a 16-pixel strip at the right of its header.
            grid.RowHeadersVisible = false;
            grid.Columns[1].Width = 150;
            using (Form form = Ui.Show(grid))
            {
                grid.ClickHeader(1);
                using (Bitmap bmp = Ui.Draw(grid))
                {
                    // Each pixel is sampled 4 pixels inside the cell's bottom-right corner, away
                    // from the cell border and the left-aligned text.
                    Rectangle first = grid.GetCellDisplayRectangle(0, 0, false), second = grid.GetCellDisplayRectangle(0, 1, false);
                    Assert.Equal(Color.FromArgb(255, 200, 0).ToArgb(), bmp.GetPixel(first.Right - 4, first.Bottom - 4).ToArgb());
                    Assert.Equal(Color.FromArgb(0, 200, 255).ToArgb(), bmp.GetPixel(second.Right - 4, second.Bottom - 4).ToArgb());

                    // Row index -1 gives the header cell. The rightmost 16 pixels of the sorted
                    // column's header must contain the arrow colour; the same strip on the
                    // unsorted column 0 must not.
                    Rectangle header = grid.GetCellDisplayRectangle(1, -1, false);
                    Rectangle arrow = new Rectangle(header.Right - 16, header.Top, 16, header.Height);
                    Func<Color, bool> arrowColour = c => c.R == 21 && c.G == 66 && c.B == 139;
                    Assert.True(Ui.Any(bmp, arrow, arrowColour));
                    Rectangle other = grid.GetCellDisplayRectangle(0, -1, false);
                    Assert.False(Ui.Any(bmp, new Rectangle(other.Right - 16, other.Top, 16, other.Height), arrowColour));
                }
            }
        }

        [Fact]
        public void ComboBoxCell_FillsFromATable_AndSelectsByItemTagValueOrIndex()
        {
            TestGrid grid = Grid(1);
            // The combo column is added after Grid has made its row, so that row gets a cell built
            // from the AdvDataGridViewComboBoxCell template.
            DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn { Name = "Colour", CellTemplate = new AdvDataGridViewComboBoxCell() };
            grid.Columns.Add(column);
            using (Form form = Ui.Show(grid))
            {
                AdvDataGridViewComboBoxCell cell = (AdvDataGridViewComboBoxCell)grid.Rows[0].Cells["Colour"];
                // The assertions below show that items take their displayed value from Name and
                // their tag from Id, and that the first item's BackColor is opaque red.
                cell.Fill(ControlTests.Colours(), "Name", "Id", "Back", "Fore");
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), ((Item)cell.Items[0]).BackColor);

                // The setters select the matching Item as the cell's Value.
                cell.SelectedItemTag = 2;
                Assert.Same(cell.Items[1], cell.Value);
                Assert.Same(cell.Items[1], cell.SelectedItem);
                // The getters all derive from the same Value, so after setting the tag they report
                // item 1 as the item, its tag, its value and its index.
                Assert.Equal(2, cell.SelectedItemTag);
                Assert.Equal("Green", cell.SelectedItemValue);
                Assert.Equal(1, cell.SelectedIndex);
                cell.SelectedItemValue = "Red";
                Assert.Same(cell.Items[0], cell.Value);
                cell.SelectedItem = cell.Items[1];
                Assert.Same(cell.Items[1], cell.Value);
                cell.SelectedIndex = 0;
                Assert.Same(cell.Items[0], cell.Value);
                Assert.Equal("Red", cell.FormattedValue);
                // An index past the end of Items sets Value to null without throwing.
                cell.SelectedIndex = 5;
                Assert.Null(cell.Value);

                // A null field name makes Fill throw a plain Exception with this message.
                // Assert.Throws checks the exact type, so a subclass would fail here.
                Exception ex = Assert.Throws<Exception>(() => cell.Fill(ControlTests.Colours(), null, "Id", "Back", "Fore"));
                Assert.Equal("Invalid Input Parameters.", ex.Message);
            }
        }

        [Fact]
        public void ComboBoxCell_ReadsBackAnItemPickedInItsEditor_AndPaintsItsColour()
        {
            TestGrid grid = Grid(1);
            grid.Columns.Add(new DataGridViewComboBoxColumn { Name = "Colour", CellTemplate = new AdvDataGridViewComboBoxCell(), Width = 120 });
            using (Form form = Ui.Show(grid))
            {
                AdvDataGridViewComboBoxCell cell = (AdvDataGridViewComboBoxCell)grid.Rows[0].Cells["Colour"];
                cell.Fill(ControlTests.Colours(), "Name", "Id", "Back", "Fore");
                // The cell starts on tag 1 (item 0); the editor then picks index 1. Moving
                // CurrentCell to another cell ends the edit and commits the pick to the cell.
                cell.SelectedItemTag = 1;
                grid.CurrentCell = cell;
                grid.BeginEdit(false);
                ((ComboBox)grid.EditingControl).SelectedIndex = 1;
                grid.CurrentCell = grid.Rows[0].Cells[0];
                // Lets the messages queued by ending the edit run before the cell is read.
                Application.DoEvents();

                Assert.Same(cell.Items[1], cell.SelectedItem);
                Assert.Equal(2, cell.SelectedItemTag);
                Assert.Equal(1, cell.SelectedIndex);
                using (Bitmap bmp = Ui.Draw(grid))
                {
                    // Once painted, the cell must contain a pixel with a high green and low red
                    // and blue channels.
                    Assert.True(Ui.Any(bmp, grid.GetCellDisplayRectangle(cell.ColumnIndex, 0, false), c => c.G > 200 && c.R < 60 && c.B < 60));
                }
            }
        }
    }
}
