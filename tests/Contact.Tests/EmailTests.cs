/*
 * Tests sending email against smtp.py, a Python SMTP server that Host.Stub starts on port 587 for
 * each test. It accepts only the given user and password and writes each accepted message as an
 * .eml file into a temporary folder. One test sends through frmEmail and inspects the stored
 * message; the other checks that a wrong password gives false and stores nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WindowsFormsApplication8;
using Xunit;

public class EmailTests : IDisposable
{
    /// <summary>
    /// A fresh random folder per test instance keeps the .eml count check independent of other
    /// tests.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly Process server;

    public EmailTests()
    {
        server = Host.Stub("smtp.py", 587, "contact", "mail password", folder);
    }

    /// <summary>
    /// Killing the server and deleting the folder after each test frees port 587 for the next
    /// instance.
    /// </summary>
    public void Dispose()
    {
        server.Kill();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SendDeliversTheMessageToTheValidRecipients()
    {
        string attachment = Path.Combine(folder, "numbers.txt");
        File.WriteAllText(attachment, "09120000000");
        ClsSetting.EmailUserid = "contact";
        ClsSetting.EmailPassword = "mail password";
        ClsSetting.EmailDisplayname = "Contact Book";
        using (var form = new frmEmail())
        {
            form.Show();
            // The unparsable middle entry must be dropped while both valid addresses still receive
            // the mail.
            form.txtTo.Text = "a@example.com, not an address, b@example.org";
            form.txtSubject.Text = "Numbers";
            form.txtBody.Text = "The list";
            form.txtAttach.Text = attachment;
            Assert.Equal(new[] { "ایمیل با موفقیت ارسال شد." }, Host.Dialogs(form.btnSend.PerformClick));
        }
        string mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
        // The server records the accepted recipients in this first header line.
        Assert.StartsWith("X-Recipients: a@example.com, b@example.org\n", mail);
        Assert.Contains("Subject: Numbers", mail);
        Assert.Contains("Contact Book", mail);
        Assert.Contains("The list", mail);
        Assert.Contains("numbers.txt", mail);
        // The attachment's bytes must appear base64-encoded in the stored message.
        Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), mail);
    }

    [Fact]
    public void SendMessageAnswersFalseWithAWrongPassword()
    {
        // An empty attachment string means no attachment; a rejected login must yield false and no
        // stored message.
        Assert.False(ClsSetting.SendMessage("Numbers", "The list", "contact", "wrong", "Contact Book", "a@example.com", ""));
        Assert.Empty(Directory.GetFiles(folder, "*.eml"));
    }
}
