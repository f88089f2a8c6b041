/*
 * Shows the main phone-book window: a read-only grid of every row of TellTbl, a label with today's
 * Persian date, and a menu for settings, backup, restore, deleting all numbers and email. On load
 * it reads the saved settings, connects to the database, runs the automatic backup if it is
 * enabled, and fills the grid. The restore and delete items reload the grid afterwards so it
 * matches the table.
 */
using System;
using System.Windows.Forms;
using FMessegeBox;

namespace WindowsFormsApplication8
{
    class frmMain : Form
    {
        /// <summary>
        /// ReadOnly with no new-row line makes the grid display only; changes reach TellTbl through
        /// the menu actions alone.
        /// </summary>
        internal DataGridView gridNumbers = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        internal Label lblDate = new Label { Dock = DockStyle.Bottom };

        public frmMain()
        {
            Text = "دفترچه تلفن";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            Width = 600;
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("تنظیمات", null, (s, e) => new frmPassword().ShowDialog());
            menu.Items.Add("پشتیبانگیری", null, (s, e) => ClsSetting.BackupDatabase());
            // The grid is bound to a copied DataTable, not to the live table, so it must be
            // reloaded after the restore to show the restored rows.
            menu.Items.Add("برگرداندن اطلاعات", null, (s, e) => { ClsSetting.RestoreDatabase(); LoadNumbers(); });
            menu.Items.Add("پاک کردن تمامی شماره ها", null, (s, e) => { ClsSetting.DeleteNumber(); LoadNumbers(); });
            menu.Items.Add("ارسال ایمیل", null, (s, e) => new frmEmail().ShowDialog());
            Controls.Add(gridNumbers);
            Controls.Add(lblDate);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Load += frmMain_Load;
        }

        void frmMain_Load(object sender, EventArgs e)
        {
            // Settings are read first because the connection and the Backup_A check below depend
            // on the values GetSettingInfo loads.
            new ClsSetting().GetSettingInfo();
            new ConnectionInfo().ConnectDB_Info();
            if (IsDisposed)
                return; // ConnectDB_Info's Application.Restart has closed this instance
            // Runs only when automatic backup was switched on in the settings dialog;
            // DatabaseTests shows that a second call on the same day leaves the existing file
            // untouched.
            if (ClsSetting.Backup_A)
                ClsSetting.BackupDatabase_A();
            LoadNumbers();
            lblDate.Text = ClsSetting.ToPersianNumber(ClsSetting.DateIran(true));
        }

        void LoadNumbers()
        {
            try
            {
                // GetTable returns a DataSet; its first table becomes the grid's source. On
                // failure the grid keeps its previous source and the error text is shown instead.
                gridNumbers.DataSource = ConnectionInfo.GetTable("select * from TellTbl").Tables[0];
            }
            catch (Exception ex)
            {
                FarsiMessegeBox.Show(ex.Message, "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Error);
            }
        }
    }
}
