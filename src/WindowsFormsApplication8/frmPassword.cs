/*
 * Implements the settings dialog, guarded by the program password, and the static layout and
 * message helpers shared with frmEmail. The window first shows only the login panel. A correct
 * password loads the current connection, modem, backup and email values into a second, hidden
 * panel and swaps the panels. Saving writes the connection details to an encrypted ServerInfo.ini,
 * copies the other values into the static fields of ConnectionInfo, ClsSetting and Security, and
 * persists them with SaveSettingInfo. Extra buttons check the database, probe the modem port and
 * attach the database.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FMessegeBox;

namespace WindowsFormsApplication8
{
    class frmPassword : Form
    {
        /// <summary>
        /// Both panels live on the same form; only one is visible at a time, and with AutoSize the
        /// form shrinks or grows to fit whichever is shown.
        /// </summary>
        internal TableLayoutPanel pnlLogin = NewPanel(), pnlSettings = NewPanel();
        internal TextBox txtProgramPassword, txtServer, txtCatalog, txtUserId, txtPassword, txtModemPort, txtEmailUserid, txtEmailPassword, txtEmailDisplayname, txtNewProgramPassword;
        internal CheckBox chkAttachDb, chkBackupA;
        internal Button btnLogin, btnSave;

        public frmPassword()
        {
            Text = "تنظیمات";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterParent;
            txtProgramPassword = Row(pnlLogin, "رمز برنامه", new TextBox { UseSystemPasswordChar = true });
            btnLogin = Command(pnlLogin, "ورود", btnLogin_Click);
            txtServer = Row(pnlSettings, "سرور", new TextBox());
            txtCatalog = Row(pnlSettings, "بانک اطلاعاتی", new TextBox());
            txtUserId = Row(pnlSettings, "نام کاربری", new TextBox());
            txtPassword = Row(pnlSettings, "رمز عبور", new TextBox { UseSystemPasswordChar = true });
            chkAttachDb = Row(pnlSettings, "اتصال به فایل بانک", new CheckBox());
            txtModemPort = Row(pnlSettings, "پورت مودم", new TextBox());
            chkBackupA = Row(pnlSettings, "پشتیبانگیری خودکار", new CheckBox());
            txtEmailUserid = Row(pnlSettings, "نام کاربری ایمیل", new TextBox());
            txtEmailPassword = Row(pnlSettings, "رمز ایمیل", new TextBox { UseSystemPasswordChar = true });
            txtEmailDisplayname = Row(pnlSettings, "نام نمایشی ایمیل", new TextBox());
            txtNewProgramPassword = Row(pnlSettings, "رمز جدید برنامه", new TextBox { UseSystemPasswordChar = true });
            btnSave = Command(pnlSettings, "ذخیره", btnSave_Click);
            // This check uses the text as typed, before saving, so an address can be tried first.
            // The catalog box is not passed on; only the server, user and password are.
            Command(pnlSettings, "بررسی بانک اطلاعاتی", (s, e) => Say(ClsSetting.CheckDB(txtServer.Text, txtUserId.Text, txtPassword.Text), "بانک اطلاعاتی وجود دارد.", "بانک اطلاعاتی یافت نشد."));
            Command(pnlSettings, "بررسی پورت مودم", (s, e) => Say(ClsSetting.ChPortModem(txtModemPort.Text), "مودم پاسخ داد.", "مودم پاسخ نداد."));
            Command(pnlSettings, "نصب بانک اطلاعاتی", (s, e) => ClsSetting.AtachDB());
            // The settings panel stays hidden until btnLogin_Click accepts the password, so no
            // stored value is shown before then.
            pnlSettings.Visible = false;
            Controls.Add(pnlSettings);
            Controls.Add(pnlLogin);
            // Enter presses Login at first; after a successful login it is moved to Save.
            AcceptButton = btnLogin;
        }

        /// <summary>
        /// Two columns make each Row a caption-and-control pair; Command buttons take a single
        /// cell, so they fill the grid left to right.
        /// </summary>
        internal static TableLayoutPanel NewPanel()
        {
            return new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
        }

        /// <summary>
        /// Generic so the caller gets back the concrete control type, for example a CheckBox, and
        /// can keep it in a typed field without a cast.
        /// </summary>
        internal static T Row<T>(TableLayoutPanel panel, string caption, T control) where T : Control
        {
            panel.Controls.Add(new Label { Text = caption, AutoSize = true });
            // A fixed width keeps all input boxes aligned in the second column, whatever the
            // caption lengths.
            control.Width = 200;
            panel.Controls.Add(control);
            return control;
        }

        internal static Button Command(TableLayoutPanel panel, string caption, EventHandler click)
        {
            Button button = new Button { Text = caption, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Shows whenYes with an information icon when yes is true, otherwise whenNo with a warning
        /// icon. The caption is left empty.
        /// </summary>
        internal static void Say(bool yes, string whenYes, string whenNo)
        {
            FarsiMessegeBox.Show(yes ? whenYes : whenNo, "", FMessegeBoxButtons.OK, yes ? FMessegeBoxIcons.Information : FMessegeBoxIcons.Warning);
        }

        void btnLogin_Click(object sender, EventArgs e)
        {
            // Only the MD5 hash of the typed text is compared with the stored hash; a wrong entry
            // returns before any stored value is loaded into the boxes.
            if (Security.MD5(txtProgramPassword.Text) != Security.PasswordProgram_)
            {
                FarsiMessegeBox.Show("رمز برنامه اشتباه است", "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Warning);
                return;
            }
            ConnectionInfo info = new ConnectionInfo();
            // ConnectFile reads the saved server file into the four properties copied below; the
            // other fields come from values already held in memory.
            info.ConnectFile();
            txtServer.Text = info.DataSource;
            txtCatalog.Text = info.InitialCatalog;
            txtUserId.Text = info.UserId;
            txtPassword.Text = info.Password;
            chkAttachDb.Checked = ConnectionInfo.ConnectionStringAttachDb;
            txtModemPort.Text = ClsSetting.ModemPortName_;
            chkBackupA.Checked = ClsSetting.Backup_A;
            txtEmailUserid.Text = ClsSetting.EmailUserid;
            txtEmailPassword.Text = ClsSetting.EmailPassword;
            txtEmailDisplayname.Text = ClsSetting.EmailDisplayname;
            pnlLogin.Visible = false;
            pnlSettings.Visible = true;
            AcceptButton = btnSave;
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            // The four values are joined with newlines in the order in which SettingsTests expects
            // ConnectFile to give them back: server, catalog, user, password.
            string serverInfo = txtServer.Text + '\n' + txtCatalog.Text + '\n' + txtUserId.Text + '\n' + txtPassword.Text;
            // The file sits beside the executable and is encrypted with Security.Password_. It is
            // overwritten on every save.
            File.WriteAllText(Application.StartupPath + @"\ServerInfo.ini", new Security().Encrypt_Text(serverInfo, Security.Password_));
            ConnectionInfo.ConnectionStringAttachDb = chkAttachDb.Checked;
            ClsSetting.ModemPortName_ = txtModemPort.Text;
            ClsSetting.Backup_A = chkBackupA.Checked;
            ClsSetting.EmailUserid = txtEmailUserid.Text;
            ClsSetting.EmailPassword = txtEmailPassword.Text;
            ClsSetting.EmailDisplayname = txtEmailDisplayname.Text;
            // An empty box keeps the current password; otherwise its MD5 hash replaces the stored
            // one.
            if (txtNewProgramPassword.Text.Length > 0)
                Security.PasswordProgram_ = Security.MD5(txtNewProgramPassword.Text);
            // Runs after all the static fields are set, so the stored settings reflect every value
            // entered in this dialog.
            new ClsSetting().SaveSettingInfo();
            FarsiMessegeBox.Show("تنظیمات ذخیره شد.", "", FMessegeBoxButtons.OK, FMessegeBoxIcons.Information);
        }
    }
}
