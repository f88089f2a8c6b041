/*
 * Tests the database features against a SqlServerStandIn server. A class fixture first connects to
 * master and attaches the Tell database through AtachDB. Each test then points the program back at
 * Tell, inserts rows, and drives ClsSetting calls or frmMain menu items while Host.Dialogs answers
 * and records their message boxes and file dialogs.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WindowsFormsApplication8;
using Xunit;

// Tell attached to a stand-in of its own through the settings dialog and AtachDB.
public class TellDatabase : SqlServerStandIn
{
    public TellDatabase()
    {
        // AtachDB runs over the current connection, so the fixture first connects to master, where
        // Tell does not yet exist.
        Connect("master");
        Host.Dialogs(ClsSetting.AtachDB);
    }
}

public class DatabaseTests : IClassFixture<TellDatabase>
{
    public DatabaseTests(TellDatabase server)
    {
        // xUnit builds this class anew for each test. Reconnecting each time restores the Tell
        // settings, which other tests may have overwritten by saving their own values.
        server.Connect("Tell");
    }

    static string[] Numbers(frmMain main)
    {
        // The grid's DataSource is the DataTable that LoadNumbers binds; this reads its Number
        // column.
        return ((DataTable)main.gridNumbers.DataSource).Rows.Cast<DataRow>().Select(r => (string)r["Number"]).ToArray();
    }

    static ToolStripItem Menu(frmMain main, int index)
    {
        // Items are indexed in the order frmMain adds them: 0 settings, 1 backup, 2 restore, 3
        // delete all, 4 email.
        return main.MainMenuStrip.Items[index];
    }

    [Fact]
    public void CheckDbFindsTellOnceAtachDbHasAttachedIt()
    {
        using (var server = new SqlServerStandIn())
        {
            server.Connect("master");
            // Tell is absent before the attach, and a wrong password makes CheckDB return false
            // even after it has been attached.
            Assert.False(ClsSetting.CheckDB(server.Server, "sa", "secret"));
            Assert.Equal(new[] { "بانک اطلاعاتی با موفقیت نصب گردید." }, Host.Dialogs(ClsSetting.AtachDB));
            Assert.True(ClsSetting.CheckDB(server.Server, "sa", "secret"));
            Assert.False(ClsSetting.CheckDB(server.Server, "sa", "wrong"));
        }
    }

    [Fact]
    public void TheMainWindowShowsTellTblAndTodaysDate()
    {
        ConnectionInfo.QueryRun("insert into TellTbl (Number) values ('02112345678')");
        using (var main = new frmMain())
        {
            // No dialog during Show means that Load connected and filled the grid without an error
            // message.
            Assert.Empty(Host.Dialogs(main.Show));
            Assert.Contains("02112345678", Numbers(main));
            Assert.Equal(ClsSetting.ToPersianNumber(ClsSetting.DateIran(true)), main.lblDate.Text);
        }
    }

    [Fact]
    public void AutoBackupWritesTodaysFileOnce()
    {
        // The automatic backup is named from today's Persian date with its slashes replaced by
        // dots, inside the SQL Backup folder beside the executable.
        string file = Path.Combine(Host.Folder, "SQL Backup", "Backup " + ClsSetting.DateIran(false).Replace("/", ".") + ".bak");
        File.Delete(file);
        Assert.Empty(Host.Dialogs(ClsSetting.BackupDatabase_A));
        Assert.True(File.Exists(file));
        var written = File.GetLastWriteTimeUtc(file);
        ClsSetting.BackupDatabase_A();
        // An unchanged write time shows that the second call on the same day did not rewrite the
        // file.
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));
    }

    [Fact]
    public void DeleteNumberEmptiesTellTblAndTheNextRowGetsIdentityOne()
    {
        ConnectionInfo.QueryRun("insert into TellTbl (Number) values ('1'); insert into TellTbl (Number) values ('2')");
        Assert.Equal(new[] { "تمامی اطلاعات با موفقیت پاک شد." }, Host.Dialogs(ClsSetting.DeleteNumber));
        Assert.Equal(0, ConnectionInfo.GetTable("select * from TellTbl").Tables[0].Rows.Count);
        ConnectionInfo.QueryRun("insert into TellTbl (Number) values ('3')");
        // After the deletion the identity restarts, so the first new row gets ID 1. QueryRun
        // returns the scalar as a long.
        Assert.Equal(1L, ConnectionInfo.QueryRun("select ID from TellTbl"));
    }

    [Fact]
    public void RestoreBringsBackARowDeletedAfterTheBackup()
    {
        string file = Path.Combine(Host.Folder, "SQL Backup", "test.bak");
        File.Delete(file);
        ConnectionInfo.QueryRun("insert into TellTbl (Number) values ('09121111111')");
        using (var main = new frmMain())
        {
            Host.Dialogs(main.Show);
            // The file argument is typed into the save dialog that the backup item opens; the
            // restore item below reopens the same file.
            Assert.Contains("پشتیبانگیری با موفقیت انجام شد.", Host.Dialogs(Menu(main, 1).PerformClick, file));
            Host.Dialogs(Menu(main, 3).PerformClick);
            Assert.DoesNotContain("09121111111", Numbers(main));
            Assert.Contains("برگرداندن اطلاعات با موفقیت انجام شد.", Host.Dialogs(Menu(main, 2).PerformClick, file));
            Assert.Contains("09121111111", Numbers(main));
        }
    }
}
