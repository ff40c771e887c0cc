/*
 * Builds a window whose full-size rich text box is bound as the log view. Once the window is
 * shown, a worker thread zips the given folder, unzips that archive into the output folder and
 * logs each step's true/false result.
 */
using QuaviNix.Macro.Util.Compress;
using System;
using System.Threading;
using System.Windows.Forms;
using Unique.Macro.Util.Logger;

namespace Macro.Util.Example
{
    /// <summary>
    /// 예제 : 폴더를 압축하고 다른 폴더에 압축해제하며, 결과를 창과 LOG 파일에 기록함
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The first three arguments are required; with fewer, the usage line is printed and no
            // window is created.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Macro.Util.Example.exe <folder> <zipFile> <outFolder>/ [password]");
                return;
            }
            string folder = args[0];
            string zipFile = args[1];
            string outFolder = args[2]; // UnZipFiles 는 경로를 그대로 이어 붙이므로 끝에 구분자가 필요함
            // The password is optional and becomes an empty string when absent; the same value is
            // used for both zipping and unzipping.
            string password = args.Length > 3 ? args[3] : "";

            Form form = new Form();
            form.Text = "Macro.Util Example";
            RichTextBox logBox = new RichTextBox();
            logBox.Dock = DockStyle.Fill;
            form.Controls.Add(logBox);
            MyLog.SetUITextBinding(logBox, form, true, "Example");

            // The work starts on Shown, not before Run, so the form's handle exists when lines
            // begin arriving from the worker.
            form.Shown += delegate
            {
                MyLog.WriteLine(LogOwner.LOG, "start : " + folder);
                MyLog.WriteLine(LogOwner.LOG, "log file : " + MyLog.LastfilePath);

                // 작업 스레드의 로그는 MyLog 가 form 을 통해 UI 스레드로 넘김
                new Thread(delegate ()
                {
                    // Unzip runs only after zip returns on the same thread, so it reads the
                    // archive just written; its result is logged even if zipping failed.
                    bool zipped = ZipManager.ZipFiles(folder, zipFile, password);
                    MyLog.WriteLine(LogOwner.LOG, "zip " + folder + " -> " + zipFile + " : " + zipped);

                    bool unzipped = ZipManager.UnZipFiles(zipFile, outFolder, password);
                    MyLog.WriteLine(LogOwner.LOG, "unzip " + zipFile + " -> " + outFolder + " : " + unzipped);
                }).Start();
            };
            // Runs the message loop on this STA thread; without it the form never appears and
            // lines sent through the form from the worker are never drawn.
            Application.Run(form);
        }
    }
}
