/*
 * Packs and unpacks the system app ID token and resolves cluster database hosts. A token is the
 * comma-separated values HostId, mCorpId, mStockID, mWeixinID, mMemberID and sHostIP,
 * AES-encrypted in ECB mode and Base64-encoded. The readers decrypt the token and pick a field by
 * position, returning 0 or "" instead of throwing. Host and split lookups query t_CorpHost on the
 * master connection by corp ID range; the split lookup first moves to the parent corp.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using PluSoft.Utils;
using WelleNex.BLL;

namespace WelleNex.Model
{
    /// <summary>
    /// 系统信息
    /// </summary>
    public static class WxSystemInfo
    {
        /// <summary>
        /// 获取集群服务器IP
        /// </summary>
        /// <param name="mSystemAppID">小程序 system_appid</param>
        /// <param name="mCorpID">小程序公司ID</param>
        /// <returns></returns>
        public static string GetClusterHostIP(string mSystemAppID, int mCorpID)
        {
            string hostip = "";

            try
            {
                // Base64 uses '+', which becomes a space when a token passes through URL form
                // decoding, so spaces are turned back before decrypting.
                mSystemAppID = mSystemAppID.Replace(' ', '+');
                string plaintext = Decrypt(mSystemAppID);
                // Field 5 is the host IP, which SetSystemAppID writes last. A failed decrypt
                // yields "", so the index throws, the catch swallows it, and the database lookup
                // below is used instead.
                hostip = ConvertToString(plaintext.Split(',')[5]);
            }
            catch
            {

            }

            if (string.IsNullOrEmpty(hostip))
            {
                hostip = GetClusterHostIP(mCorpID);
            }

            return hostip;
        }

        /// <summary>
        /// 获取集群服务器IP
        /// </summary>
        public static string GetClusterHostIP(int mCorpID)
        {
            // Takes the first t_CorpHost row whose FMinCorpID..FMaxCorpID range contains the corp;
            // for example, corp 150 matches a 100–199 row. Returns "" when no range matches.
            string sql = string.Format("SELECT FDbHostIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", mCorpID);
            ArrayList mlist = BLL.DBHelper.Select(sql, BLL.DBHelper.ConnMaster);
            if (mlist.Count > 0)
            {
                Hashtable dataRow = (Hashtable)mlist[0];
                string FDbHostIP = CommonFun.ConvertToString(dataRow["FDbHostIP"]);
                return FDbHostIP;
            }
            else
            {
                return "";
            }
        }

        public static int getSystemAppID(string dSystemAppJson, BLL.SystemAppID idType)
        {
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string plaintext = Decrypt(dSystemAppJson);
                // The enum's numeric value is the field position in SetSystemAppID's order. Any
                // failure gives 0: a bad token decrypts to "", so position 0 fails in
                // Convert.ToInt32("") and higher positions fall outside the array.
                int id = ConvertToInt(plaintext.Split(',')[(int)idType]);
                return id;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 根据公司ID获取上级数据分库
        /// </summary>
        public static int GetSplitCorpID(int mCorpID)
        {
            // Returns the parent corp when one above 0 is set, otherwise the corp itself.
            string sql = string.Format("SELECT FParentID FROM dbo.t_Corpration with(NOLOCK) where FItemID = {0} and FParentID > 0", mCorpID); //指向上级公司
            ArrayList mlist = BLL.DBHelper.Select(sql, BLL.DBHelper.ConnMaster);
            if (mlist.Count > 0)
            {
                Hashtable dataRow = (Hashtable)mlist[0];
                return ConvertToInt(dataRow["FParentID"]);
            }
            else
                return mCorpID;
        }

        //集群中当前库分置符
        public static string GetClusterSplit(int mCorpID)
        {
            // The range lookup uses the corp returned by GetSplitCorpID. "." is returned when no
            // range matches.
            string sql = string.Format("SELECT FDbSplit FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", GetSplitCorpID(mCorpID));
            ArrayList mlist = BLL.DBHelper.Select(sql, BLL.DBHelper.ConnMaster);
            if (mlist.Count > 0)
            {
                Hashtable dataRow = (Hashtable)mlist[0];
                return ConvertToString(dataRow["FDbSplit"]);
            }
            else
                return ".";
        }

        //获取集群中当前库
        public static string GetClusterConn(int mCorpID)
        {
            // Same range query and result as GetClusterHostIP(int), without the parent step that
            // GetClusterSplit applies.
            string sql = string.Format("SELECT FDbHostIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", mCorpID);
            ArrayList mlist = BLL.DBHelper.Select(sql, BLL.DBHelper.ConnMaster);
            if (mlist.Count > 0)
            {
                Hashtable dataRow = (Hashtable)mlist[0];
                string FDbHostIP = ConvertToString(dataRow["FDbHostIP"]);
                return FDbHostIP;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Extension form keyed by WxSystemAppID; it parses the token the same way as
        /// getSystemAppID.
        /// </summary>
        public static int GetSystemAppID(this string dSystemAppJson, WxSystemAppID idType)
        {
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string plaintext = Decrypt(dSystemAppJson);
                int id = ConvertToInt(plaintext.Split(',')[(int)idType]);
                return id;
            }
            catch
            {
                return 0;
            }
        }

        public static string SetSystemAppID(int HostId, int mCorpId, long mStockID, long mWeixinID, long mMemberID, string sHostIP)
        {
            try
            {
                // Fields are positional and comma-separated, so no value may contain a comma. An
                // encryption error returns "".
                string dSystemAppJson = HostId + "," + mCorpId + "," + mStockID + "," + mWeixinID + "," + mMemberID + "," + sHostIP;
                return Encrypt(dSystemAppJson);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        ///  转换为字符串，NULL转换为""
        /// </summary>
        public static string ConvertToString(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return "";
                }
                if (obj == DBNull.Value)
                {
                    return "";
                }

                return Convert.ToString(obj);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 转换为整型，NULL转换为0（四舍五入）
        /// </summary>
        public static int ConvertToInt(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return 0;
                }
                if (obj == DBNull.Value)
                {
                    return 0;
                }

                // Convert.ToInt32 rounds fractional numbers to the nearest even value on ties, so
                // 2.5 gives 2 and 3.5 gives 4. A string such as "12.5" fails to parse and gives 0.
                return Convert.ToInt32(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //解密
        public static string Decrypt(string decryptStr)
        {
            try
            {
                string key = AESKey;
                byte[] keyArray = Encoding.UTF8.GetBytes(key);
                // Bad Base64, a wrong key or bad padding all end in the catch, which returns "".
                byte[] toEncryptArray = Convert.FromBase64String(decryptStr);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyArray;
                // Uses ECB with PKCS7 padding and no IV. This must match Encrypt for tokens to
                // round-trip.
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = rDel.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
            catch (Exception)
            {
                return "";
            }
        }

        //加密
        public static string Encrypt(string encryptStr)
        {
            // Unlike Decrypt, errors here propagate to the caller; SetSystemAppID catches them.
            string key = AESKey;
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(encryptStr);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// The key comes from the WxAESKey app setting, with a built-in default. Its UTF-8 bytes
        /// become the AES key, so a length other than 16, 24 or 32 bytes makes the Key assignment
        /// throw.
        /// </summary>
        private static string AESKey = System.Configuration.ConfigurationManager.AppSettings["WxAESKey"] ?? "YOUR_AES_KEY_16B"; //必须是16位
    }
}
