/*
 * Builds and runs one demo window that puts the library's grid, combo box, text box, radio button
 * and tree list side by side, each filled with sample data. Main turns on visual styles and runs
 * the form made by CreateForm. CreateForm sets up each control in turn, wires its events, and then
 * adds all six controls to the form.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HelperLibrary;
using HelperLibrary.TreeList;

namespace HelperLibrary.Example
{
    /// <summary>
    /// One window built from the library's controls, as a caller uses them.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, for example for the
        /// clipboard and common dialogs.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Must run before any control is created, so that the controls take the visual-style
            // look.
            Application.EnableVisualStyles();
            Application.Run(CreateForm());
        }

        private static Form CreateForm()
        {
            Form form = new Form { Text = "HelperLibrary example", Width = 900, Height = 520 };

            // A grid of unbound rows: a header click sorts them, each row keeping its cells.
            AdvDataGridView grid = new AdvDataGridView { Left = 10, Top = 10, Width = 500, Height = 420, AllowUserToAddRows = false };
            grid.Columns.Add("ID", "ID");
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Amount", "Amount");
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // Under Mono a column has no font unless it is set; printing measures with it.
                column.DefaultCellStyle.Font = grid.Font;
            }
            grid.ColumnIDCaption = "ID";
            // A fixed seed gives the same Amount column on each run of the same runtime. Next(1,
            // 1000) yields 1 to 999, because the upper bound is exclusive.
            Random random = new Random(7);
            for (int i = 1; i <= 36; i++)
            {
                grid.Rows.Add(i, "Item " + i, random.Next(1, 1000));
            }
            grid.RowsColorsCollection.Add(Color.FromArgb(235, 245, 255));
            grid.RowsColorsCollection.Add(Color.FromArgb(255, 250, 230));

            Button preview = new Button { Text = "Print preview", Left = 10, Top = 440, Width = 120 };
            // With Auto, the grid picks the orientation that needs fewer pages.
            preview.Click += (s, e) => grid.Print(true, PrintPageOrientation.Auto, "HelperLibrary example", true, true, true, false);
            grid.Error += (s, e) => MessageBox.Show(e.Tag.Message, "Print");

            // A combo box whose items carry their own colours.
            DataTable colours = new DataTable();
            colours.Columns.Add("Name");
            colours.Columns.Add("Id", typeof(int));
            colours.Columns.Add("Back");
            colours.Rows.Add("Sky", 1, "87CEEB");
            colours.Rows.Add("Gold", 2, "FFD700");
            colours.Rows.Add("Salmon", 3, "FA8072");
            AdvComboBox combo = new AdvComboBox { Left = 530, Top = 10, Width = 200 };
            combo.Fill(colours, "Name", "Id", "Back", null);
            combo.SelectedItemName = "Gold";

            // A numeric text box that restores the last valid number.
            AdvTextBox number = new AdvTextBox { Left = 530, Top = 45, Width = 200, Text = "12.5" };
            ErrorProvider errors = new ErrorProvider();
            // A null message becomes an empty string, which clears the ErrorProvider's mark beside
            // the box.
            number.ErrorProviderMessage += (s, e) => errors.SetError(number, e.Message ?? string.Empty);
            // The handler is attached before Numeric and AutoCorrectNumber are switched on, so any
            // message raised by setting them already reaches the ErrorProvider.
            number.Numeric = true;
            number.AutoCorrectNumber = true;

            AdvRadioButton radio = new AdvRadioButton { Left = 530, Top = 80, Width = 200, Text = "Coloured option", ExtraColor = Color.SeaGreen, Checked = true };

            // A tree list with two columns.
            HelperLibrary.TreeList.TreeListView tree = new HelperLibrary.TreeList.TreeListView { Left = 530, Top = 120, Width = 330, Height = 150, BackColor = Color.White };
            // Column i shows cell i of each node: the name in cell 0 and the size in cell 1. Each
            // column keeps the default width of 100.
            tree.Columns.Add(new TreeListColumn("name", "Name"));
            tree.Columns.Add(new TreeListColumn("size", "Size"));
            foreach (string name in new[] { "src", "tests", "README.md" })
            {
                Node node = new Node(name);
                // The constructor fills cell 0, and reading index 1 creates the missing cell. The
                // size is derived from the name: "src" gives 9 kB and "README.md" gives 27 kB.
                node[1].Caption = (name.Length * 3) + " kB";
                tree.Nodes.Add(node);
            }

            form.Controls.AddRange(new Control[] { grid, preview, combo, number, radio, tree });
            return form;
        }
    }
}
