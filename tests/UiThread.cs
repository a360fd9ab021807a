using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// The one thread that runs Windows Forms' message loop, touched first there as TrayRunner's
    /// tray icon does; tests run their UI work on it.
    /// </summary>
    public static class UiThread
    {
        static Form _host;

        static UiThread()
        {
            // The thread sets no static field: that would wait for this constructor to end.
            ManualResetEvent ready = new ManualResetEvent(false);
            Form host = null;
            Thread thread = new Thread(() =>
            {
                host = new Form();
                IntPtr handle = host.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            _host = host;
        }

        public static T Run<T>(Func<T> func)
        {
            return (T)_host.Invoke(func);
        }

        public static void Run(Action action)
        {
            _host.Invoke(action);
        }

        /// <summary>Starts the action and returns at once, for one that shows a modal window.</summary>
        public static void Post(Action action)
        {
            _host.BeginInvoke(action);
        }

        /// <summary>Polls on the UI thread until the function gives a value, for up to ten seconds.</summary>
        public static T WaitFor<T>(Func<T> func) where T : class
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                T found = Run(func);
                if (found != null)
                    return found;
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        /// <summary>Waits for the open window with this caption.</summary>
        public static Form WaitForForm(string caption)
        {
            return WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption && f.Visible));
        }

        /// <summary>
        /// Waits for the message box with this caption, closes it and gives its text. A box shown
        /// by an action on this thread has let that action finish (or reach its next box) by then.
        /// </summary>
        public static string CloseMessageBox(string caption)
        {
            Form box = WaitForForm(caption);
            string shown = Run(() =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
                return text;
            });
            Run(() => { });
            return shown;
        }
    }
}
