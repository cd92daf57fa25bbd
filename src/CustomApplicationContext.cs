/*
 * Runs the VPN utility as a tray-icon application. The context builds a NotifyIcon and hands it to
 * a Manager and a MainForm. Depending on Manager settings, it then shows the form or stays in the
 * tray, and it may connect at once. The tray menu is rebuilt every time it opens: Show, then
 * Connect or Disconnect depending on Manager state, then Exit. Left clicks open the same menu. On
 * thread exit, any open intro form and the main form are closed before the base shutdown runs.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using WpfFormLibrary;
using Application = System.Windows.Forms.Application;

namespace SoldaZo.VpnUtility {
    public class CustomApplicationContext : ApplicationContext {
        private readonly Manager Manager;
        public MainForm mainForm = null;

        /// <summary>
        /// Order matters here: notifyIcon is null until InitializeContext runs, and the main form
        /// is registered with Manager before the optional Connect call.
        /// </summary>
        public CustomApplicationContext() {
            InitializeContext();
            Manager = new Manager(notifyIcon, this);
            mainForm = new MainForm(Manager, notifyIcon);
            Manager.setMainForm(mainForm);
            if (!Manager.startInSystemTray) {
                mainForm.Show();
                mainForm.Activate();
                mainForm.Focus();
            }
            if (Manager.AutoConnect)
                Manager.Connect();
        }

        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = false;
            // Items are cleared and recreated on each opening, so the menu always reflects the
            // current connection state when it appears.
            notifyIcon.ContextMenuStrip.Items.Clear();
            notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler(Properties.Resources.show, showItem_Click));
            if (Manager.BusyOrConnected())
                notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler(Properties.Resources.disconnect, disconnectItem_Click));
            else {
                ToolStripMenuItem connectMenu = ToolStripMenuItemWithHandler(Properties.Resources.connect, connectItem_Click);
                // When a connection is possible in principle but Manager.canConnect() returns
                // false, Connect is still listed but greyed out.
                connectMenu.Enabled = Manager.canConnect();
                notifyIcon.ContextMenuStrip.Items.Add(connectMenu);
            }
            notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler(Properties.Resources.exit, exitItem_Click));
        }

        private ToolStripMenuItem ToolStripMenuItemWithHandler(string displayText, EventHandler eventHandler) {
            var item = new ToolStripMenuItem(displayText);
            if (eventHandler != null)
                item.Click += eventHandler;
            return item;
        }

        private void exitItem_Click(object sender, System.EventArgs e) {
            Manager.Exit();
        }

        private void showItem_Click(object sender, System.EventArgs e) {
            ShowMainForm();
        }

        private void connectItem_Click(object sender, System.EventArgs e) {
            // Manager.Connect is called only when mainForm.Connecting() returns true.
            if (mainForm.Connecting())
                Manager.Connect();
        }

        private void disconnectItem_Click(object sender, System.EventArgs e) {
            // This reuses the connect button handler with null sender and args, so that handler must
            // not depend on them.
            mainForm.ConnectButton_Click(null, null);
        }

        /// <summary>
        /// The IntroForm field keeps at most one intro window open. A second request activates the
        /// existing window, and IntroForm_Closed resets the field so the next request creates a
        /// fresh form.
        /// </summary>
        private void ShowIntroForm() {
            if (IntroForm == null) {
                IntroForm = new IntroForm();
                IntroForm.Closed += IntroForm_Closed;
                IntroForm.Show();
            } else
                IntroForm.Activate();
        }

        private void ShowMainForm() {
            mainForm.Show();
            mainForm.Focus();
        }

        private IntroForm IntroForm = null;

        private void notifyIcon_DoubleClick(object sender, System.EventArgs e) {
            ShowMainForm();
        }

        private void notifyIcon_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // Windows Forms shows the context menu on right click by itself. For the left
                // button, the non-public NotifyIcon method ShowContextMenu is looked up by
                // reflection and invoked, so both buttons open the menu.
                var mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(notifyIcon, null);
            }
        }

        private void showHelpItem_Click(object sender, System.EventArgs e) {
            ShowIntroForm();
        }

        private void IntroForm_Closed(object sender, EventArgs e) {
            IntroForm = null;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIcon;

        private void InitializeContext() {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            /* each toolstripmenuitem requires a new instance - you cannot reuse an existing item instance */
            this.notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            // The icon starts as the disabled variant. Text is the tooltip, and setting Visible
            // makes the icon appear in the tray straight away.
            this.notifyIcon.Icon = Properties.Resources._16x16_disabled;
            this.notifyIcon.Text = Properties.Resources.vpnUtility;
            this.notifyIcon.Visible = true;
            notifyIcon.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip_Opening);
            notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            notifyIcon.MouseUp += new MouseEventHandler(notifyIcon_MouseUp);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // notifyIcon was created with this.components as its container, so disposing the
            // container also disposes the tray icon.
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
        }

        /// <summary>
        /// The intro form is closed only if one is open, and the main form is closed before
        /// base.ExitThreadCore ends the message loop.
        /// </summary>
        protected override void ExitThreadCore() {
            if (IntroForm != null)
                IntroForm.Close();
            mainForm.Close();
            base.ExitThreadCore();
        }

        #endregion
    }

}
