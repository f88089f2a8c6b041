/*
 * Shows a form for writing and sending an email. Its rows and buttons are built with the static
 * layout helpers of frmPassword. The attachment button fills a semicolon-separated path list. The
 * send button passes the fields, with the account values held in ClsSetting, to
 * ClsSetting.SendMessage and reports the outcome in a message box.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication8
{
    class frmEmail : Form
    {
        internal TextBox txtTo, txtSubject, txtBody, txtAttach;
        internal Button btnSend;

        public frmEmail()
        {
            Text = "ارسال ایمیل";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // NewPanel gives two columns, so each Row call adds a caption label and its control
            // side by side.
            TableLayoutPanel panel = frmPassword.NewPanel();
            txtTo = frmPassword.Row(panel, "گیرندگان (با , جدا شود)", new TextBox());
            txtSubject = frmPassword.Row(panel, "موضوع", new TextBox());
            txtBody = frmPassword.Row(panel, "متن", new TextBox { Multiline = true, Height = 120 });
            txtAttach = frmPassword.Row(panel, "پیوست ها", new TextBox());
            frmPassword.Command(panel, "انتخاب پیوست", btnAttach_Click);
            btnSend = frmPassword.Command(panel, "ارسال", btnSend_Click);
            Controls.Add(panel);
        }

        void btnAttach_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == DialogResult.OK)
                txtAttach.Text = string.Join(";", dialog.FileNames);
        }

        void btnSend_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the synchronous send, which blocks the UI thread until
            // SendMessage returns.
            Cursor.Current = Cursors.WaitCursor;
            // The sender account comes from ClsSetting's static fields, so GetSettingInfo or a
            // saved settings dialog must have filled them first. EmailTests expects recipient
            // entries that are not addresses to be skipped while the rest still receive the mail.
            bool sent = ClsSetting.SendMessage(txtSubject.Text, txtBody.Text, ClsSetting.EmailUserid, ClsSetting.EmailPassword, ClsSetting.EmailDisplayname, txtTo.Text, txtAttach.Text);
            Cursor.Current = Cursors.Default;
            frmPassword.Say(sent, "ایمیل با موفقیت ارسال شد.", "خطا در ارسال ایمیل");
        }
    }
}
