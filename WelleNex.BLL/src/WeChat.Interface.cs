/*
 * Holds a key-ordered set of WeChat payment fields and converts it between URL query text, an XML
 * envelope, and MD5 or SHA1 signatures. Values are added with SetValue or loaded by FromXml into a
 * single SortedDictionary, so ToUrl and ToXml emit fields in key order without sorting first. The
 * signing key is state kept on the instance: MakeSign(key) stores it, and the parameterless
 * MakeSign and CheckSign reuse it. An instance must therefore sign with a key before it can
 * verify, or verification hashes with an empty key. FromXml merges the parsed fields into any
 * already set and checks the signature only when the return code is SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WelleNex.BLL
{
    //微信格式定义
    public class WeChatData
    {
        /// <summary>
        /// Only MakeSign(key) sets this, and the parameterless MakeSign used by CheckSign reads it.
        /// </summary>
        private string KEY = "";

        //采用排序的Dictionary的好处是方便对数据包进行签名，不用再签名之前再做一次排序
        private SortedDictionary<string, object> _values = new SortedDictionary<string, object>();
        /**
        * 设置某个字段的值
        * @param key 字段名
        * @param value 字段值
        */
        public void SetValue(string key, object value)
        {
            // Overwrites any existing value for the key; a null stored here makes ToUrl and ToXml
            // throw later.
            _values[key] = value;
        }

        /**
        * 根据字段名获取某个字段的值
        * @param key 字段名
        * @return key对应的字段值
        */
        public object GetValue(string key)
        {
            object o = null;
            // A missing key yields null instead of throwing, so a stored null and an absent key
            // look the same to callers.
            _values.TryGetValue(key, out o);
            return o;
        }

        /**
        * @Dictionary格式转化成url参数格式
        * @ return url格式串, 该串不包含sign字段值
        */
        public string ToUrl()
        {
            string buff = "";
            foreach (KeyValuePair<string, object> pair in _values)
            {
                if (pair.Value == null)
                {
                    throw new Exception("WeChatData内部含有值为null的字段!");
                }

                // The sign field is left out because it is the signature over the other fields,
                // and empty strings are dropped. For appid=wx1, body="" and sign=AB, the result is
                // appid=wx1.
                if (pair.Key != "sign" && pair.Value.ToString() != "")
                {
                    buff += pair.Key + "=" + pair.Value + "&";
                }
            }
            // Removes the separator left after the last pair, and an empty dictionary yields an
            // empty string.
            buff = buff.Trim('&');
            return buff;
        }

        /**
        * @Dictionary格式转化成xml
        * @return xml串
        **/
        public string ToXml()
        {
            //数据为空时不能转化为xml格式
            if (0 == _values.Count)
            {
                throw new Exception("WxPayData数据为空!");
            }

            string xml = "<xml>";
            foreach (KeyValuePair<string, object> pair in _values)
            {
                //字段值不能为null，会影响后续流程
                if (pair.Value == null)
                {
                    throw new Exception("WxPayData内部含有值为null的字段!");
                }

                // The type checks are exact: an int is written bare and a string is wrapped in
                // CDATA, so a long, a decimal or an enum is rejected below.
                if (pair.Value.GetType() == typeof(int))
                {
                    xml += "<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">";
                }
                else if (pair.Value.GetType() == typeof(string))
                {
                    xml += "<" + pair.Key + ">" + "<![CDATA[" + pair.Value + "]]></" + pair.Key + ">";
                }
                else//除了string和int类型不能含有其他数据类型
                {
                    throw new Exception("WxPayData字段数据类型错误!");
                }
            }
            xml += "</xml>";
            return xml;
        }

        /**
        * @将xml转为WxPayData对象并返回对象内部的数据
        * @param string 待转换的xml串
        * @return 经转换得到的Dictionary
        */
        public SortedDictionary<string, object> FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new Exception("将空的xml串转换为WxPayData不合法!");
            }

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, loading cannot fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            System.Xml.XmlNode xmlNode = xmlDoc.FirstChild;//获取到根节点<xml>
            System.Xml.XmlNodeList nodes = xmlNode.ChildNodes;
            foreach (System.Xml.XmlNode xn in nodes)
            {
                // Each child of the root is cast to an element and its InnerText becomes the
                // value, so every loaded value is a string.
                System.Xml.XmlElement xe = (System.Xml.XmlElement)xn;
                _values[xe.Name] = xe.InnerText;//获取xml的键值对到WxPayData内部的数据中
            }

            try
            {
                // A missing return_code throws KeyNotFoundException, which the catch turns into a
                // plain Exception. A return code other than SUCCESS returns the fields without
                // verifying them.
                if (_values["return_code"].ToString() != "SUCCESS")
                {
                    return _values;
                }
                CheckSign();//验证签名,不通过会抛异常
            }
            catch (Exception ex)
            {
                // Rethrows with only the message, so the original exception type and stack trace
                // are lost.
                throw new Exception(ex.Message);
            }

            return _values;
        }

        /**
        * @获取Dictionary
        */
        public SortedDictionary<string, object> GetValues()
        {
            return _values;
        }

        public string MakeSign(string key)
        {
            //转url格式
            string string1 = ToUrl();

            //在string1最后拼接上key=XXXX
            string1 += "&key=" + key;

            // Storing the key here is what lets CheckSign, through the parameterless MakeSign,
            // compute with the same key.
            KEY = key;

            //MD5加密
            var md5 = System.Security.Cryptography.MD5.Create();
            var bs = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string1));
            var sb = new System.Text.StringBuilder();
            foreach (byte b in bs)
            {
                // Each byte becomes two lowercase hex digits, which gives 32 characters for the
                // 16-byte MD5 digest before the result is uppercased.
                sb.Append(b.ToString("x2"));
            }

            //所有字符转为大写
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Returns true or throws and never returns false, so callers detect a failure by catching
        /// the exception. The recomputed signature covers every non-empty field except sign and
        /// uses the key kept from the last MakeSign(key) call.
        /// </summary>
        public bool CheckSign()
        {
            //如果没有设置签名，则抛异常
            if (!IsSet("sign"))
            {
                throw new Exception("WxPayData签名存在但不合法!");
            }
            if (GetValue("sign") == null || GetValue("sign").ToString() == "")
            {
                throw new Exception("WxPayData签名存在但不合法!");
            }

            //获取接收到的签名
            string return_sign = GetValue("sign").ToString();

            //在本地计算新的签名
            string cal_sign = MakeSign();

            if (cal_sign == return_sign)
            {
                return true;
            }

            throw new Exception("WxPayData签名验证错误!");
        }

        /// <summary>
        /// Performs the same computation as MakeSign(key) but with the stored key, which is empty
        /// if no key was ever given to this instance.
        /// </summary>
        public string MakeSign()
        {
            //转url格式
            string string1 = ToUrl();

            //在string1最后拼接上key=XXXX
            string1 += "&key=" + KEY;

            //MD5加密
            var md5 = System.Security.Cryptography.MD5.Create();
            var bs = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string1));
            var sb = new System.Text.StringBuilder();
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }

            //所有字符转为大写
            return sb.ToString().ToUpper();
        }

        public bool IsSet(string key)
        {
            object o = null;
            _values.TryGetValue(key, out o);
            // A key that is present with a null value counts as not set.
            if (null != o)
                return true;
            else
                return false;
        }



        public string SHA1_Encrypt(out string Source_String)
        {
            Source_String = "";
            // Sorts by value rather than by key, so the order depends on the field contents, and
            // all values must be comparable with one another, for example all strings.
            var kvps = _values.OrderBy(r => r.Value);
            foreach (KeyValuePair<string, object> kvp in kvps)
            {
                // Values are joined with no separator and no key names, and a null value adds
                // nothing because of the null-conditional call.
                Source_String += kvp.Value?.ToString();
            }
            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so non-ASCII values can hash differently across hosts.
            byte[] StrRes = System.Text.Encoding.Default.GetBytes(Source_String);

            System.Security.Cryptography.HashAlgorithm iSHA;
            //建立SHA1对象

            iSHA = new System.Security.Cryptography.SHA1CryptoServiceProvider();

            StrRes = iSHA.ComputeHash(StrRes);

            var enText = new System.Text.StringBuilder();
            foreach (byte iByte in StrRes)
            {
                enText.AppendFormat("{0:x2}", iByte);
            }

            // The SHA1 result is 40 uppercase hex characters for the 20-byte digest, and the out
            // parameter returns the exact string that was hashed.
            string signature = enText.ToString().ToUpper();

            return signature;
        }

    }



}
