// Test support: runs the program's code from Contact.exe's folder, answers the windows that a job
// opens, and starts the stand-ins of stubs/.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApplication8;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public const string ProgramPassword = "the tests' own";

    [DllImport("__Internal")]
    static extern void mono_runtime_set_main_args(int argc, string[] argv);

    static Host()
    {
        // Mono's Application.StartupPath is the folder of the process's first argument: make it Contact.exe's.
        mono_runtime_set_main_args(1, new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contact.exe") });
        Directory.CreateDirectory(Path.Combine(Application.StartupPath, "SQL Backup"));
    }

    public static string Folder => Application.StartupPath;

    // Runs the job on this thread. Each modal window it opens is closed, or, for a file dialog, given
    // the file and accepted. Returns their texts: a message box's message, else the window's caption.
    public static List<string> Dialogs(Action job, string file = null)
    {
        var seen = new List<string>();
        var handled = new HashSet<Form>();
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && handled.Add(f)).ToList())
            {
                FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(message == null ? form.Text : (string)message.GetValue(form));
                ComboBox fileName = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (fileName == null)
                    form.Close();
                else
                {
                    fileName.Text = file;
                    ((Button)form.AcceptButton).PerformClick();
                }
            }
        };
        timer.Start();
        try { job(); }
        finally { timer.Dispose(); }
        return seen;
    }

    // Fills and saves the settings dialog as a user does, behind the program password in force.
    public static void SaveSettings(Action<frmPassword> fill)
    {
        Security.PasswordProgram_ = Security.MD5(ProgramPassword);
        using (var dialog = new frmPassword())
        {
            dialog.Show();
            dialog.txtProgramPassword.Text = ProgramPassword;
            dialog.btnLogin.PerformClick();
            fill(dialog);
            Dialogs(dialog.btnSave.PerformClick);
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Starts python3 stubs/SCRIPT with the arguments and waits until it listens on the port.
    public static Process Stub(string script, int port, params string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        string arguments = string.Join(" ", new[] { Path.Combine(dir, "stubs", script) }.Concat(args).Select(a => "\"" + a + "\""));
        Process process = Process.Start(new ProcessStartInfo("python3", arguments) { UseShellExecute = false });
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            try { new TcpClient("127.0.0.1", port).Close(); return process; }
            catch (SocketException) { }
        }
        throw new TimeoutException(script + " did not start");
    }
}

// The SQL Server stand-in on a free port, with a data folder of its own.
public class SqlServerStandIn : IDisposable
{
    public readonly int Port = Host.FreePort();
    readonly string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly Process process;

    public SqlServerStandIn()
    {
        process = Host.Stub("sqlserver.py", Port, Port.ToString(), "sa", "secret", data);
    }

    public string Server => "127.0.0.1," + Port;

    // Points the program at a catalog of this server through the settings dialog, then connects.
    public void Connect(string catalog)
    {
        Host.SaveSettings(d =>
        {
            d.txtServer.Text = Server;
            d.txtCatalog.Text = catalog;
            d.txtUserId.Text = "sa";
            d.txtPassword.Text = "secret";
            d.chkAttachDb.Checked = false;
            d.chkBackupA.Checked = false;
        });
        new ConnectionInfo().ConnectDB_Info();
    }

    public void Dispose()
    {
        process.Kill();
        Directory.Delete(data, true);
    }
}
