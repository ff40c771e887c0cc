/*
 * Tests the static MyLog against a real form and rich text box. The constructor binds a fresh box
 * and a unique file-name part for each test. Each test writes through MyLog, then checks the box
 * lines, their colors and the file at LastfilePath against each other. Dispose resets the admin
 * check, the line limit and the file-name binding so no setting leaks into the next test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Unique.Macro.Util.Logger;
using Xunit;

namespace Macro.Util.Tests
{
    // MyLog is static: all of its tests stay in this one class so they never run in parallel.
    public class MyLogTests : IDisposable
    {
        /// <summary>
        /// Matches a leading clock stamp such as "09:05:03.120", which every box and file line
        /// begins with.
        /// </summary>
        private const string Time = @"^\d\d:\d\d:\d\d\.\d\d\d";

        private readonly Form form = new Form();
        private readonly RichTextBox box = new RichTextBox();

        public MyLogTests()
        {
            form.Controls.Add(box);
            // Reading Handle forces the window handle to be created without ever showing the form.
            IntPtr handle = form.Handle; // BeginInvoke needs the form's handle
            // a new file name part each test, so each test reads only its own file
            MyLog.SetUITextBinding(box, form, true, Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            // Clears the field directly so admin lines written by later tests are not filtered by
            // this test's check.
            MyLog.fCheckAdminByLog = null;
            MyLog.SetUIMaxLines(1000);
            MyLog.SetFilNameBinding("");
            form.Dispose();
        }

        /// <summary>
        /// Selects the first character of the line, its timestamp, and reads that character's
        /// color; the line must not be empty.
        /// </summary>
        private Color ColorOfLine(int index)
        {
            box.Select(box.GetFirstCharIndexFromLine(index), 1);
            return box.SelectionColor;
        }

        [Fact]
        public void WritesTimestampedColouredLinesIntoBoxAndFile()
        {
            MyLog.WriteLine(LogOwner.LOG, "red", Color.Red);
            MyLog.WriteLine(LogOwner.LOG, "blue");
            MyLog.WriteLine(LogOwner.LOG, "black {0}", 1);
            MyLog.Add(LogOwner.LOG, "green {0}", 2);

            Assert.Equal(4, box.Lines.Length);
            Assert.Matches(Time + @" : \[LOG\] red$", box.Lines[0]);
            Assert.EndsWith("[LOG] black 1", box.Lines[2]);
            Assert.EndsWith("[LOG] green 2", box.Lines[3]);
            // Expected colors: an explicit Red, Blue for plain WriteLine, Black for formatted
            // WriteLine, and Green for Add.
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.Black, Color.Green },
                new[] { ColorOfLine(0), ColorOfLine(1), ColorOfLine(2), ColorOfLine(3) });
            // The file must hold exactly the box lines, so nothing is written to one and not the
            // other.
            Assert.Equal(box.Lines, File.ReadAllLines(MyLog.LastfilePath));
        }

        [Fact]
        public void LineFromWorkerThreadReachesBoxOnceUiPumps()
        {
            Thread worker = new Thread(() => MyLog.WriteLine(LogOwner.LOG, "from worker"));
            worker.Start();
            worker.Join();
            // After Join the worker's line is still missing, because it waits for the UI thread to
            // process its queued call.
            Assert.Empty(box.Text);

            // The test relies on Delay pumping pending messages, which lets the queued line reach
            // the box.
            MyLog.Delay(200);

            Assert.EndsWith("[LOG] from worker", Assert.Single(box.Lines));
            Assert.EndsWith("[LOG] from worker", Assert.Single(File.ReadAllLines(MyLog.LastfilePath)));
        }

        [Fact]
        public void AdminLinesFollowTheBoundCheck()
        {
            // With the check returning false, the ADMIN_UI line is dropped from both the box and
            // the file, as the file check below shows.
            MyLog.SetAdminFncBinding((MyLog.CheckAdminByLog)(() => false));
            MyLog.WriteLine(LogOwner.LOG, "hidden", LogType.ADMIN_UI);
            Assert.Empty(box.Text);

            MyLog.SetAdminFncBinding((MyLog.CheckAdminByLog)(() => true));
            MyLog.WriteLine(LogOwner.LOG, "shown", LogType.ADMIN_UI);

            // Admin lines use " // " between stamp and owner, where plain lines use " : ".
            Assert.Matches(Time + @" // \[LOG\] shown$", Assert.Single(box.Lines));
            Assert.Equal(box.Lines, File.ReadAllLines(MyLog.LastfilePath));
        }

        [Fact]
        public void BoxPastMaxLinesIsClearedAndClearEmptiesIt()
        {
            MyLog.SetUIMaxLines(2);
            for (int i = 1; i <= 4; i++)
            {
                MyLog.WriteLine(LogOwner.LOG, "line " + i);
            }
            Assert.EndsWith("line 4", Assert.Single(box.Lines));

            MyLog.Clear();
            Assert.Empty(box.Text);
        }

        [Fact]
        public void WritesFileUnderLogFolderByDateOrBoundName()
        {
            // Passing true writes a dashed separator line instead of the given text, so "x" never
            // reaches the file.
            MyLog.Write_FILE("text", false);
            MyLog.Write_FILE("x", true);
            // The default name is LOG\Log_ followed by this test's unique part and today's date,
            // e.g. LOG\Log_<part>2000-01-31.txt.
            Assert.EndsWith("LOG\\Log_" + MyLog.m_addname + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", MyLog.LastfilePath);
            Assert.Equal(new[] { "text", "--------------------------------------------" }, File.ReadAllLines(MyLog.LastfilePath));

            string name = "named" + MyLog.m_addname;
            // A bound name replaces the dated one; it includes m_addname so the file is still
            // unique to this test.
            MyLog.SetFilNameBinding("\\" + name);
            MyLog.Write_FILE("bound", false);
            Assert.EndsWith("LOG\\" + name + ".txt", MyLog.LastfilePath);
            Assert.Equal(new[] { "bound" }, File.ReadAllLines(MyLog.LastfilePath));
        }

        [Fact]
        public void ExceptionsWriteRedTitleMessageAndStackTrace()
        {
            Exception ex;
            try
            {
                throw new InvalidOperationException("boom");
            }
            catch (Exception e)
            {
                ex = e;
            }

            // The three calls cover a title with a stack trace, joined values with a trace, and a
            // title without a trace.
            MyLog.Exception(LogOwner.LOG, ex, "title");
            MyLog.Exception(LogOwner.LOG, ex, "v1", "v2");
            MyLog.ExceptionMsg(LogOwner.LOG, ex, "only");

            string[] lines = box.Lines;
            Assert.EndsWith("[LOG] title: title", lines[0]);
            Assert.EndsWith("[LOG] message: boom", lines[1]);
            Assert.Contains(nameof(ExceptionsWriteRedTitleMessageAndStackTrace), lines[2]);
            Assert.Contains(" : [LOG] v1 / v2", box.Text);
            // One "message: boom" line is written per call, three in all.
            Assert.Equal(3, lines.Count(l => l.EndsWith("[LOG] message: boom")));
            // ExceptionMsg ends on the message, with no stack trace
            Assert.EndsWith("[LOG] title: only", lines[lines.Length - 2]);
            Assert.EndsWith("[LOG] message: boom", lines[lines.Length - 1]);
            // Exception lines are drawn in red.
            Assert.Equal(Color.Red, ColorOfLine(lines.Length - 1));
        }

        [Fact]
        public void WaitsLastAtLeastTheirTime()
        {
            Stopwatch sw = Stopwatch.StartNew();
            MyLog.Delay(50);
            Assert.True(sw.ElapsedMilliseconds >= 50);

            sw.Restart();
            // off the form's thread: its synchronization context is pumped only by a message loop
            Task.Run(() => MyLog.taskDelay(50)).Wait();
            Assert.True(sw.ElapsedMilliseconds >= 50);

            sw.Restart();
            // The argument is in microseconds: 5000 µs is 5 ms, compared as fractional
            // milliseconds.
            MyLog.DelayUs(5000);
            Assert.True(sw.Elapsed.TotalMilliseconds >= 5);
        }

        [Fact]
        public void DebugModeTurnsOnAfterMoreThanFiveCalls()
        {
            // Five calls leave debug mode off and the sixth turns it on; the test assumes no
            // earlier call in this process.
            for (int i = 0; i < 5; i++)
            {
                MyLog.SettmpAdmin();
            }
            Assert.False(MyLog.isDebugMode());

            MyLog.SettmpAdmin();
            Assert.True(MyLog.isDebugMode());
        }
    }
}
