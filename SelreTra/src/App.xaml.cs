/*
 * Checks for a newer client version at startup, then either hands off to an external updater
 * process or syncs data and runs the main window as a modal dialog, exiting the process on every
 * path. QuoteArgument builds each updater argument so that it reaches the updater as one argument.
 * DoEvents lets callers drain pending dispatcher work. Unhandled dispatcher exceptions are logged
 * and swallowed.
 */
using FennoLix.ErrLog;
using FennoLix.Update;
using System;
using System.Text;
using System.Windows;
using System.Windows.Threading;
namespace SelreTra
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            try
            {
                UpdateTool.UpdateFile();
                dynamic version = null;
                if (FennoLix.Interface.SysInterface.checkLatestVersion("5", ref version))
                {

                    // A successful check that returns an empty version means no update is needed,
                    // so startup continues to data sync and the main window.
                    if (version.ToString() != "")
                    {

                        UpdateTool.backupData();

                        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
                        start.FileName = "Update\\HDUpdate.exe";
                        // Each field is quoted separately, so values containing spaces, quotes or
                        // backslashes still arrive as exactly four arguments.
                        start.Arguments = QuoteArgument(version["version"]) + " " + QuoteArgument(version["versionExplain"]) + " " + QuoteArgument(version["fileId"]) + " " + QuoteArgument(version["clientType"]);
                        start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                        System.Diagnostics.Process.Start(start);
                        System.Environment.Exit(System.Environment.ExitCode);
                    }
                }
                else
                {
                    popupWin.Win_Message confirmMessage = new popupWin.Win_Message(1, "版本信息检测失败，请检查网络后重试！");
                    confirmMessage.ShowDialog();
                    System.Environment.Exit(System.Environment.ExitCode);
                }
                // The application is never shut down by a window closing; every exit goes through
                // Environment.Exit.
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                base.OnStartup(e);
                UpdateTool.synchronousData();
                System.Windows.Application.Current.MainWindow = new MainWindow();
                System.Windows.Application.Current.MainWindow.ShowDialog();
                System.Environment.Exit(System.Environment.ExitCode);
            }
            catch (Exception ex)
            {
                Log.log(ex.ToString());
            }
            finally
            {
                // Runs after a logged exception too, so a startup failure still terminates the
                // process rather than leaving it without a window.
                System.Environment.Exit(System.Environment.ExitCode); 
            }
        }
        /// <summary>
        /// Wraps the text in double quotes using the Windows argument-splitting rules; null becomes
        /// an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(object value)
        {
            string text = value == null ? "" : value.ToString();
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in text)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Backslashes before a quote are doubled and one more escapes the quote
                    // itself, e.g. a\"b becomes a\\\"b.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they don't escape the closing quote, e.g.
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// One delegate instance is cached and reused by every DoEvents call.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        /// <summary>
        /// Runs a nested message loop until all queued work above Background priority has been
        /// processed, then returns.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation exitOp = Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background, exitFrameCallback, frame);
            // Blocks here until ExitFrame clears Continue on the frame.
            Dispatcher.PushFrame(frame);
            // Cancels the queued exit callback if the frame ended without it having run.
            if (exitOp.Status != DispatcherOperationStatus.Completed)
            {
                exitOp.Abort();
            }
        }

        private static Object ExitFrame(Object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
        public App()
        {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Every dispatcher exception is logged and marked handled, so the app keeps running.
            Log.log(e.Exception.ToString());
            e.Handled = true;
        }
    }
}
