using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using HelperLibrary.ScheduleEngine;
using Xunit;

// Windows Forms controls share one display: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelperLibrary.Tests
{
    /// <summary>
    /// An action as a caller writes one: it counts its runs. Actions compare by Id; Equals also
    /// compares Name, so an action of the same Id and another Name is a changed one.
    /// </summary>
    public class TestAction : IScheduleAction
    {
        public TestAction(int id, int? scheduleID = null, string name = "")
        {
            this.Id = id;
            this.ScheduleID = scheduleID;
            this.Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Runs;

        public ScheduleBase Schedule { get; set; }
        public int? ScheduleID { get; private set; }
        public ScheduleActionState State { get; private set; }
        public bool Cancel { get; set; }
        public bool ShouldRun { get { return true; } }

        public event RunWorkerCompletedEventHandler ActionCompleted;
        public event EventHandler ActionLaunched;
        public event EventHandler EnableChanged;
        public event EventHandler StateChanged;

        public void InvokeAction()
        {
            this.State = ScheduleActionState.Running;
            if (this.ActionLaunched != null) this.ActionLaunched(this, EventArgs.Empty);
            Interlocked.Increment(ref this.Runs);
            this.State = ScheduleActionState.Idle;
            if (this.ActionCompleted != null) this.ActionCompleted(this, new RunWorkerCompletedEventArgs(null, null, false));
        }

        public int CompareTo(IScheduleAction other)
        {
            return other == null ? 1 : this.Id.CompareTo(((TestAction)other).Id);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as IScheduleAction);
        }

        public override bool Equals(object obj)
        {
            TestAction other = obj as TestAction;
            return other != null && other.Id == this.Id && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Id;
        }
    }

    /// <summary>
    /// A second kind of action, for RemoveActions&lt;T&gt; and UpdateActions&lt;T&gt;.
    /// </summary>
    public class OtherAction : TestAction
    {
        public OtherAction(int id, int? scheduleID = null, string name = "") : base(id, scheduleID, name) { }
    }

    /// <summary>
    /// Gives the tests a grid's header click as a mouse click makes it, and the page counts of
    /// its print layout.
    /// </summary>
    public class TestGrid : AdvDataGridView
    {
        public void ClickHeader(int column)
        {
            this.OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(column, -1, 5, 5,
                new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        }

        public int TotalPages { get { return this.totalPages; } }
        public int TotalSubPages { get { return this.totalSubPages; } }
    }

    public static class Ui
    {
        /// <summary>
        /// Shows the control on its own form, as a caller's window holds it.
        /// </summary>
        public static Form Show(Control control, int width = 600, int height = 400)
        {
            Form form = new Form { Width = width, Height = height, StartPosition = FormStartPosition.Manual };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static Bitmap Draw(Control control)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
            return bmp;
        }

        /// <summary>
        /// True when a pixel of the area passes the test.
        /// </summary>
        public static bool Any(Bitmap bmp, Rectangle area, Func<Color, bool> test)
        {
            area.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (test(bmp.GetPixel(x, y))) return true;
            return false;
        }

        /// <summary>
        /// Waits until the condition holds, for at most the given time.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
