/*
 * Tests TrayRunner's hot keys. WhichHotKey's text, equality and hash are checked, then
 * SystemHotKey answering hot-key messages fed straight into its window's WndProc, then HotKeyList
 * lookups. The HotKeyForm capture dialog is driven by key events raised through reflection.
 * Classes whose constructors cannot run here are made with GetUninitializedObject, and Set and
 * Call fill and invoke the private members the test needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using TrayRunner;
using TrayRunner.HotKeys;
using TrayRunner.Win32;
using HotKeyForm = TrayRunner.HotKeyForm;
using Xunit;

namespace Tests
{
    public class HotKeyTests
    {
        [Fact]
        public void WhichHotKeyTextParsesBackToAnEqualKeyWhoseHashIsTheHotKeyLParam()
        {
            // false gives a Ctrl + Alt key; true gives a Windows-key key.
            WhichHotKey ctrlAlt = new WhichHotKey(Keys.K, false);
            WhichHotKey windows = new WhichHotKey(Keys.F5, true);

            Assert.Equal("Ctrl + Alt + K", ctrlAlt.ToString());
            Assert.Equal("Windows + F5", windows.ToString());
            foreach (WhichHotKey key in new[] { ctrlAlt, windows })
            {
                WhichHotKey parsed = new WhichHotKey(key.ToString());
                Assert.Equal(key.Key, parsed.Key);
                Assert.Equal(key.WindowsKey, parsed.WindowsKey);
                Assert.True(parsed.Equals(key));
            }
            Assert.False(ctrlAlt.Equals(new WhichHotKey(Keys.K, true)));
            // The hash puts the key code in the high 16 bits and the modifier flags in the low
            // ones, as the test expects a hot-key lParam to carry them. Ctrl + Alt + K gives 75 <<
            // 16 plus 3, which is 4915203.
            Assert.Equal(((int)Keys.K << 16) + 3, ctrlAlt.GetHashCode());
            Assert.Equal(((int)Keys.F5 << 16) + 8, windows.GetHashCode());
        }

        /// <summary>
        /// DummyWindowWithEvent's constructor makes a window without a caption, which Mono
        /// refuses; its handle is made here with one.
        /// </summary>
        static DummyWindowWithEvent MakeWindow()
        {
            // The constructor is skipped, so only the handle made here exists on the window.
            DummyWindowWithEvent window = (DummyWindowWithEvent)FormatterServices.GetUninitializedObject(typeof(DummyWindowWithEvent));
            window.CreateHandle(new CreateParams { Caption = "hot keys" });
            return window;
        }

        static void Send(DummyWindowWithEvent window, int lParam)
        {
            // Carries the key's hash as lParam, the value the window's handler compares against.
            Message message = Message.Create(window.Handle, 0x0312, IntPtr.Zero, (IntPtr)lParam);
            // WndProc is protected, so it is called through reflection on the class that declares
            // it.
            typeof(NativeWindowWithEvent).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window, new object[] { message });
        }

        [Fact]
        public void AHotKeyMessageRunsTheCommandUntilTheKeyIsUnset()
        {
            List<object> senders = new List<object>();
            UiThread.Run(() =>
            {
                DummyWindowWithEvent window = MakeWindow();
                WhichHotKey key = new WhichHotKey(Keys.K, false);
                SystemHotKey hotKey = new SystemHotKey(window, key, (sender, e) => senders.Add(sender), "Show Hot Keys");

                // The matching key runs the command once. The Windows-key variant has a different
                // lParam and is ignored.
                Send(window, key.GetHashCode());
                Send(window, new WhichHotKey(Keys.K, true).GetHashCode());
                hotKey.unsetHotKey();
                // After unsetHotKey, even the matching message no longer runs the command, so
                // exactly one sender is recorded.
                Send(window, key.GetHashCode());
            });

            Assert.Equal(new object[] { "Show Hot Keys" }, senders);
        }

        /// <summary>HotKeyList without its constructor, given what that would make.</summary>
        static HotKeyList MakeHotKeyList()
        {
            // Fills only the two fields that AddMenuItem, the Contains lookups and RemoveHotKey
            // use in this test.
            HotKeyList list = (HotKeyList)FormatterServices.GetUninitializedObject(typeof(HotKeyList));
            Set(list, "_dummyWindow", MakeWindow());
            Set(list, "_list", new List<TrayMenuItem>());
            return list;
        }

        [Fact]
        public void AHeldHotKeyIsFoundByAnEqualKeyUntilItIsRemoved()
        {
            bool[] found = UiThread.Run(() =>
            {
                HotKeyList list = MakeHotKeyList();
                TrayMenuItem item = new TrayMenuItem("Main", "Show Hot Keys", (sender, e) => { });
                list.AddMenuItem(new WhichHotKey(Keys.K, false), item);

                List<bool> held = new List<bool>
                {
                    list.ContainsHotKey(new WhichHotKey("Ctrl + Atrl + K")),
                    list.ContainsHotKey(new WhichHotKey(Keys.K, true)),
                    list.ContainsHotKey(new WhichHotKey(Keys.J, false)),
                    list.ContainsMenuItem(new TrayMenuItem("Main", "Show Hot Keys", null)),
                };
                list.RemoveHotKey(item);
                held.Add(list.ContainsHotKey(new WhichHotKey(Keys.K, false)));
                return held.ToArray();
            });

            // In order: the parsed key is found, the Windows-key and J keys are not, the item is
            // found, and after removal the key is gone.
            Assert.Equal(new[] { true, false, false, true, false }, found);
        }

        static void Press(Control control, Keys key)
        {
            // OnKeyDown is protected, so it is called through reflection. This feeds keys to the
            // selector without focus or real input.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        static void Release(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>
        /// Written by the posted ShowDialog call once the dialog closes, and read by ClickOk.
        /// </summary>
        DialogResult _result = DialogResult.None;

        /// <summary>Opens the dialog as SettingsWindow does, with the command's current key.</summary>
        HotKeyForm Open(Keys key, bool windows)
        {
            HotKeyForm dialog = UiThread.Run(() => new HotKeyForm(key, windows));
            // ShowDialog blocks until the dialog closes, so it is posted. The test then waits for
            // the window to be visible.
            UiThread.Post(() => _result = dialog.ShowDialog());
            UiThread.WaitForForm("HotKeyForm");
            return dialog;
        }

        void ClickOk(HotKeyForm dialog)
        {
            UiThread.Run(() => dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick());
            // Waits until the dialog is hidden, which happens when OK ends the modal loop.
            UiThread.WaitFor(() => dialog.Visible ? null : dialog);
            Assert.Equal(DialogResult.OK, _result);
        }

        [Fact]
        public void TheHotKeyDialogTakesAKeyInItsRangesWithOrWithoutTheWindowsKey()
        {
            HotKeyForm dialog = Open(Keys.None, false);

            string[] shown = UiThread.Run(() =>
            {
                HotKeySelector selector = dialog.Controls.OfType<HotKeySelector>().Single();
                // A key alone is shown with Ctrl + Alt.
                Press(selector, Keys.X);
                string ctrlAlt = selector.Text;
                Press(selector, Keys.LWin);
                Press(selector, Keys.F5);
                // The Windows key is released after F5, yet WinPressed stays true, because the key
                // chosen while it was down is kept.
                Release(selector, Keys.LWin);
                return new[] { ctrlAlt, selector.Text };
            });
            ClickOk(dialog);

            Assert.Equal(new[] { "Ctrl + Alt + X", "Win + F5" }, shown);
            Assert.Equal(Keys.F5, dialog.KeyPressed);
            Assert.True(dialog.WinPressed);
        }

        [Fact]
        public void TheHotKeyDialogShowsNoneForAKeyOutsideItsRangesAndClearSetsNone()
        {
            HotKeyForm dialog = Open(Keys.K, true);

            string[] shown = UiThread.Run(() =>
            {
                HotKeySelector selector = dialog.Controls.OfType<HotKeySelector>().Single();
                string current = selector.Text;
                // Space is outside the accepted ranges, so the selector shows None.
                Press(selector, Keys.Space);
                string outside = selector.Text;
                Press(selector, Keys.D5);
                // D5 is pressed first, so Clear is tested against a pending key, and KeyPressed
                // ends as None.
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Clear").PerformClick();
                return new[] { current, outside };
            });
            ClickOk(dialog);

            Assert.Equal(new[] { "Win + K", "None" }, shown);
            Assert.Equal(Keys.None, dialog.KeyPressed);
        }

        static void Set(object target, string field, object value)
        {
            // GetField with NonPublic looks only at fields declared on the runtime type, not at
            // private fields of its base classes.
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static void Call(object target, string method, params object[] args)
        {
            // Call looks up methods in the same way, on the runtime type only.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        // The older TrayContextClass and ConfigForm are made without their constructors, which
        // want resources that this project does not have.
        [Fact]
        public void TheOldTrayKeepsTheSavedHotKeysOfAnInactivePluginAtShutdown()
        {
            TrayContextClass tray = (TrayContextClass)FormatterServices.GetUninitializedObject(typeof(TrayContextClass));
            TrayRunnerProperties props = new TrayRunnerProperties();
            props.HotKeys.Add("Idle/Run", "Ctrl + Alt + K");
            Hashtable domains = new Hashtable();
            // The plug-in information has only Name set, and the hotKeys table is empty, so no
            // live hot key exists for the saved entry.
            domains.Add("Idle", new AppDomainInformation(new FileInfo(typeof(HotKeyTests).Assembly.Location),
                new TrayRunnerFramework.PluginInformation { Name = "Idle" }));
            Set(tray, "props", props);
            Set(tray, "domains", domains);
            Set(tray, "hotKeys", new Hashtable());

            Call(tray, "shutdown");

            // The entry saved for the inactive plug-in is still in the properties after shutdown.
            Assert.Equal("Ctrl + Alt + K", props.HotKeys["Idle/Run"]);
        }

        [Fact]
        public void TheOldConfigFormIgnoresADoubleClickOnAHotKeyTreeWithNoNodeSelected()
        {
            UiThread.Run(() =>
            {
                ConfigForm form = (ConfigForm)FormatterServices.GetUninitializedObject(typeof(ConfigForm));
                Set(form, "hotKeyTree", new TreeView());
                // All fields but the tree are null. The test passes if the handler returns without
                // throwing when no node is selected.
                Call(form, "hotKeyTree_DoubleClick", null, EventArgs.Empty);
            });
        }
    }
}
