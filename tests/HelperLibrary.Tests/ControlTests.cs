/*
 * Tests of the AdvComboBox, AdvRadioButton and AdvTextBox controls, each shown on a form, and of
 * ThreadTimer. The control tests set properties and read back the selection, the colours, the text
 * or pixels of the drawn control. The timer tests wait for callbacks with a time limit. They also
 * use small subclasses to call protected members directly: OnKeyUp and InternalWork.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HelperLibrary.Tests
{
    public class ControlTests
    {
        private class TestTextBox : AdvTextBox
        {
            /// <summary>
            /// OnKeyUp is protected; this lets the test send key releases without a keyboard.
            /// </summary>
            public void PressKey(Keys key) { this.OnKeyUp(new KeyEventArgs(key)); }
        }

        /// <summary>
        /// Two colour rows; Back and Fore hold hex RGB text, and Id is the item tag.
        /// </summary>
        internal static DataTable Colours()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Back");
            table.Columns.Add("Fore");
            table.Rows.Add("Red", 1, "FF0000", "FFFFFF");
            table.Rows.Add("Green", 2, "00FF00", "000000");
            return table;
        }

        [Fact]
        public void ComboBox_FillsFromATable_SelectsByNameOrTag_AndTakesTheItemColours()
        {
            AdvComboBox box = new AdvComboBox();
            using (Form form = Ui.Show(box))
            {
                box.Fill(Colours(), "Name", "Id", "Back", "Fore");
                Assert.Equal(2, box.Items.Count);
                // Six hex digits give an opaque colour, so "00FF00" becomes alpha 255 green.
                Assert.Equal(Color.FromArgb(255, 0, 255, 0), ((Item)box.Items[1]).BackColor);

                // Selecting by name sets the index and tag, and gives the box the item's back and
                // fore colours.
                box.SelectedItemName = "Green";
                Assert.Equal(1, box.SelectedIndex);
                Assert.Equal(2, box.SelectedItemTag);
                Assert.Equal(Color.FromArgb(255, 0, 255, 0), box.BackColor);
                Assert.Equal(Color.FromArgb(255, 0, 0, 0), box.ForeColor);

                box.SelectedItemTag = 1;
                Assert.Equal("Red", box.SelectedItemName);
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), box.BackColor);

                // An unknown name clears the selection: index -1 and a null tag.
                box.SelectedItemName = "Blue";
                Assert.Equal(-1, box.SelectedIndex);
                Assert.Null(box.SelectedItemTag);

                DataTable bad = Colours();
                bad.Rows.Add("Bad", 3, "not a colour", "000000");
                // A colour text that can't be read makes Fill throw a plain Exception that carries
                // the FormatException.
                Exception ex = Assert.Throws<Exception>(() => box.Fill(bad, "Name", "Id", "Back", "Fore"));
                Assert.Equal("Invalid Input Parameters.", ex.Message);
                Assert.IsType<FormatException>(ex.InnerException);
            }
        }

        [Fact]
        public void RadioButton_PaintsItsCircleInExtraColour_AndTheDotInverted()
        {
            AdvRadioButton radio = new AdvRadioButton { Text = "Option", ExtraColor = Color.Red, Checked = true, BackColor = Color.White };
            using (Form form = Ui.Show(radio, 200, 80))
            using (Bitmap bmp = Ui.Draw(radio))
            {
                // The 14 by 14 square at the left padding, centred in height, is where the test
                // looks for the circle.
                Rectangle circle = new Rectangle(radio.Padding.Left, (radio.Height - 14) / 2, 14, 14);
                Assert.True(Ui.Any(bmp, circle, c => c.R > 200 && c.G < 120 && c.B < 120));
                // The dot is expected near cyan, the inverse of the red ExtraColor.
                Assert.True(Ui.Any(bmp, circle, c => c.R < 120 && c.G > 150 && c.B > 150));

                // With a transparent ExtraColor no red is drawn in the circle.
                radio.ExtraColor = Color.Transparent;
                using (Bitmap plain = Ui.Draw(radio))
                {
                    Assert.False(Ui.Any(plain, circle, c => c.R > 200 && c.G < 120 && c.B < 120));
                }
            }
        }

        [Fact]
        public void TextBox_ChecksNumbers_RestoresTheLastValidOne_AndRemembersEntries()
        {
            // The invariant culture makes "12.5" a valid number with '.' as the decimal point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            TestTextBox box = new TestTextBox();
            string message = "none";
            box.ErrorProviderMessage += (s, e) => message = e.Message;
            using (Form form = Ui.Show(box))
            {
                box.Numeric = true;
                box.Text = "12.5";
                // A valid number sends a null message, which clears the "none" set before.
                Assert.Null(message);

                box.Text = "abc";
                Assert.Equal("Not a valid Number.", message);
                // With AutoCorrectNumber off, the bad text stays in the box.
                Assert.Equal("abc", box.Text);

                box.AutoCorrectNumber = true;
                // Turning AutoCorrectNumber on puts back the last valid number at once.
                Assert.Equal("12.5", box.Text);
                box.Text = "x1";
                Assert.Equal("12.5", box.Text);

                box.RememberHistory = true;
                box.Text = "42";
                box.PressKey(Keys.Enter);
                // Enter twice on "42" stores it once, and "43" with a letter key is not stored.
                box.PressKey(Keys.Enter);
                box.Text = "43";
                box.PressKey(Keys.A);
                Assert.Equal(new[] { "42" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<string>(box.AutoCompleteCustomSource)));
            }
        }

        private class TickTimer : ThreadTimer
        {
            public TickTimer(TimerCallback callback) : base(callback, 50) { }
            /// <summary>
            /// InternalWork is protected; Tick runs one timer pass on the caller's thread.
            /// </summary>
            public void Tick() { this.InternalWork(null); }
        }

        [Fact]
        public void Timer_CallsBackAfterTheInterval_StopsAndStartsAgain()
        {
            int calls = 0;
            ThreadTimer timer = new ThreadTimer(state => Interlocked.Increment(ref calls), 200, 50);
            Assert.Equal(ThreadTimerState.Stopped, timer.TimerState);
            DateTime started = DateTime.Now;
            timer.Start();
            Assert.Equal(ThreadTimerState.Running, timer.TimerState);
            Assert.True(Ui.WaitFor(() => calls >= 1, 3000));
            // The first callback is not expected sooner than 150 ms after Start.
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(150));
            // While running, Start and setting IntervalMilliseconds both throw.
            Assert.Throws<ProgramException>(() => timer.Start());
            Assert.Throws<ProgramException>(() => timer.IntervalMilliseconds = 500);

            timer.Stop(false);
            Assert.Equal(ThreadTimerState.Stopped, timer.TimerState);
            int stoppedAt = calls;
            Thread.Sleep(400);
            // No callback comes in the 400 ms after Stop(false).
            Assert.Equal(stoppedAt, calls);

            timer.Start();
            Assert.True(Ui.WaitFor(() => calls > stoppedAt, 3000));
            timer.Dispose();
            // Start after Dispose throws.
            Assert.Throws<ProgramException>(() => timer.Start());

            // Stop(true) after a callback has ended leaves the thread that ran it alone.
            bool finished = false;
            TickTimer ticked = new TickTimer(state => { });
            using (ManualResetEvent ticking = new ManualResetEvent(false), go = new ManualResetEvent(false))
            {
                // ticking signals that Tick has returned before Stop(true) is called, and go lets
                // the worker finish only after Stop.
                Thread worker = new Thread(() => { ticked.Tick(); ticking.Set(); go.WaitOne(); finished = true; });
                worker.Start();
                ticking.WaitOne();
                ticked.Stop(true);
                go.Set();
                worker.Join();
            }
            Assert.True(finished);
        }

        [Fact]
        public void Timer_RejectsBadIntervals_AndReportsCallbackErrors()
        {
            Assert.Throws<ProgramException>(() => new ThreadTimer(state => { }, 0));
            // The constructor accepts 50 and 100, but Start then throws.
            Assert.Throws<ProgramException>(() => new ThreadTimer(state => { }, 50, 100).Start());

            Exception error = null;
            ThreadTimer failing = new ThreadTimer(state => { throw new InvalidOperationException("boom"); }, 50);
            // The Error event's Tag carries the exception the callback threw.
            failing.Error += (s, e) => error = e.Tag;
            failing.Start();
            Assert.True(Ui.WaitFor(() => error != null, 3000));
            failing.Dispose();
            Assert.Equal("boom", error.Message);

            // Without an Error handler the error is written to Trace, with its inner exceptions.
            System.IO.StringWriter text = new System.IO.StringWriter();
            System.Diagnostics.TextWriterTraceListener listener = new System.Diagnostics.TextWriterTraceListener(text);
            System.Diagnostics.Trace.Listeners.Add(listener);
            ThreadTimer traced = new ThreadTimer(state => { throw new ProgramException("outer", new InvalidOperationException("inner cause")); }, 50);
            traced.Start();
            // The trace text is polled until the inner message has been written.
            bool written = Ui.WaitFor(() => { lock (text) return text.ToString().Contains("inner cause"); }, 3000);
            traced.Dispose();
            // Removing the listener keeps later trace output out of this writer.
            System.Diagnostics.Trace.Listeners.Remove(listener);
            Assert.True(written);
            // The outer exception is written as its full type name, a colon and its message.
            Assert.Contains("HelperLibrary.ProgramException: outer", text.ToString());
        }
    }
}
