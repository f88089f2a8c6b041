/*
 * Tests settings persistence and small helpers. One test saves every field through the dialog,
 * clears the in-memory values and checks that GetSettingInfo and ConnectFile bring them back.
 * Others check that a wrong program password keeps the settings hidden, that probing a missing
 * serial port fails, and that DateIran and ToPersianNumber give the expected Persian date text and
 * digits.
 */
using System;
using System.Globalization;
using WindowsFormsApplication8;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsSavedByTheDialogComeBackThroughGetSettingInfoAndConnectFile()
    {
        Host.SaveSettings(d =>
        {
            d.txtServer.Text = "server";
            d.txtCatalog.Text = "catalog";
            d.txtUserId.Text = "user";
            d.txtPassword.Text = "password";
            d.chkAttachDb.Checked = false;
            d.txtModemPort.Text = "/dev/ttyUSB0";
            d.chkBackupA.Checked = true;
            d.txtEmailUserid.Text = "mail";
            d.txtEmailPassword.Text = "mail password";
            d.txtEmailDisplayname.Text = "Contact";
            d.txtNewProgramPassword.Text = "new password";
        });
        // Clearing the statics ensures the assertions below see values that GetSettingInfo read
        // back from storage, not ones left in memory by the dialog.
        ClsSetting.ModemPortName_ = ClsSetting.EmailUserid = ClsSetting.EmailPassword = ClsSetting.EmailDisplayname = Security.PasswordProgram_ = null;
        ClsSetting.Backup_A = false;
        // Set to the opposite of the saved false, so the assertion proves that it was reloaded.
        ConnectionInfo.ConnectionStringAttachDb = true;
        new ClsSetting().GetSettingInfo();
        Assert.Equal(Security.MD5("new password"), Security.PasswordProgram_);
        Assert.Equal(new object[] { "/dev/ttyUSB0", true, false, "mail", "mail password", "Contact" },
            new object[] { ClsSetting.ModemPortName_, ClsSetting.Backup_A, ConnectionInfo.ConnectionStringAttachDb, ClsSetting.EmailUserid, ClsSetting.EmailPassword, ClsSetting.EmailDisplayname });
        var info = new ConnectionInfo();
        info.ConnectFile();
        Assert.Equal(new[] { "server", "catalog", "user", "password" }, new[] { info.DataSource, info.InitialCatalog, info.UserId, info.Password });
    }

    [Fact]
    public void AWrongProgramPasswordDoesNotOpenTheSettings()
    {
        Security.PasswordProgram_ = Security.MD5(Host.ProgramPassword);
        using (var dialog = new frmPassword())
        {
            dialog.Show();
            dialog.txtProgramPassword.Text = "wrong";
            Assert.Equal(new[] { "رمز برنامه اشتباه است" }, Host.Dialogs(dialog.btnLogin.PerformClick));
            Assert.False(dialog.pnlSettings.Visible);
        }
    }

    [Fact]
    public void ChPortModemAnswersFalseForAPortThatDoesNotExist()
    {
        Assert.False(ClsSetting.ChPortModem("/dev/ttyMissing"));
    }

    [Fact]
    public void DateIranGivesTodaysPersianDateAfterItsWeekdayInPersianDigits()
    {
        var calendar = new PersianCalendar();
        DateTime now = DateTime.Now;
        string date = calendar.GetYear(now) + "/" + calendar.GetMonth(now) + "/" + calendar.GetDayOfMonth(now);
        // Indexed by DayOfWeek, where Sunday is 0, so the entries run from Sunday to Saturday.
        string[] days = { " یکشنبه ", "دوشنبه ", "سه شنبه ", "چهارشنبه ", "پنجشنبه ", "جمعه ", "شنبه " };
        Assert.Equal(date, ClsSetting.DateIran(false));
        Assert.Equal(days[(int)now.DayOfWeek] + date, ClsSetting.DateIran(true));
        // Each ASCII digit becomes its Persian digit, while slashes and spaces are kept.
        Assert.Equal("۱۴۰۵/۹/۲۲ ۰۳۸۶۷", ClsSetting.ToPersianNumber("1405/9/22 03867"));
    }
}
