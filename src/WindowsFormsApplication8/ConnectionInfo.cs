/*
 * Builds and opens a SQL Server connection that all callers share, then runs queries over it.
 * ConnectDB_Info reads settings from an encrypted ServerInfo.ini next to the executable. The
 * static ConnectionStringAttachDb flag then chooses between an attached local .mdf file and a
 * server login. The connection, adapter, command and dataset are static, so ConnectDB_Info must
 * run before GetTable or QueryRun. On failure it shows an error, opens frmPassword and restarts
 * the application.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using FMessegeBox;

namespace WindowsFormsApplication8
{
	internal class ConnectionInfo
	{

		string DataSource_ = Environment.MachineName;
		private string InitialCatalog_;

		private string UserId_;
		string Password_ = "";

		public static bool ConnectionStringAttachDb = true;
		private static string ConnectionString_;
		static SqlConnection con;
		public void ConnectFile()
		{
			// Without the file, the defaults stay: the machine name and an empty password.
			if (File.Exists(Application.StartupPath + @"\ServerInfo.ini"))
			{
				string enc_text = File.ReadAllText(Application.StartupPath + @"\ServerInfo.ini");
				Security security = new Security();
				string dec_text = security.Decrypt_Text(enc_text, Security.Password_);
				// Expects four lines: data source, catalog, user id, password. Fewer lines throw,
				// and ConnectDB_Info catches that.
				string[] lines = dec_text.Split('\n');
				DataSource_ = lines[0];
				InitialCatalog_ = lines[1];
				UserId_ = lines[2];
				Password_ = lines[3];
			}
		}

		public void ConnectDB_Info()
		{

			try
			{
				ConnectFile();
				if (ConnectionStringAttachDb)
				{
					ConnectionString_ = "Data Source=.\\SQLEXPRESS;AttachDbFilename=" + Application.StartupPath + @"\SQL DataBase\Tell.mdf;Integrated Security=True;User Instance=True";
				}
				else
				{
					ConnectionString_ = "Data Source=" + DataSource_ + ";Initial Catalog=" + InitialCatalog_ + ";User Id=" + UserId_ + ";Password=" + Password_;
				}
				con = new SqlConnection(ConnectionString_);
				// Opening only tests the settings; the finally block closes the connection again.
				con.Open();
			}
			catch
			{
				FarsiMessegeBox.Show("بانک اطلاعاتی وجو ندارد و یا تنظیمات اتصال به بانک اطلاعاتی اشتباه است", "خطا", FMessegeBoxButtons.OK, FMessegeBoxIcons.Error);
				frmPassword f = new frmPassword();
				f.ShowDialog();
				Application.Restart();
			}
			finally
			{
				if (con != null)
					con.Close();
			}
		}
		static SqlDataAdapter ada = new SqlDataAdapter();
		static SqlCommand cmd = new SqlCommand();
		static DataSet ds = new DataSet();

		public static DataSet GetTable(string Query)
		{
			// A fresh DataSet each call keeps earlier results from piling up; Fill opens and
			// closes the closed connection itself.
			ds = new DataSet();
			ada.SelectCommand = new SqlCommand(Query, con);
			ada.Fill(ds);
			return ds;
		}
		public static object QueryRun(string Query)
		{
			cmd.Connection = con;
			cmd.CommandText = Query;
			// ExecuteScalar needs an open connection; it returns the first column of the first
			// row, or null if there are no rows.
			con.Open();
			try { return cmd.ExecuteScalar(); }
			finally { con.Close(); }
		}

		public string DataSource => DataSource_;

		public string InitialCatalog => InitialCatalog_;

		public string UserId => UserId_;

		public string Password => Password_;

		public static string ConnectionString => ConnectionString_;
	}
}
