/*
 * Keeps the VPN connection settings and drives one PPTP connection through DotRas. The constructor
 * loads settings from an INI file under the user's application data folder and from the registry
 * Run key. Each Save method updates a field and, unless saving is turned off, writes it back.
 * Connect rebuilds a private phone book holding a single entry built from the current host, then
 * dials asynchronously, and the dialer's events report progress to MainForm and to tray balloons.
 * setMainForm must be called before Connect, Disconnect or Exit, since it supplies the form and
 * creates the phone book they use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using DotRas;
using System.Net;
using SoldaZo.VpnUtility.Properties;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SoldaZo.VpnUtility
{
    public class Manager
    {
        public const string EntryName = "SoldaZo VPN";

        public string RegKey = @"HKEY_CURRENT_USER\Software\SoldaZo\VPN";
        public string startupRegKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        public string appName = "soldazo-vpn-utility";

        /// <summary>
        /// Folder under the roaming application data folder that holds both the phone book and the
        /// INI file; the constructor creates it if absent.
        /// </summary>
        public string ourDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+ "\\soldazo\\vpn-utility";
        public string phoneBookName;
        public string propFileName;

        private RasEntry Entry;
        private RasDialer Dialer;
        /// <summary>
        /// Handle of the last dial, kept so BusyOrConnected and Disconnect can find the active
        /// connection it belongs to.
        /// </summary>
        private RasHandle handle;
        private readonly NotifyIcon notifyIcon;

        public string Host, Username, Password1, Password2;
        public bool doNotSaveCredentials = false;

        private PropertyFile props;

        public bool AutoConnect = false,
            AutoStart = false,
            startInSystemTray = false,
            sendToTrayAfterConnect = false,
            showConnectedDialog = false,
            promptOnExitIfConnected = false;

        private MainForm MainForm;

        private CustomApplicationContext cac;
        private RasPhoneBook customPhoneBook;
        /// <summary>
        /// True once the current customPhoneBook has opened the file; cleared whenever
        /// deletePhoneBook replaces the book.
        /// </summary>
        private Boolean customPhoneBookOpened = false;
        /// <summary>
        /// Lock object shared by Exit's wait loop and the pulse sent from Dialer_DialCompleted when
        /// a dial is cancelled.
        /// </summary>
        private readonly object monitor = new object();

        public Manager(NotifyIcon notifyIcon, CustomApplicationContext cac)
        {

            Directory.CreateDirectory(ourDirectory);
            phoneBookName = ourDirectory + "\\soldazo.vpn";
            propFileName = ourDirectory + "\\soldazo-vpn-utility.ini";


            this.notifyIcon = notifyIcon;
            this.cac = cac;

            // The dialer starts with no credentials; Connect sets them from Username and Password1
            // just before each dial.
            Dialer = new RasDialer();
            Dialer.Credentials = null;
            Dialer.EapOptions = new RasEapOptions(false, false, false);
            Dialer.HangUpPollingInterval = 0;
            Dialer.Options = new RasDialOptions(false, false, false, false, false, false, false, false, false, false, false);

            Dialer.DialCompleted += Dialer_DialCompleted;
            Dialer.StateChanged += Dialer_StateChanged;

            // Loading runs last, after the file paths above are set, because PropertyFile reads
            // from propFileName.
            DeSerialize();
        }

        public void setMainForm(MainForm mf)
        {
            this.MainForm = mf;
            // With the form as synchronizing object, StateChanged and DialCompleted are raised on
            // the form's UI thread, which lets their handlers update controls directly.
            Dialer.SynchronizingObject = this.MainForm;
            customPhoneBook = new RasPhoneBook();


        }

        /// <summary>
        /// Needs a non-empty host, username and first password, and the second password must equal
        /// the first exactly: "abc" and "abd" fail, while inputs " abc" and "abc" match because the
        /// Save methods trim them.
        /// </summary>
        public bool canConnect()
        {
            return !String.IsNullOrEmpty(Host) &&
            !String.IsNullOrEmpty(Username) &&
            !String.IsNullOrEmpty(Password1) &&
            Password1.Equals(Password2);
        }

        public void Exit()
        {
            // Make sure we want to quit if we're connected

            if (BusyOrConnected())
            {
                ExitForm ef;
                if (promptOnExitIfConnected)
                {
                    ef = new ExitForm();
                    // Cancelling the prompt leaves both the connection and the application
                    // running.
                    if (ef.ShowDialog() == DialogResult.Cancel)
                    {
                        return;
                    }
                    // Ticking the dialog's do-not-show option stores false, so later exits skip
                    // the prompt.
                    SavePromptOnExitIfConnected(!ef.getDoNotShowAgain());
                }

                //we've decided to close even if it's connected or busy connecting
                 this.MainForm.Disconnecting();
                notifyIcon.Visible = false;
                // Disconnect either cancels a dial in progress or hangs up the open connection,
                // and neither is certain to be finished when it returns, hence the wait below.
                Disconnect();
                // now make sure we're really disconnected

                lock (monitor)
                {
                    // Waits until the dialer is idle and the handle no longer resolves to an active
                    // connection. The dial events are marshalled to this thread, so it runs them
                    // while it waits.
                    while (BusyOrConnected())
                    {
                        // Wait releases the lock for up to 100 ms and returns early when a
                        // cancelled dial pulses the monitor.
                        Monitor.Wait(monitor, 100);
                        Application.DoEvents();
                    }
                }
            }

            notifyIcon.Dispose();
            
            // now remove the VPN entry from the phone book

            RemoveEntry();

            Dialer.Dispose();
            customPhoneBook.Dispose();


            // remove the tray menu icon

            notifyIcon.Dispose();

            deletePhoneBook();

            // Ending the application context stops the message loop, so this is the last step.
            cac.ExitThread();
        }

        /// <summary>
        /// Errors are swallowed so a missing or locked phone book does not stop Connect or Exit.
        /// A new book replaces the disposed one and the opened flag is cleared, so the next
        /// AddEntryToPhonebook opens the file again.
        /// </summary>
        private void deletePhoneBook()
        {
            try
            {
                RemoveEntry();
                customPhoneBook.Dispose();

                File.Delete(phoneBookName);
                customPhoneBook = new RasPhoneBook();
                customPhoneBookOpened = false;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Missing keys fall back to the defaults passed to read. The two flags read with default
        /// "2" are true when absent and otherwise true only for "1": absent gives true, "0" gives
        /// false, "yes" gives false.
        /// </summary>
        private void DeSerialize()
        {
            props = new PropertyFile(propFileName);

            Host = props.read("host", "");
            Username = props.read("username", "");
            Password1 = Unprotect(props.read("password1", ""));
            Password2 = Unprotect(props.read("password2", ""));
            AutoConnect = props.read("autoconnect", "0") == "1";
            startInSystemTray = props.read("startinsystemtray", "0") == "1";

            sendToTrayAfterConnect = props.read("sendtotrayafterconnect", "0") == "1";
            string flag = props.read("showconnecteddialog", "2");
            if (flag == "2")
            {
                showConnectedDialog = true;
            }
            else
            {
                showConnectedDialog = flag == "1";
            }
            flag = props.read("promptonexitifconnected", "2");
            if (flag == "2")
            {
                promptOnExitIfConnected = true;
            }
            else
            {
                promptOnExitIfConnected = flag == "1";
            }

            // AutoStart reflects whether the Run key holds a value under appName; a missing value
            // returns the "" default and reads as false.
            object location = Registry.GetValue(startupRegKey, appName, "");

            AutoStart = ((String)location) != "";
        }

        /// <summary>
        /// Each Save method updates the in-memory value first and writes it only while saving is
        /// enabled. Host, username and passwords are trimmed before they are stored, and the
        /// passwords are stored encrypted for the current Windows user.
        /// </summary>
        public void SaveHost(string x)
        {
            Host = x.Trim();
            if (doNotSaveCredentials) return;
            props.write("host", Host);
        }

        public void SaveUsername(string x)
        {
            Username = x.Trim();
            if (doNotSaveCredentials) return;
            props.write("username", Username);
        }

        public void SavePassword1(string x)
        {
            Password1 = x.Trim();

            if (doNotSaveCredentials) return;
            props.write("password1", Protect(Password1));
        }

        public void SavePassword2(string x)
        {
            Password2 = x.Trim();
            if (doNotSaveCredentials) return;
            props.write("password2", Protect(Password2));
        }

        /// <summary>
        /// Encrypts with Windows DPAPI for the current user and Base64-encodes the bytes so they
        /// fit in a text INI value; only the same Windows account can decrypt them.
        /// </summary>
        private static string Protect(string x)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(x), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A value that does not decrypt was stored in plain text by an earlier version and is read
        /// as it stands.
        /// </summary>
        private static string Unprotect(string x)
        {
            // A Base64 or decryption failure falls through to the catch, which returns the input
            // unchanged.
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(x), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return x;
            }
        }

        public void SaveAutoConnect(bool x)
        {
            AutoConnect = x;
            if (doNotSaveCredentials) return;
            props.write("autoconnect", AutoConnect ? "1" : "0");
        }

        public void SaveAutoStart(bool x)
        {
            AutoStart = x;
            if (doNotSaveCredentials) return;
            // True writes this assembly's path as the Run value, so Windows launches it when the
            // user logs on; false removes that value.
            if (x)
            {
                string location = Assembly.GetExecutingAssembly().Location;
                Microsoft.Win32.Registry.SetValue(startupRegKey, appName, location);
            }
            else deleteRegistryKey();
        }

        public void SaveStartInSystemTray(bool x)
        {
            startInSystemTray = x;
            if (doNotSaveCredentials) return;
            props.write("startinsystemtray", startInSystemTray ? "1" : "0");
        }

        public void SaveSendToTrayAfterConnect(bool x)
        {
            sendToTrayAfterConnect = x;
            if (doNotSaveCredentials) return;
            props.write("sendtotrayafterconnect", sendToTrayAfterConnect ? "1" : "0");
        }

        public void SaveShowConnectedDialog(bool x)
        {
            showConnectedDialog = x;
            if (doNotSaveCredentials) return;
            props.write("showconnecteddialog", showConnectedDialog ? "1" : "0");
        }

        public void SavePromptOnExitIfConnected(bool x)
        {
            promptOnExitIfConnected = x;
            if (doNotSaveCredentials) return;
            props.write("promptonexitifconnected", promptOnExitIfConnected ? "1" : "0");
        }


        private void deleteRegistryKey()
        {

            string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Opened writable so the value can be deleted; it is removed only if present, so
            // calling this when auto start is off does nothing.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(runKey, true))
            {
                if (key != null) // Key exist
                {
                    if (key.GetValue(this.appName) != null)
                    {
                        key.DeleteValue(appName);
                    }
                }
            }


        }


        /// <summary>
        /// Turning saving off deletes the INI file and the Run value at once, and the Save methods
        /// then return before touching props, so its null is never dereferenced. Turning saving
        /// back on only creates a new property file object; values are written again as each Save
        /// method is next called.
        /// </summary>
        public void toggleSaveSettings()
        {
            doNotSaveCredentials = !doNotSaveCredentials;

            if (doNotSaveCredentials)
            {
                deleteRegistryKey();
                File.Delete(propFileName);
                props = null;
            }
            else
            {
                props = new PropertyFile(propFileName);
            }
        }

        public bool PasswordsMatch()
        {
            return Password1.Equals(Password2);
        }

        /// <summary>
        /// A true result means the dial was started, not that the connection is up; the outcome
        /// arrives later in Dialer_DialCompleted.
        /// </summary>
        public bool Connect()
        {
            if (!canConnect())
                return false;

            this.MainForm.Connecting();

            // The phone book file is deleted and rebuilt on each connect, so the entry always
            // carries the current Host.
            deletePhoneBook();

            // add the VPN entry to the phone book

            if (!AddEntryToPhonebook())
            {
                this.MainForm.Connected(false);
                return false;
            }

            // Dial

            Dialer.EntryName = EntryName;
            Dialer.PhoneBookPath = phoneBookName;

            // Credentials to use during authentication

            try
            {
                Dialer.Credentials = new NetworkCredential(Username, Password1);
                // The returned handle is stored for BusyOrConnected and Disconnect.
                handle = Dialer.DialAsync();

            }
            catch (Exception e)
            {
                this.MainForm.ConnectError(e.ToString());
                ShowBalloonTip(true, Resources.connectionError);
                return false;
            }


            return true;
        }

        private void ShowBalloonTip(Boolean isError, string text)
        {

            notifyIcon.BalloonTipTitle = "SoldaZo VPN Utility";
            notifyIcon.BalloonTipText = text;
            notifyIcon.BalloonTipIcon = isError ? ToolTipIcon.Error : ToolTipIcon.Info;
            // Removing the handler before adding it keeps exactly one subscription, so one click
            // on any later balloon shows the form once.
            notifyIcon.BalloonTipClicked -= new EventHandler(notifyIcon_BalloonTipClicked);
            notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
            notifyIcon.ShowBalloonTip(10000);
        }

        void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            this.MainForm.Show();
        }

        private void RemoveEntry()
        {
            customPhoneBook.Entries.Remove(EntryName);
        }

        /// <summary>
        /// Builds a VPN entry on the PPTP device for the current Host that requires MS-CHAP v2; the
        /// other protocols are turned off and Windows logon credentials are not used, so the
        /// dialer's own credentials authenticate.
        /// </summary>
        private void CreateEntry()
        {
            Entry = RasEntry.CreateVpnEntry(EntryName,
                Host,
                RasVpnStrategy.Default,
                RasDevice.GetDeviceByName("(PPTP)",
                    RasDeviceType.Vpn));

            Entry.Options.RequireMSChap2 = true;
            Entry.Options.PreviewDomain = false;
            Entry.Options.RequireSpap = false;
            Entry.Options.RequireMSChap = false;
            Entry.Options.RequireChap = false;
            Entry.Options.RequireWin95MSChap = false;
            Entry.Options.RequirePap = false;
            Entry.Options.UseLogOnCredentials = false;
        }

        // Add the VPN entry to the phonebook

        private bool AddEntryToPhonebook()
        {
            try
            {
               
                // The book is opened once per RasPhoneBook instance; deletePhoneBook resets the
                // flag when it swaps in a new one.
                if (!customPhoneBookOpened) {
                    customPhoneBook.Open(phoneBookName);
                    customPhoneBookOpened = true;
                }
                // Removing any entry with the same name first keeps Add from failing on a
                // duplicate.
                RemoveEntry();
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial gets its own message and any other open failure a general one;
                // either returns false so Connect stops before dialing.
                addMessage(Resources.unathorizedAccess);
                return false;

            }
            catch (Exception)
            {
                addMessage(Resources.entryOpenFailed);
                return false;
            }




            try
            {
                CreateEntry();
                customPhoneBook.Entries.Add(Entry);
            }
            catch (Exception)
            {
                addMessage(Resources.entryAddFailed);
                return false;
            }

            return true;
        }

        private void Dialer_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Each dial state is appended to the status box as its own line.
            this.MainForm.StatusTextBoxAppend(e.State + "\r\n");
        }

        private void Dialer_DialCompleted(object sender, DialCompletedEventArgs e)
        {

            // Connect only if not canceled

            if (e.Cancelled)
            {
                addMessage(Resources.connectionCanceled);
                this.MainForm.Connected(false);
                lock (monitor)
                {
                    // Only the cancel path pulses, which wakes Exit's wait loop at once when
                    // Disconnect cancelled a dial.
                    Monitor.Pulse(monitor);
                }
            }
            else if (e.TimedOut)
            {
                addMessage(Resources.connectionTimeout);
                this.MainForm.Connected(false);
            }
            else if (e.Error != null)
            {
                this.MainForm.StatusTextBoxAppend(e.Error.ToString());
                ShowBalloonTip(true, Resources.connectionError);
            }
            else if (e.Connected)

            {
                addMessage(Resources.connectionSuccessful);
                this.MainForm.Connected(true);

                if (sendToTrayAfterConnect)
                {
                    this.MainForm.Hide();
                }
            }

            // Every outcome except success reaches this call, so the form is also told it is
            // disconnected after an error; a timeout makes the call twice.
            if (!e.Connected)
            {
                this.MainForm.Connected(false);
            }
        }
        private void addMessage(string msg)
        {
            this.MainForm.StatusTextBoxAppend(msg);
            ShowBalloonTip(false, msg);
        }

        /// <summary>
        /// Are we connecting or connected?
        /// </summary>
        /// <returns>true if we are connecting or connected</returns>
        public bool BusyOrConnected()
        {
            // Dialer is busy if it is still connecting

            if (Dialer.IsBusy)
            {
                return true;
            }

            // See if connected

            return handle != null &&
                RasConnection.GetActiveConnectionByHandle(handle) != null;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            // HangUp if still connecting

            if (Dialer.IsBusy)
            {
                // Cancelling raises DialCompleted with Cancelled set, which reports the cancel and
                // pulses the monitor.
                Dialer.DialAsyncCancel();
            }
            else
            {
                RasConnection connection =
                    RasConnection.GetActiveConnectionByHandle(handle);
                if (connection != null)
                {
                    connection.HangUp(2000);  // Timeout after two seconds
                }
            }
            // The form is told it is disconnected right away, before the hang up or cancel has
            // finished.
            this.MainForm.Connected(false);
        }


        public void SetCountry(string json)
        {
            // The code is searched for anywhere in the text, with UK checked before US; text
            // containing neither leaves the country unchanged.
            if (json.IndexOf("UK") > -1)
            {
                this.MainForm.SetCountry("UK");
            }
            else if (json.IndexOf("US") > -1)
            {
                this.MainForm.SetCountry("US");
            }

        }
        public void DisplayInfo(string info)
        {
            this.MainForm.StatusTextBoxAppend(info);
        }
    }
}
