/*
 * Holds application-wide settings in static fields and offers static helpers for database backup,
 * restore and attach, modem probing, Persian date and digit formatting, and sending mail through
 * Gmail. An instance is needed only for GetSettingInfo and SaveSettingInfo. These use the
 * instance's Security object to read and write Setting.ini beside the executable as one encrypted
 * string of seven newline-separated values in a fixed order. The backup, restore and attach
 * methods first have ConnectionInfo prepare ConnectionInfo.ConnectionString, then run SQL against
 * it and report the outcome in message boxes rather than return values. DateIran supplies the
 * backup file names, so manual and automatic backups taken on the same day share one default name.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Threading;
using System.IO.Ports;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Net;
using FMessegeBox;
using Contact.Properties;

namespace WindowsFormsApplication8
{
    class ClsSetting
    {
        #region <<-----========== دیگر متغییر ==========----->>
        
        /// <summary>
        /// Default port, used until GetSettingInfo replaces it with the second line of Setting.ini.
        /// </summary>
        static string ModemPortName = "COM3";
        static private string EmailUserid_;
        static private string EmailPassword_;
        static private string EmailDisplayname_;

        /// <summary>
        /// Stored as the third line of Setting.ini and stays false when that file does not exist.
        /// </summary>
        static bool ABackup = false;
        /// <summary>
        /// Each ClsSetting instance has its own Security object, and both settings methods use it.
        /// </summary>
        Security security = new Security();
        #endregion

        #region <<-----========== متغیر عمومی ==========----->>
        public static string ModemPortName_
        {
            get { return ClsSetting.ModemPortName; }
            set { ClsSetting.ModemPortName = value; }
        }
         public static string EmailUserid
        {
            get { return EmailUserid_; }
            set { EmailUserid_ = value; }
        }
        public static string EmailPassword
        {
            get { return EmailPassword_; }
            set { EmailPassword_ = value; }
        }
        public static string EmailDisplayname
        {
            get { return EmailDisplayname_; }
            set { EmailDisplayname_ = value; }
        }
        public static bool Backup_A
        {
            get { return ClsSetting.ABackup; }
            set { ClsSetting.ABackup = value; }
        }
       
        #endregion

        #region <<-----========== دیگر تابع ==========----->>

        /// <summary>
        /// Does nothing when Setting.ini is missing, so the static defaults stay in place. Lines
        /// are read back by position in the order SaveSettingInfo writes them. With fewer than
        /// seven lines, or a null result from Decrypt_Text, an exception is thrown here and is not
        /// caught in this method.
        /// </summary>
        public void GetSettingInfo()
        {

            if (File.Exists(Application.StartupPath + @"\Setting.ini"))
            {
                string read = File.ReadAllText(Application.StartupPath + @"\Setting.ini");
                string text = security.Decrypt_Text(read, Security.Password_);
                // Splits on '\n' only, the same separator SaveSettingInfo joins with.
                string[] lines = text.Split('\n');
                Security.PasswordProgram_ = lines[0];
                ModemPortName = lines[1];
                // Convert.ToBoolean accepts the "True"/"False" text that bool concatenation
                // produces in SaveSettingInfo.
                Backup_A = Convert.ToBoolean(lines[2]);
                ConnectionInfo.ConnectionStringAttachDb = Convert.ToBoolean(lines[3]);
                EmailUserid = lines[4];
                EmailPassword = lines[5];
                EmailDisplayname_ = lines[6];
            }

        }

        public void SaveSettingInfo()
        {

            // Bools concatenate as "True" or "False". A value that itself contains '\n' would
            // shift every later field when the file is read back.
            string text = Security.PasswordProgram_ + '\n' + ModemPortName_ + '\n' + Backup_A + '\n' + ConnectionInfo.ConnectionStringAttachDb + '\n' + EmailUserid + '\n' + EmailPassword + '\n' + EmailDisplayname_;
            // Encrypted with the fixed Security.Password_, the same key GetSettingInfo decrypts
            // with. Encrypt_Text encodes the text as ASCII, so non-ASCII characters, such as
            // Persian letters in the display name, are stored as '?'.
            string encrypted = security.Encrypt_Text(text, Security.Password_);
             File.WriteAllText(Application.StartupPath + @"\Setting.ini", encrypted);

        }

        /// <summary>
        /// Logs into the master catalog of the given server with a SQL login and checks whether a
        /// database named Tell exists. ExecuteScalar returns null when no row matches. Any
        /// exception, including a failed login or an unreachable server, also returns false, so
        /// false does not tell a missing database from a failed connection.
        /// </summary>
        public static bool CheckDB(string Database, string UserID, string Password)
        {
            try
            {
                SqlConnection connection = new SqlConnection("Data Source=" + Database + ";Initial Catalog=master;user id=" + UserID + ";password=" + Password);
                connection.Open();
                SqlCommand command = new SqlCommand("select * from sys.databases where name= 'Tell'", connection);
                object name = command.ExecuteScalar();
                connection.Close();
                if (name == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lets the user choose where to save a full backup of the configured catalog. The default
        /// name is "Backup " plus the Persian date with slashes turned into dots (year.month.day).
        /// Failures are shown to the user and not rethrown.
        /// </summary>
        public static void BackupDatabase()
        {
            ConnectionInfo info = new ConnectionInfo();
            // Filled first, because the command below takes its catalog name from info and its
            // connection from ConnectionInfo.ConnectionString.
            info.ConnectDB_Info();
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "*.bak|*.bak";
            dialog.FileName = "Backup " + DateIran(false).Replace("/", ".");
            dialog.InitialDirectory = Application.StartupPath+ @"\SQL Backup";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (SqlConnection connection = new SqlConnection(ConnectionInfo.ConnectionString))
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        // BACKUP cannot take the database name as a parameter, so it is bracketed
                        // into the text while the path is passed as @path. WITH FORMAT starts a
                        // new media set, so an existing file at that path is overwritten rather
                        // than appended to.
                        SqlCommand command = new SqlCommand("backup database [" + info.InitialCatalog + "] to disk=@path with format", connection);
                        command.Parameters.AddWithValue("@path", dialog.FileName);
                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                        Cursor.Current = Cursors.Default;
                        FarsiMessegeBox.Show("پشتیبانگیری با موفقیت انجام شد.", "", FMessegeBoxButtons.OK, FMessegeBoxIcons.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Unattended daily backup into StartupPath\SQL Backup. It is skipped when a file with
        /// today's name already exists, which includes a manual backup saved under the default name
        /// in that folder. Errors appear as a warning and are not rethrown.
        /// </summary>
        public static void BackupDatabase_A()
        {
            try
            {
                // This path must stay identical to databaseBackUp below, or the one-backup-per-day
                // check stops matching the file that is written.
                if (!File.Exists(Application.StartupPath + @"\SQL Backup\Backup " + DateIran(false).Replace("/", ".") + ".bak"))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ConnectionInfo info = new ConnectionInfo();
                    info.ConnectDB_Info();
                    string databaseBackUp = Application.StartupPath + @"\SQL Backup\Backup " + DateIran(false).Replace("/", ".") + ".bak";
                    using (SqlConnection connection = new SqlConnection(ConnectionInfo.ConnectionString))
                    {
                        SqlCommand command = new SqlCommand("backup database [" + info.InitialCatalog + "] to disk=@path with format", connection);
                        command.Parameters.AddWithValue("@path", databaseBackUp);
                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                FarsiMessegeBox.Show("خطا در انجام پشتیبانگیری خودکار\n" + ex.Message, "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Warning);
            }

        }

        /// <summary>
        /// Overwrites the configured catalog from a chosen .bak file through
        /// ConnectionInfo.QueryRun, reporting success or failure in a message box.
        /// </summary>
        public static void RestoreDatabase()
        {
            ConnectionInfo info = new ConnectionInfo();
            info.ConnectDB_Info();
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "*.bak|*.bak";
            dialog.FileName = "";
            dialog.InitialDirectory = Application.StartupPath + @"\SQL Backup";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // USE [master] moves the session off the target database before RESTORE.
                    // Single quotes in the path are doubled so the name stays inside the N'...'
                    // literal. REPLACE allows overwriting the existing database, and STATS = 10
                    // reports progress every ten percent.
                    string query = "USE [master]; RESTORE DATABASE [" + info.InitialCatalog + "] FROM DISK = N'" + dialog.FileName.Replace("'", "''") + " ' WITH FILE = 1, NOUNLOAD, REPLACE, STATS = 10";
                    ConnectionInfo.QueryRun(query);
                    Cursor.Current = Cursors.Default;
                    FarsiMessegeBox.Show("برگرداندن اطلاعات با موفقیت انجام شد.", "", FMessegeBoxButtons.OK, FMessegeBoxIcons.Information);
                }
                catch (Exception ex)
                {
                    FarsiMessegeBox.Show("خطا در برگرداندن اطلاعات\n" + ex.Message, "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Warning);
                }
            }
        }

        /// <summary>
        /// Attaches Tell.mdf and Tell.ldf from StartupPath\SQL DataBase as database Tell with
        /// sp_attach_db, over the connection ConnectionInfo.ConnectFile prepares. The folder and
        /// both files must exist; otherwise only a warning is shown.
        /// </summary>
        public static void AtachDB()
        {
            try
            {
                if (Directory.Exists(Application.StartupPath + @"\SQL DataBase") && File.Exists(Application.StartupPath + @"\SQL DataBase\Tell.mdf") && File.Exists(Application.StartupPath + @"\SQL DataBase\Tell.ldf"))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ConnectionInfo info = new ConnectionInfo();
                    info.ConnectFile();
                    using (SqlConnection connection = new SqlConnection(ConnectionInfo.ConnectionString))
                    {
                        string cmdText = "EXEC sp_attach_db @dbname = N'Tell', @filename1 = @mdf, @filename2 = @ldf";
                        SqlCommand command = new SqlCommand(cmdText, connection);
                        command.Parameters.AddWithValue("@mdf", Application.StartupPath + @"\SQL DataBase\Tell.mdf");
                        command.Parameters.AddWithValue("@ldf", Application.StartupPath + @"\SQL DataBase\Tell.ldf");
                        command.Connection = connection;
                        command.Connection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        reader.Read();
                        if (!reader.IsClosed)
                            reader.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    FarsiMessegeBox.Show("بانک اطلاعاتی با موفقیت نصب گردید.", "", FMessegeBoxButtons.OK, FMessegeBoxIcons.Information);
                }
                else
                {
                    FarsiMessegeBox.Show("فایل بانک اطلاعاتی وجود ندارد", "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Warning);
                }
            }
            catch (SqlException ex)
            {
                if (ex.ErrorCode == -2146232060)
                {
                    FarsiMessegeBox.Show("تنظیمات بانک اطلاعاتی اشتباه است", "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Warning);
                }
            }
            catch (Exception ex)
            {
                FarsiMessegeBox.Show(ex.Message, "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Error);
            }
        }

        /// <summary>
        /// Swaps each ASCII digit for its Persian digit and leaves every other character as it is,
        /// so "12/3" becomes "۱۲/۳". A null input throws.
        /// </summary>
        public static string ToPersianNumber(string input)
        {
            input = input.Replace("0", "۰");
            input = input.Replace("1", "۱");
            input = input.Replace("2", "۲");
            input = input.Replace("3", "۳");
            input = input.Replace("4", "۴");
            input = input.Replace("5", "۵");
            input = input.Replace("6", "۶");
            input = input.Replace("7", "۷");
            input = input.Replace("8", "۸");
            input = input.Replace("9", "۹");
            return input;
        }

        /// <summary>
        /// Returns today's Persian-calendar date as year/month/day. Parts are not zero-padded, so
        /// single-digit months and days give shorter strings, and the backup file names depend on
        /// this exact format. With DayShow the Persian weekday name is put in front.
        /// </summary>
        public static string DateIran(bool DayShow)
        {
            string result = "";
            PersianCalendar persianCalendar = new PersianCalendar();
            result += persianCalendar.GetYear(DateTime.Now) + "/" + persianCalendar.GetMonth(DateTime.Now) + "/" +persianCalendar.GetDayOfMonth(DateTime.Now);
            if (DayShow)
            {
                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Friday:
                        result = "جمعه " + result;
                        break;
                    case DayOfWeek.Monday:
                        result = "دوشنبه " + result;
                        break;
                    case DayOfWeek.Saturday:
                        result = "شنبه " +result;
                        break;
                    case DayOfWeek.Sunday:
                        result = " یکشنبه " + result;
                        break;
                    case DayOfWeek.Thursday:
                        result = "پنجشنبه " + result;
                        break;
                    case DayOfWeek.Tuesday:
                        result = "سه شنبه " + result;
                        break;
                    case DayOfWeek.Wednesday:
                        result = "چهارشنبه " + result;
                        break;
                } 
            }
            return result;  
        }

        /// <summary>
        /// Probes a port for a modem by opening it with default serial settings, sending "AT\r" and
        /// checking the reply for OK. Any exception, such as a missing or busy port, returns false.
        /// The finally block closes the port on every path.
        /// </summary>
        public static bool ChPortModem(string PortName)
        {
             SerialPort serialPort = new SerialPort();
            serialPort.Close();
            try
            {
                serialPort.PortName = PortName;
                serialPort.Open();
                serialPort.Write("AT\r");
                // ReadExisting returns only what has arrived so far, so a reply slower than 200 ms
                // counts as no modem.
                Thread.Sleep(200);
                if (serialPort.ReadExisting().ToUpper().Contains("OK"))
                {
                   return true;
                }
                else 
                {
                    return false;
                }
            }
            catch
            {
               return false;
            }
            finally
            {
                serialPort.Close();
            }
        }
        
        /// <summary>
        /// Empties TellTbl and reseeds its identity to 0 in one batch, so numbering restarts for
        /// new rows. Errors are shown, not rethrown.
        /// </summary>
        public static void DeleteNumber()
        {
            try
            {
                ConnectionInfo.QueryRun("Delete From TellTbl DBCC CHECKIDENT (TellTbl, RESEED, 0)");
                FarsiMessegeBox.Show("تمامی اطلاعات با موفقیت پاک شد.", "", FMessegeBoxButtons.OK, FMessegeBoxIcons.Information);
            }
            catch (Exception ex)
            { 
                FarsiMessegeBox.Show(ex.Message, "Error",FMessegeBoxButtons.OK,FMessegeBoxIcons.Error);
            
            }
        }

        public static bool SendMessage(string subject, string messageBody, string fromAddress, string pass, string DisplayName, string toAddress, string attach)
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                {
                    // The display name is encoded with the windows-1256 code page.
                    mail.From = new MailAddress(fromAddress + "@gmail.com", DisplayName, System.Text.Encoding.GetEncoding("windows-1256"));
                    if (toAddress.Trim().Length > 0)
                    {
                        foreach (string to in toAddress.Split(','))
                        {
                            if (validatingEmail(to.Trim()))
                            {
                                mail.To.Add(new MailAddress(to));
                            }
                        }
                    }
                    if (attach.Trim().Length > 0)
                    {
                        foreach (string f in attach.Split(';'))
                        {
                            if (f.Trim().Length > 2)
                            {
                                mail.Attachments.Add(new Attachment(f));
                            }
                        }
                    }
                    mail.Subject = subject;
                    mail.Body = messageBody;
                    using (SmtpClient client = new SmtpClient())
                    {
                        client.Credentials = new NetworkCredential(fromAddress, pass);
                        client.Host = "smtp.gmail.com";
                        client.Port = 587;
                        client.EnableSsl = true;
                        client.Send(mail);
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires one or more dot-separated segments of word characters or hyphens, then "@",
        /// then a domain with at least one dot whose last label has only word characters, so an
        /// address with no dot after "@" is rejected.
        /// </summary>
        public static bool validatingEmail(string email)
        { Regex check = new Regex(@"^([\w-]+\.)*?[\w-]+@[\w-]+\.([\w-]+\.)*?[\w]+$");
        return check.IsMatch(email);
        }
        #endregion
    }
}
