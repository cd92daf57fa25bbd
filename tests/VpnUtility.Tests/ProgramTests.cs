/*
 * xUnit tests that drive the utility's main window, tray menu, dialogs, settings file and registry
 * startup value against a local login server that ServerFixture runs once for the class. Each test
 * points XDG_CONFIG_HOME at a temp folder and wipes the settings folder first. Start writes the
 * settings a test needs through PropertyFile before building a CustomApplicationContext, and the
 * test then acts on the controls directly. Results that arrive from the dial thread are awaited by
 * WaitFor, which pumps messages. Modal dialogs are answered by Answer, which must be armed before
 * the click that opens them. Parallel runs are off because every test shares port 1723, the
 * settings folder and the registry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SoldaZo.VpnUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VpnUtility.Tests
{
    /// <summary>
    /// Runs the stand-in VPN server on this machine's port 1723 for the tests that dial.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Credentials the server accepts; Account stores this user, so a login succeeds only when
        /// the password passed to Account equals Password.
        /// </summary>
        public const string User = "alice", Password = "secret";

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 1723);

        public ServerFixture()
        {
            listener.Start();
            // Serve blocks in its accept loop, so it runs on a background thread; stopping the
            // listener makes the accept throw, and Serve returns.
            new Thread(() => VpnServer.Program.Serve(listener, User, Password)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Ends the accept loop; links already accepted keep their own threads until their
            // clients close them.
            listener.Stop();
        }
    }

    /// <summary>
    /// Starts the program as Program.Main does, without the message loop, on settings of the
    /// test's own in a fresh folder; the test pumps messages while it waits.
    /// </summary>
    public class ProgramTests : IClassFixture<ServerFixture>, IDisposable
    {
        private static readonly string config = Path.Combine(Path.GetTempPath(), "vpn-utility-tests");
        private static readonly string folder = Path.Combine(config, "soldazo", "vpn-utility");
        private static readonly string iniFile = Path.Combine(folder, "soldazo-vpn-utility.ini");

        /// <summary>
        /// Null until Start runs, which lets Dispose skip tests that never start the program.
        /// </summary>
        private CustomApplicationContext context;

        public ProgramTests()
        {
            // Set before any context is built, so the program writes its settings under the temp
            // root where iniFile points.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // Removing the whole folder gives each test empty settings; otherwise a file left by
            // an earlier test would be loaded by Start.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public void Dispose()
        {
            if (context == null)
                return;
            // A dial or connection left by the test is ended before the forms are disposed, so no
            // server link outlives the test.
            if (Manager.BusyOrConnected())
                Manager.Disconnect();
            context.mainForm.Dispose();
            context.Dispose();
        }

        private Manager Manager
        {
            get { return context.mainForm.Manager; }
        }

        private string Ini
        {
            // Null when no settings file exists, which lets a test observe that the file was
            // deleted.
            get { return File.Exists(iniFile) ? File.ReadAllText(iniFile) : null; }
        }

        private static string[] Account(string password, params string[] more)
        {
            // Returns key and value pairs for a complete account with both passwords equal,
            // followed by any extra pairs; for example, Account("pw", "autoconnect", "1") gives
            // ten strings, which are five settings.
            return new[] { "host", "127.0.0.1", "username", ServerFixture.User, "password1", password, "password2", password }.Concat(more).ToArray();
        }

        /// <summary>
        /// Stores the settings, given as key and value in turn, then starts the program.
        /// </summary>
        private MainForm Start(params string[] settings)
        {
            Directory.CreateDirectory(folder);
            // Settings come in key and value pairs, so their count must be even; each pair is
            // written through a new PropertyFile.
            for (int i = 0; i < settings.Length; i += 2)
                new PropertyFile(iniFile).write(settings[i], settings[i + 1]);
            // Every setting must be written before this line, because the context loads the stored
            // settings while it is being built.
            context = new CustomApplicationContext();
            return context.mainForm;
        }

        private T Control<T>(string name) where T : Control
        {
            // Searches nested controls by Name; Single throws when no control or more than one
            // control has that name, so a renamed control fails the test here.
            return (T)context.mainForm.Controls.Find(name, true).Single();
        }

        private ToolStripItem[] TrayMenu()
        {
            ContextMenuStrip menu = context.mainForm.notifyIcon.ContextMenuStrip;
            // Opening rebuilds the items.
            menu.Show(0, 0);
            // Closing at once keeps the menu from staying open over later steps, while the rebuilt
            // items remain in Items.
            menu.Close();
            return menu.Items.Cast<ToolStripItem>().ToArray();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Ten-second wall-clock limit, polled every 10 ms; DoEvents lets events invoked onto
            // the UI thread and timer ticks run while the test waits.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more after the loop, so a timeout fails the assertion instead of
            // passing silently.
            Assert.True(done());
        }

        /// <summary>
        /// Answers the next modal dialog of type T from inside its own message loop.
        /// </summary>
        private static void Answer<T>(Action<T> answer) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, including inside the modal loop of
            // ShowDialog, which is how an answer reaches a dialog that blocks the caller.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Only a visible form of type T counts, so a tick that comes before the dialog is
                // shown just waits for the next one.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                // Disposed before answering, so the dialog is handled once and a later dialog of
                // the same type is left alone.
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        private static void Tick(Form dialog, string box)
        {
            ((CheckBox)dialog.Controls[box]).Checked = true;
        }

        /// <summary>
        /// PerformClick applies the button's DialogResult, which closes a modal dialog.
        /// </summary>
        private static void Click(Form dialog, string button)
        {
            ((Button)dialog.Controls[button]).PerformClick();
        }

        [Fact]
        public void StartLoadsStoredSettingsIntoTheFields()
        {
            // Both password fields get the same value, so the mismatch label must stay hidden.
            MainForm form = Start("host", "vpn.test", "username", "bob", "password1", "pw", "password2", "pw");

            Assert.True(form.Visible);
            Assert.Equal("vpn.test", Control<TextBox>("Host").Text);
            Assert.Equal("bob", Control<TextBox>("Username").Text);
            Assert.Equal("pw", Control<TextBox>("Password1").Text);
            Assert.Equal("pw", Control<TextBox>("Password2").Text);
            Assert.False(Control<Label>("passwordMismatch").Visible);
        }

        [Fact]
        public void StartInTheTrayHidesTheWindowAndAutoConnectDials()
        {
            // startinsystemtray keeps the window hidden while autoconnect dials at start;
            // showconnecteddialog is 0 because no Answer is armed for the connected dialog.
            MainForm form = Start(Account(ServerFixture.Password, "startinsystemtray", "1", "autoconnect", "1", "showconnecteddialog", "0"));

            Assert.False(form.Visible);
            // The button reads Disconnect only after a dial completes connected, which the pumped
            // messages deliver.
            WaitFor(() => form.ConnectButton.Text == "Disconnect");
        }

        [Fact]
        public void EditsAreSavedAndConnectNeedsEveryFieldWithMatchingPasswords()
        {
            MainForm form = Start();

            Control<TextBox>("Host").Text = "vpn.test";
            Control<TextBox>("Username").Text = "bob";
            Control<TextBox>("Password1").Text = "pw";
            // Password2 is still empty here, so Connect stays disabled.
            Assert.False(form.ConnectButton.Enabled);
            Control<TextBox>("Password2").Text = "px";
            Assert.False(form.ConnectButton.Enabled);
            Assert.True(Control<Label>("passwordMismatch").Visible);
            Control<TextBox>("Password2").Text = "pw";
            Assert.True(form.ConnectButton.Enabled);
            // Compares the sets of lines regardless of order and leaves out the password lines,
            // whose stored values are encrypted.
            Assert.Equal("[VPN]\nhost=vpn.test\nusername=bob\n".Split('\n').OrderBy(l => l), Ini.Split('\n').Where(l => !l.StartsWith("password")).OrderBy(l => l));
            // The passwords are stored encrypted and read back as typed.
            Assert.DoesNotContain("=pw", Ini);
            // A Manager built with null arguments reads the same file back, showing that what was
            // stored decrypts to the typed text.
            Manager stored = new Manager(null, null);
            Assert.Equal("pw", stored.Password1);
            Assert.Equal("pw", stored.Password2);

            // Spaces round both passwords are dropped alike, so they still match.
            Control<TextBox>("Password1").Text = " pw ";
            Control<TextBox>("Password2").Text = " pw ";
            Assert.True(form.ConnectButton.Enabled);

            // Emptying any one field disables Connect again.
            Control<TextBox>("Host").Text = "";
            Assert.False(form.ConnectButton.Enabled);
        }

        [Fact]
        public void DoNotSaveDeletesTheSettingsAndWritesNothingUntilUnticked()
        {
            Start("host", "vpn.test");
            CheckBox doNotSave = Control<CheckBox>("doNotSave");

            // Ticking the box removes the settings file at once.
            doNotSave.Checked = true;
            Assert.Null(Ini);
            // Edits made while the box is ticked write nothing.
            Control<TextBox>("Username").Text = "bob";
            Assert.Null(Ini);

            // After unticking, the next edit writes the file again with the new value.
            doNotSave.Checked = false;
            Control<TextBox>("Username").Text = "carol";
            Assert.Contains("username=carol", Ini);
        }

        [Fact]
        public void TrayMenuOffersConnectOnlyWhenTheFieldsAllowIt()
        {
            // Account stores matching passwords, so the second menu item is an enabled Connect.
            Start(Account("pw"));

            ToolStripItem[] items = TrayMenu();
            Assert.Equal(new[] { "Show", "Connect", "Exit" }, items.Select(i => i.Text));
            Assert.True(items[1].Enabled);

            // A password mismatch disables the item, which is read from a freshly rebuilt menu.
            Control<TextBox>("Password2").Text = "px";
            Assert.False(TrayMenu()[1].Enabled);
        }

        [Fact]
        public void ClosingTheWindowHidesIt()
        {
            MainForm form = Start();

            // Closing hides the form instead of disposing it.
            form.Close();

            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void SetCountryShowsTheFlagOfTheCodeInTheText()
        {
            Start();
            PictureBox flag = Control<PictureBox>("countryFlag");

            // The code is read from JSON text; FR shows no flag, so the picture box is hidden.
            Manager.SetCountry("{\"country\":\"FR\"}");
            Assert.False(flag.Visible);
            Manager.SetCountry("{\"country\":\"US\"}");
            Assert.True(flag.Visible);
            Image us = flag.Image;
            // With an exit field added the flag changes; the test checks only that the Image
            // object differs, not which flag it is.
            Manager.SetCountry("{\"country\":\"UK\",\"exit\":\"US\"}");
            Assert.NotNull(us);
            Assert.NotSame(us, flag.Image);
        }

        [Fact]
        public void ASecondInstanceWithTheSameIdentifierIsNotTheSingleOne()
        {
            // Both objects open the same named mutex in one process: the first creates and owns
            // it, and the second gets owned false.
            using (var first = new SingleProgramInstance("vpn-utility-tests"))
            using (var second = new SingleProgramInstance("vpn-utility-tests"))
            {
                Assert.True(first.IsSingleInstance);
                Assert.False(second.IsSingleInstance);
            }
        }

        [Fact]
        public void OptionsOkSavesAllSixAndCancelSavesNone()
        {
            Start();
            // Arms Answer first, because the options dialog is modal and the click does not return
            // until it closes.
            void ToggleAllThenClick(string button)
            {
                Answer<Options>(o =>
                {
                    // Inverting every box from the defaults of a fresh start gives the pattern
                    // asserted below: four boxes on and two off.
                    foreach (CheckBox box in o.Controls.OfType<CheckBox>())
                        box.Checked = !box.Checked;
                    Click(o, button);
                });
                Control<Button>("optionsButton").PerformClick();
            }
            try
            {
                ToggleAllThenClick("okButton");

                Assert.True(Manager.AutoStart && Manager.AutoConnect && Manager.sendToTrayAfterConnect && Manager.startInSystemTray);
                Assert.False(Manager.showConnectedDialog || Manager.promptOnExitIfConnected);
                foreach (string line in new[] { "autoconnect=1", "sendtotrayafterconnect=1", "startinsystemtray=1", "showconnecteddialog=0", "promptonexitifconnected=0" })
                    Assert.Contains(line, Ini);
                // AutoStart is checked in the registry, where the saved value is the path of the
                // assembly that holds Manager.
                Assert.Equal(typeof(Manager).Assembly.Location, Registry.GetValue(Manager.startupRegKey, Manager.appName, null));

                string saved = Ini;
                // Cancel after toggling must leave both the Manager state and the file unchanged.
                ToggleAllThenClick("cancelButton");

                Assert.True(Manager.AutoStart && Manager.AutoConnect && Manager.sendToTrayAfterConnect && Manager.startInSystemTray);
                Assert.Equal(saved, Ini);
            }
            finally
            {
                // Turns auto-start off again even when an assertion fails, so the registry is not
                // left pointing at the test assembly.
                Manager.SaveAutoStart(false);
            }
        }

        [Fact]
        public void ConnectShowsTheStepsAndDisconnectHangsUp()
        {
            MainForm form = Start(Account(ServerFixture.Password));
            // Armed before the click because the connected dialog opens once the dial succeeds;
            // ticking doNotShowAgain is what leads to showconnecteddialog=0.
            Answer<connectedForm>(f =>
            {
                Tick(f, "doNotShowAgain");
                Click(f, "okButton");
            });

            form.ConnectButton.PerformClick();
            WaitFor(() => form.ConnectButton.Text == "Disconnect");

            // The status lists the dial steps as they are reported, the last being Authenticated.
            Assert.Contains("Authenticated", form.StatusTextBox.Text);
            Assert.True(form.connectionTimeLabel.Visible);
            // The phone book written for the dial holds the host as the entry's phone number.
            Assert.Contains("PhoneNumber=127.0.0.1", File.ReadAllText(Manager.phoneBookName));
            Assert.Contains("showconnecteddialog=0", Ini);
            Assert.Equal("Disconnect", TrayMenu()[1].Text);

            // Disconnect finishes before PerformClick returns, so no wait is needed.
            form.ConnectButton.PerformClick();

            Assert.False(Manager.BusyOrConnected());
            Assert.Equal("Connect", form.ConnectButton.Text);
        }

        [Fact]
        public void ARefusedLoginShowsTheErrorAndStaysDisconnected()
        {
            // The wrong password makes the server answer REFUSED, which the dial reports as an
            // error.
            MainForm form = Start(Account("wrong"));

            form.ConnectButton.PerformClick();
            // Waits for Disconnected, the state after a failed dial, before checking that the
            // refusal message is in the status.
            WaitFor(() => form.StatusTextBox.Text.Contains("Disconnected"));

            Assert.Contains("refused", form.StatusTextBox.Text);
            Assert.Equal("Connect", form.ConnectButton.Text);
            Assert.False(Manager.BusyOrConnected());
        }

        [Fact]
        public void CancelWhileDialingCancelsTheDial()
        {
            MainForm form = Start(Account(ServerFixture.Password));

            // The dial waits for this thread to take its first step, so it is still busy here.
            form.ConnectButton.PerformClick();
            Assert.Equal("Cancel", form.ConnectButton.Text);
            // The second click cancels the dial; cancelling raises DialCompleted on this thread,
            // so the status is updated before PerformClick returns.
            form.ConnectButton.PerformClick();

            Assert.Contains("Connection Canceled", form.StatusTextBox.Text);
            Assert.Equal("Connect", form.ConnectButton.Text);
            Assert.False(Manager.BusyOrConnected());
        }

        [Fact]
        public void ExitWhileConnectedAsksThenHangsUpAndDeletesThePhoneBook()
        {
            // showconnecteddialog is 0 so that no dialog interrupts the connect.
            MainForm form = Start(Account(ServerFixture.Password, "showconnecteddialog", "0"));
            form.ConnectButton.PerformClick();
            WaitFor(() => form.ConnectButton.Text == "Disconnect");
            Button exit = Control<Button>("ExitButton");

            // Cancel in the exit prompt keeps both the program and the connection.
            Answer<ExitForm>(f => Click(f, "cancelButton"));
            exit.PerformClick();
            Assert.True(Manager.BusyOrConnected());

            // OK with doNotShowAgain ticked hangs up, deletes the phone book and stores
            // promptonexitifconnected=0.
            Answer<ExitForm>(f =>
            {
                Tick(f, "doNotShowAgain");
                Click(f, "okButton");
            });
            exit.PerformClick();

            Assert.False(Manager.BusyOrConnected());
            Assert.False(File.Exists(Manager.phoneBookName));
            Assert.Contains("promptonexitifconnected=0", Ini);
        }
    }
}
