/*
 * Hashes strings with MD5, and encrypts or decrypts strings and DataTable columns with AES using
 * one key taken from configuration. The table and row helpers first check that both the source and
 * target columns exist. They then write each converted source value into the target column and
 * report problems as a returned message, where "" means success. Encrypt is the only encryption
 * path, while each of the four decryption methods builds its own decryptor with the same key, ECB
 * mode and PKCS7 padding. These settings must therefore be changed in all of them together for
 * values to round-trip.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace WelleNex.BLL
{
    public static class Security
    {
        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="txt">入参</param>
        /// <returns></returns>
        public static string Encrypt_MD5(string txt)
        {
            // The 16-byte hash becomes 32 lowercase hex digits through "x2" and is then
            // upper-cased, so the result is always 32 characters from 0-9 and A-F. A null txt
            // throws from GetBytes.
            byte[] bytValue = Encoding.UTF8.GetBytes(txt);
            // MD5类位于System.Security.Cryptography命名空间
            MD5 md5 = MD5.Create();
            byte[] bytHash = md5.ComputeHash(bytValue);

            StringBuilder oBuilder = new StringBuilder(40);

            for (int i = 0; i < bytHash.Length; i++)
                oBuilder.Append(bytHash[i].ToString("x2"));

            return oBuilder.ToString().ToUpper();
        }
        #region AES加密
        /// <summary>
        /// Read once when the class is first used; if the AESKey setting is missing, a fixed
        /// literal is used instead. The key's UTF-8 bytes must be 16, 24 or 32 long, or assigning
        /// aes.Key throws in every encrypt and decrypt method.
        /// </summary>
        private static string AESKey = System.Configuration.ConfigurationManager.AppSettings["AESKey"] ?? "AES_KEY_16_BYTES";
        /// <summary>
        /// Encrypts SouName into TagName for each row and returns "". If either column is missing,
        /// it returns a message naming that column before touching any row. There is no catch here,
        /// unlike EncryptRow, so an encryption failure escapes as an exception with earlier rows
        /// already changed. A DBNull source becomes "" through ToString and is encrypted as the
        /// empty string.
        /// </summary>
        public static string EncryptDt(DataTable dt, string SouName, string TagName)
        {
            if (!dt.Columns.Contains(SouName))
            {
                return string.Format("表{0}不存在列{1}", dt.TableName, SouName);
            }
            if (!dt.Columns.Contains(TagName))
            {
                return string.Format("表{0}不存在列{1}", dt.TableName, TagName);
            }
            foreach (DataRow oItem in dt.Rows)
            {
                oItem[TagName] = Encrypt(oItem[SouName].ToString());
            }
            return "";
        }
        /// <summary>
        /// Single-row form of EncryptDt that returns the exception message instead of throwing.
        /// </summary>
        public static string EncryptRow(DataRow item, string SouName, string TagName)
        {
            if (!item.Table.Columns.Contains(SouName))
            {
                return string.Format("行不存在列{0}", SouName);
            }
            if (!item.Table.Columns.Contains(TagName))
            {
                return string.Format("行不存在列{0}", TagName);
            }
            try
            {
                item[TagName] = Encrypt(item[SouName].ToString());
                return "";
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="encryptStr">入参</param>
        /// <returns></returns>
        public static string Encrypt(string encryptStr)
        {
            string strKey = AESKey;//密钥

            byte[] key = System.Text.Encoding.UTF8.GetBytes(strKey);
            byte[] dataByteArray = System.Text.Encoding.UTF8.GetBytes(encryptStr);
            var aes = new System.Security.Cryptography.RijndaelManaged();
            aes.Key = key;
            aes.Mode = System.Security.Cryptography.CipherMode.ECB;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            System.Security.Cryptography.ICryptoTransform transform = aes.CreateEncryptor();
            // PKCS7 always adds padding, so the output is the input length rounded up to the next
            // multiple of 16. A 5-byte input gives 16 bytes, which is 24 Base64 characters, and a
            // 16-byte input gives 32 bytes.
            byte[] dataByteArray1 = transform.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
            return Convert.ToBase64String(dataByteArray1, 0, dataByteArray1.Length);
        }
        /// <summary>
        /// Decrypts SouName into TagName row by row. A value that is not valid Base64 stops the
        /// loop and returns the error message, leaving earlier rows already decrypted. A value that
        /// decodes but fails to decrypt writes "0" into TagName, and the loop moves on to the next
        /// row.
        /// </summary>
        public static string DecryptDt(DataTable dt, string SouName, string TagName)
        {
            if (!dt.Columns.Contains(SouName))
            {
                return string.Format("表{0}不存在列{1}", dt.TableName, SouName);
            }
            if (!dt.Columns.Contains(TagName))
            {
                return string.Format("表{0}不存在列{1}", dt.TableName, TagName);
            }
            foreach (DataRow oItem in dt.Rows)
            {
                try
                {
                    string strKey = AESKey;
                    byte[] key = System.Text.Encoding.UTF8.GetBytes(strKey);
                    byte[] dataByteArray = Convert.FromBase64String(oItem[SouName].ToString());
                    System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged
                    {
                        Key = key,
                        Mode =System.Security.Cryptography.CipherMode.ECB,
                        Padding = PaddingMode.PKCS7
                    };
                    System.Security.Cryptography.ICryptoTransform transform = aes.CreateDecryptor();
                    try
                    {
                        byte[] dataByteArray1 = transform.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
                        oItem[TagName] = System.Text.Encoding.UTF8.GetString(dataByteArray1);
                    }
                    catch
                    {
                        // This "0" is the only mark left in the table that this row did not
                        // decrypt.
                        oItem[TagName] = "0";
                    }
                }
                catch (Exception err)
                {
                    return err.Message;
                }

            }
            return "";
        }
        /// <summary>
        /// An empty source returns "" without writing TagName, so the target keeps its previous
        /// value. Base64 and decryption failures return the exception message instead.
        /// </summary>
        public static string DecryptRow(DataRow item, string SouName, string TagName)
        {
            if (!item.Table.Columns.Contains(SouName))
            {
                return string.Format("行不存在列{0}", SouName);
            }
            if (!item.Table.Columns.Contains(TagName))
            {
                return string.Format("行不存在列{0}", TagName);
            }
            try
            {
                if (string.IsNullOrEmpty(item[SouName].ToString()))
                    return "";

                string strKey = AESKey;
                byte[] key = System.Text.Encoding.UTF8.GetBytes(strKey);
                byte[] dataByteArray = Convert.FromBase64String(item[SouName].ToString());
                System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
                aes.Key = key;
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform transform = aes.CreateDecryptor();
                try
                {
                    byte[] dataByteArray1 = transform.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
                    item[TagName] = System.Text.Encoding.UTF8.GetString(dataByteArray1);
                }
                catch (Exception err)
                {
                    return err.Message;
                }
                return "";
            }
            catch (Exception err)
            {
                return err.Message;
            }
        }
        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="decryptStr">入参</param>
        /// <returns></returns>
        public static string Decrypt(string decryptStr)
        {
            // Any failure, such as bad Base64 or a key that does not match, returns "". That
            // result looks the same as decrypting an encrypted empty string.
            try
            {
                string strKey = AESKey;
                byte[] key = System.Text.Encoding.UTF8.GetBytes(strKey);
                byte[] dataByteArray = Convert.FromBase64String(decryptStr);
                System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged
                {
                    Key = key,
                    Mode = System.Security.Cryptography.CipherMode.ECB,
                    Padding =PaddingMode.PKCS7
                };
                System.Security.Cryptography.ICryptoTransform transform = aes.CreateDecryptor();
                byte[] dataByteArray1 = transform.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
                return System.Text.Encoding.UTF8.GetString(dataByteArray1);
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// AES解密为decimal
        /// </summary>
        /// <param name="decryptStr">入参</param>
        /// <returns></returns>
        public static decimal DecryptToDecimal(string decryptStr)
        {
            // Convert.ToDecimal parses with the current culture, so the decrypted text must use
            // that culture's decimal separator. A failed decrypt and a non-numeric plaintext both
            // give 0.00m.
            try
            {
                string strKey = AESKey;
                byte[] key = System.Text.Encoding.UTF8.GetBytes(strKey);
                byte[] dataByteArray = Convert.FromBase64String(decryptStr);
                System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
                aes.Key = key;
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                System.Security.Cryptography.ICryptoTransform transform = aes.CreateDecryptor();
                byte[] dataByteArray1 = transform.TransformFinalBlock(dataByteArray, 0, dataByteArray.Length);
                return Convert.ToDecimal(System.Text.Encoding.UTF8.GetString(dataByteArray1));
            }
            catch
            {
                return 0.00m;
            }
        }
        #endregion
    }
}
