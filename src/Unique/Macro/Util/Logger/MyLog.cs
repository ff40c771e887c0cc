/*
 * Formats timestamped log lines tagged with a LogOwner, shows them in a bound RichTextBox and
 * appends them to a daily text file in a LOG folder beside the entry assembly. Static fields set
 * by the Set...Binding methods hold the state that every call shares. Calls from worker threads
 * are posted back to the form's UI thread before touching the box. The class also has blocking and
 * async delay helpers and a counter that switches debug mode on.
 */
using System;

using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;

using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace Unique.Macro.Util.Logger
{
    public class MyLog
    {
        public delegate void WriteLogInfo(string name, string text, object obj = null);

        public delegate bool CheckAdminByLog();
        /// <summary>
        /// Checked only for ADMIN_UI lines while a text box is bound: if it is null or returns
        /// false, the line is dropped from the box and from the file.
        /// </summary>
        public static CheckAdminByLog fCheckAdminByLog = null;

        private WriteLogInfo fWriteLogInfo = null;

        /// <summary>
        /// When not blank this replaces the default "\Log_&lt;m_addname&gt;&lt;date&gt;" name. It
        /// is appended directly to the LOG folder path, so it needs its own leading backslash, as
        /// the default has.
        /// </summary>
        private static string filename = "";
        public static string LastfilePath = "";
        private static RichTextBox logText = null;
        /// <summary>
        /// Starts true, so file logging already works before SetUITextBinding is called.
        /// </summary>
        private static bool filesave = true;

        /// <summary>
        /// Serialises file appends, because log lines can come from several threads at once.
        /// </summary>
        private static ReaderWriterLockSlim logFileLock = new ReaderWriterLockSlim();

        private static Form parentform = null;

        public static bool AllowConsoleMode = false;

        public static void SetAdminFncBinding(Object obj)
        {
            // The cast throws if obj is not a CheckAdminByLog delegate.
            fCheckAdminByLog = (CheckAdminByLog)obj;
        }

        /// <summary>
        /// 외부 컨트롤과 맵핑한다.
        /// 목표는 이게 가장 나중에 들어와야 한다.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="getfilename"></param>
        public static void SetUITextBinding(Object obj, Form form, bool savefile = true, string AddFileName = "")
        {
            // obj must be a RichTextBox, and form must be set along with it, because Write_UI uses
            // parentform whenever logText is not null.
            logText = (RichTextBox)obj;
            parentform = form;
            filesave = savefile;
            m_addname = AddFileName;
        }

        public static void SetFilNameBinding(string name)
        {
            filename = name;
        }

        public static void SetUIMaxLines(int Max)
        {
            MaxLines = Max;
        }

        /// <summary>
        /// When the box has more lines than this, it is cleared completely rather than trimmed.
        /// With 1000, the write that finds 1001 lines empties the box and its line becomes the
        /// first.
        /// </summary>
        private static int MaxLines = 1000;



        public static string m_addname = "";
        private static void Write_UI(LogOwner logowner, string msg, Color color, LogType logtype = LogType.UI)
        {
            
            try
            {
                string UILOG = "";

                if(logtype == LogType.ADMIN_UI)
                {
                    // The " // " separator marks admin lines; normal lines use " : ". Only the time
                    // goes through the DateTime format string, so a LogOwner name stays as it is.
                    UILOG = DateTime.Now.ToString("HH:mm:ss.fff") + " // [" + logowner.ToString() + "] " + msg;
                }
                else
                {
                    UILOG = DateTime.Now.ToString("HH:mm:ss.fff") + " : [" + logowner.ToString() + "] " + msg;
                }

                if(logText != null)
                {
                    if(logtype == LogType.ADMIN_UI)
                    {
                        if (fCheckAdminByLog == null || fCheckAdminByLog() == false)
                            return;
                    }

                    // From another thread, the same call is queued on the UI thread and this call
                    // returns. The re-posted call rebuilds the timestamp and does the file write,
                    // so each line is still written to the file only once.
                    if(parentform.InvokeRequired)
                    {
                        parentform.BeginInvoke(new MethodInvoker(delegate ()
                        {
                            Write_UI(logowner, msg, color, logtype);
                        }));

                        return;
                    }
                    else
                    {
                        int nowlines = logText.Lines.Length;

                        {
                            ///== MAX라인이 넘어가는 경우, 지워지는 코드에서 시간소요가 많이 발생(5000라인 지우는데 100ms 소요)
                            if (nowlines > MaxLines)
                            {
                                logText.Clear();
                                nowlines = 0;
                            }
                            ///==
                        }

                        logText.SelectionColor = color;

                        // The first line goes in without a leading CRLF, so the box never starts
                        // with an empty line.
                        if (nowlines == 0)
                            logText.AppendText(UILOG);
                        else
                            logText.AppendText("\r\n" + UILOG);

                        logText.ScrollToCaret();
                    }
                }
                
                if (filesave == true)
                {
                    // Runs whether or not a text box is bound, so file logging also works when
                    // there is no UI.
                    Write_FILE(UILOG, false);
                }
            }
            catch
            {
                // 로그 오류는 무시한다
            }

        }

        public static void WriteLine(LogOwner logowner, string message, Color color, LogType logtype = LogType.UI)
        {
            Write_UI(logowner, message, color, logtype);
        }

        public static void WriteLine(LogOwner logowner, string message,LogType logtype = LogType.UI)
        {
            Write_UI(logowner, message, Color.Blue, logtype);
        }

        public static void WriteLine(LogOwner logowner, string format, params object[] arg)
        {
            Write_UI(logowner, string.Format(format, arg), Color.Black, LogType.UI);
        }

        public static void Add(LogOwner logowner, string format, params object[] arg)
        {
            Write_UI(logowner, string.Format(format, arg), Color.Green, LogType.UI);
        }

        public static void Clear()
        {
            if (logText != null)
            {
                logText.Clear();
            }
        }
        public static void Write_FILE(string str, bool use_구분자)
        {
            // All logs go into a LOG folder under the entry executable's directory.
            string EXE_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // The yyyy-MM-dd date in the default name starts a new file each day. An AddFileName
            // of "A" gives "\Log_A" followed by the date.
            string 파일이름 = "\\Log_" + m_addname + (System.DateTime.Now.ToString("yyyy-MM-dd"));
            string 파일경로 = string.Format("{0}\\LOG", EXE_PATH);
            if (!string.IsNullOrWhiteSpace(filename))
                파일이름 = filename;

            string 최종파일 = 파일경로 + 파일이름 + ".txt";

            // This is updated before the write, so it names the target file even if the append
            // fails.
            LastfilePath = 최종파일;

            try
            {
                //지정된 경로에 파일이 없으면 생성
                logFileLock.EnterWriteLock();
                {
                    if (!Directory.Exists(파일경로))
                    {
                        Directory.CreateDirectory(파일경로);
                    }

                    if (!File.Exists(최종파일))
                    {
                        File.Create(최종파일).Close();
                    }

                    //Write the file:
                    using (StreamWriter sw = File.AppendText(최종파일))
                    {
                        // When true, a dashed separator line is written in place of str.
                        if (use_구분자)
                            sw.WriteLine("--------------------------------------------");
                        else
                            sw.WriteLine(str);

                        sw.Flush();
                    }
                }
            }
            catch
            {
                // 로그 오류는 무시한다
            }
            finally
            {
                try
                {
                    // Kept in its own try because exiting a lock that was never entered throws,
                    // and that exception is ignored.
                    logFileLock.ExitWriteLock();
                }
                catch { }

            }

        }

        /// <summary>
        /// Writes the context strings, the message and the stack trace as three separate red lines.
        /// </summary>
        public static void Exception(LogOwner logowner, Exception ex, string v1, string v2)
        {
                Write_UI(logowner, v1 + " / " + v2, Color.Red,LogType.UI);
                Write_UI(logowner, "message: " + ex.Message,        Color.Red,LogType.UI);
                Write_UI(logowner, "message: " + ex.StackTrace,     Color.Red,LogType.UI);
        }

        public static void Exception(LogOwner logowner, Exception ex, string title = "")
        {
            if(title != "")
                Write_UI(logowner, "title: " + title, Color.Red, LogType.UI);

            Write_UI(logowner, "message: " + ex.Message, Color.Red, LogType.UI);
            Write_UI(logowner, "message: " + ex.StackTrace, Color.Red, LogType.UI);
        }

        /// <summary>
        /// Same as Exception but without the stack trace.
        /// </summary>
        public static void ExceptionMsg(LogOwner logowner, Exception ex, string title = "")
        {
            if(title != "")
                Write_UI(logowner, "title: " + title, Color.Red, LogType.UI);

            Write_UI(logowner, "message: " + ex.Message, Color.Red, LogType.UI);
        }





        /// <summary>
        ///  10ms 정도 지연됨
        /// </summary>
        /// <param name="ms"></param>
        public static bool Delay (int ms)
        {
            // Waits by polling the clock and pumping UI messages through DoEvents, so other UI
            // events, and code they start, run during the wait. It always returns true.
            DateTime dateTime = DateTime.Now;

            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, ms);
            DateTime dateTimeAdd = dateTime.Add(timeSpan);

            // The loop ends only after the clock passes the target time, and with the 1 ms sleeps
            // it can run past the requested time.
            while (dateTimeAdd >= dateTime)
            {
                Application.DoEvents();
                dateTime = DateTime.Now;

                Thread.Sleep(1);
            }
            return true;
        }

        private static int tmpAdmin = 0;
        public static bool isDebugMode()
        {
            // Becomes true on the sixth call to SettmpAdmin; nothing here resets the counter.
            if(tmpAdmin> 5)
                return true;

            return false;
        }

        public static async Task taskDelay(int ms)
        {
            // The token is never cancelled here, so the delay always runs for its full length and
            // the catch does not fire.
            CancellationTokenSource cts = new CancellationTokenSource();
            
            Task t = Task.Delay(TimeSpan.FromMilliseconds(ms), cts.Token);

            try
            {
                await t;
            }
            catch (TaskCanceledException)
            {
            }

            cts.Dispose();
            
        }


        public static void SettmpAdmin()
        {
            tmpAdmin++;
        }


        /// <summary>
        /// 최대지연 1ms
        /// </summary>
        public static void DelayUs(long us)
        {
            var sw = Stopwatch.StartNew();

            // Converts microseconds to Stopwatch ticks; for example, 500 µs at a frequency of
            // 10,000,000 gives 500 × 10,000,000 / 1,000,000 = 5,000 ticks.
            long delay = us * Stopwatch.Frequency / 1000000;

            // Spins without yielding, so the calling thread keeps a CPU core busy for the whole
            // delay.
            do
            {
            } while (sw.ElapsedTicks < delay);
        }
    }
}
