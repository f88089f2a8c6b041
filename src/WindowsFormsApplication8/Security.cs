/*
 * Encrypts and decrypts the settings text and computes MD5 hex digests. Encrypt_Text and
 * Decrypt_Text hash the key string with MD5 into a 16-byte Rijndael key and use ECB with the
 * default padding, exchanging Base64 text. Both reuse the object's single Rijndael instance and
 * set its key on every call.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace WindowsFormsApplication8
{
    class Security
    {
        #region <<-----========== متغییر ==========----->>

        private Rijndael RJ = Rijndael.Create();
        private MD5CryptoServiceProvider MD = new MD5CryptoServiceProvider();
        static string Password = "PLACEHOLDER_SETTINGS_KEY";
        /// <summary>
        /// Replaced by the first line of Setting.ini in ClsSetting.GetSettingInfo and written back
        /// by SaveSettingInfo.
        /// </summary>
        static string PasswordProgram = "813c8b9e66b904d2c1be80ff5c2d2785";

        public static string Password_
        {
            get { return Security.Password; }
        }
        public static string PasswordProgram_
        {
            get { return PasswordProgram; }
            set { PasswordProgram = value; }
        }
        #endregion

        #region <<-----========== تابع ==========----->>

        private byte[] MD5Hash(string Value)
        {
            byte[] TextBytes = System.Text.Encoding.ASCII.GetBytes(Value);
            return MD.ComputeHash(TextBytes);

        }
        //متن رمز شده
        public string Encrypt_Text(string Text_TO_Encrypt, string Key)
        {
            RJ.Key = MD5Hash(Key);
            RJ.Mode = CipherMode.ECB;
            byte[] PlainBytes = System.Text.Encoding.ASCII.GetBytes(Text_TO_Encrypt);
            return Convert.ToBase64String(RJ.CreateEncryptor().TransformFinalBlock(PlainBytes, 0, PlainBytes.Length));
        }
        //متن آزاد شده
        public string Decrypt_Text(string Encrypted_Text, string Key)
        {
            // A wrong key or malformed Base64 usually ends up in the catch, which shows a message
            // and returns null, so callers must handle null.
            try
            {
                RJ.Key = MD5Hash(Key);
                RJ.Mode = CipherMode.ECB;
                byte[] EncryptedText = Convert.FromBase64String(Encrypted_Text);
                return System.Text.Encoding.ASCII.GetString(RJ.CreateDecryptor().TransformFinalBlock(EncryptedText, 0, EncryptedText.Length));

            }
            catch
            {
                MessageBox.Show("Invalid Key", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Uses Encoding.Default, the system ANSI code page, so the same non-ASCII password can
        /// hash differently on machines with other code pages. Each byte becomes two lowercase hex
        /// digits, padded with "0" below 16 (0x0A gives "0a"), giving 32 characters.
        /// </summary>
        public static string MD5(string password)
        {
            byte[] textBytes = Encoding.Default.GetBytes(password);

            try
            {
                MD5CryptoServiceProvider cryptHandler = new MD5CryptoServiceProvider();

                byte[] hash = cryptHandler.ComputeHash(textBytes);

                string ret = "";

                foreach (byte a in hash)
                {
                    if (a < 16)
                        ret += "0" + a.ToString("x");
                    else
                        ret += a.ToString("x");
                }

                return ret;
            }

            catch
            {
                throw;
            }
        }

        #endregion
    }
}
