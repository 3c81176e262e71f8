/*
 * Builds signed JSON requests for a payment gateway and reads its replies for WeChat payment,
 * applet prepay, refund and status queries. Each operation fills a Hashtable of business fields
 * and passes it to getRequestPara. That method wraps the fields in an envelope with a fresh
 * request id and timestamp, RSA-signs the flattened envelope with SxfConfig.RsaPrivateKey, and
 * serializes the envelope together with the signature; RequestClient.Post then sends it. Replies
 * are JSON with a top-level code, which the code treats as accepted only when it is "0000", and
 * usually a respData string holding the business result. Failures come back as false with text in
 * a ref msg string.
 */
using PluSoft.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Http;
using Newtonsoft.Json;
using WelleNex.BLL.SxfPay;
using System.Data.SqlClient;
using System.Threading;

namespace WelleNex.BLL
{
    public class SxfPayCommon
    {

        /// <summary>
        /// Sends a WeChat payment for the merchant of business_id and returns the parsed reply
        /// through Result. With Query true, the reply's code and signature are then checked by
        /// getPayResult. With Query false, any reply that parses counts as success. Building the
        /// request happens before the try, so exceptions from the config lookups or the signing
        /// reach the caller instead of msg.
        /// </summary>
        public static bool GetCreateOrderPay(int business_id, string openID, decimal amt, string ordNo, ref string msg, ref Dictionary<string, object> Result, Boolean Query = true)
        {
            // Result is replaced first, so on failure the caller never sees a dictionary left over
            // from an earlier call.
            Result = new Dictionary<string, object>();
            Hashtable requestData = new Hashtable();
            // amt travels as decimal.ToString() text, which keeps the scale the caller gave:
            // 12.50m becomes "12.50" and 12.5m becomes "12.5".
            requestData = GetPayParam(business_id, amt.ToString(), ordNo, openID);
            string requestMessage = getRequestPara(requestData);
            string result;
            try
            {
                result = WelleNex.BLL.SxfPay.RequestClient.Post(SxfConfig.PayServiceUrl, requestMessage);
                Result = (Dictionary<string, object>)LFTPayDoing.Json2Dictionary(result);
            }
            catch (Exception exp)
            {
                msg = "SXF失败," + exp.Message;
                return false;
            }
            // Four arguments select the bool overload of getPayResult, not the object-returning
            // one.
            if (Query) return getPayResult(result, amt.ToString(), ordNo, ref msg);
            else return true;
        }

        /// <summary>
        /// Asks for a refund of dAmount against origOrderNo under the new refund number ordNo. It
        /// succeeds only when code is "0000" and bizCode in respData is "0000". A bizCode of "2002"
        /// hands over to refundQuery, which polls until the refund reaches a final state. Any other
        /// code or bizCode returns false with the gateway's msg. A missing key throws
        /// KeyNotFoundException, which is caught and returned as false with the exception text.
        /// </summary>
        public static bool SetRefund(int business_id, string ordNo, string origOrderNo, Decimal dAmount, ref string msg)
        {
            Dictionary<string, object> Result = new Dictionary<string, object>();
            Hashtable requestData = new Hashtable();
            requestData = GetRefundParam(business_id, ordNo, origOrderNo, dAmount);
            string requestMessage = getRequestPara(requestData);
            try
            {
                // The base address comes from the SxfApiUrl app setting, or a built-in host when
                // that key is absent; refundQuery uses the same base with its own path.
                string urlString = (System.Configuration.ConfigurationManager.AppSettings["SxfApiUrl"] ?? "https://openapi.tianquetech.com") + "/order/refund";
                string response = WelleNex.BLL.SxfPay.RequestClient.Post(urlString, requestMessage);
                IDictionary<string, object> responses = null;
                try
                {
                    responses = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
                    // msg is taken before code is checked, so a rejected call still returns the
                    // gateway's own text.
                    msg = responses["msg"].ToString();
                    if (responses["code"].ToString() == "0000")
                    {
                        string respData = responses["respData"].ToString();
                        // respData is itself a JSON string, so it is decoded a second time into a
                        // Hashtable.
                        Hashtable htResp = (Hashtable)PluSoft.Utils.JSON.Decode(respData);
                        String bizCode = CommonFun.ConvertToString(htResp["bizCode"]);
                        if (bizCode == "0000")
                        {
                            // msg is cleared on success, so an empty msg goes with a true result.
                            msg = "";
                            return true;
                        }
                        else if (bizCode == "2002")
                        {
                            msg = CommonFun.ConvertToString(htResp["bizMsg"]);
                            // bizMsg is stored before polling starts, but refundQuery overwrites
                            // msg with each query's bizMsg.
                            return refundQuery(business_id, ordNo, ref msg);
                        }
                    }
                    return false;
                }
                catch (Exception exp)
                {
                    msg = exp.Message;
                    return false;
                }
            }
            catch (Exception exp)
            {
                msg = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="business_id"></param>
        /// <param name="ordNo"></param>
        public static Hashtable GetQueryParam(int business_id, string ordNo)
        {
            // A refund-status query needs only the merchant number and the refund's ordNo. This
            // public overload resolves the merchant from business_id, while the private overload
            // takes (tradeno, corpId) in the opposite order.
            string mechId = SxfConfig.getMechId(business_id);
            //商户代码
            Hashtable requestData = new Hashtable();
            requestData.Add("mno", mechId);
            requestData.Add("ordNo", ordNo);
            return requestData;
        }


        /// <summary>
        /// Polls the refund status about once a second. REFUNDSUC returns true, REFUNDFAIL returns
        /// false, and REFUNDING waits and asks again. A non-"0000" code, any other tranSts, or an
        /// exception ends the loop with false, so the call can block for roughly a minute.
        /// </summary>
        public static bool refundQuery(int business_id, string ordNo, ref string msg)
        {
            Dictionary<string, object> Result = new Dictionary<string, object>();
            Hashtable requestData = new Hashtable();
            requestData = GetQueryParam(business_id, ordNo);
            // The message is built once before the loop, so every poll resends the same reqId,
            // timestamp and signature.
            string requestMessage = getRequestPara(requestData);
            string response = null;
            int time = 0;
            try
            {
                while (true)
                {
                    response = WelleNex.BLL.SxfPay.RequestClient.Post((System.Configuration.ConfigurationManager.AppSettings["SxfApiUrl"] ?? "https://openapi.tianquetech.com") + "/query/refundQuery", requestMessage);
                    IDictionary<string, object> responses = null;
                    responses = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);
                    if (responses["code"].ToString() == "0000")
                    {
                        string respData = responses["respData"].ToString();
                        Hashtable htResp = (Hashtable)PluSoft.Utils.JSON.Decode(respData);
                        String tranSts = CommonFun.ConvertToString(htResp["tranSts"]);
                        // msg is refreshed on each poll, so on return it holds the last bizMsg
                        // received.
                        msg = CommonFun.ConvertToString(htResp["bizMsg"]);
                        switch (tranSts)
                        {
                            case "REFUNDSUC":
                                return true;
                            case "REFUNDFAIL":
                                return false;
                            case "REFUNDING":
                                time++;
                                System.Threading.Thread.Sleep(1000);
                                // Each REFUNDING reply raises time by one. The first gives time 1
                                // and a retry, and the 60th gives time 60, which falls through to
                                // the break below and returns false.
                                if (time < 60) continue;
                                break;
                        }
                    }
                    // Reached for a non-"0000" code, an unrecognized tranSts, or once the
                    // REFUNDING limit is hit.
                    break;
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike the payment fields, the amount is stored here as a boxed decimal rather than
        /// text, so its JSON form comes from the serializer.
        /// </summary>
        public static Hashtable GetRefundParam(int business_id, string ordNo, string origOrderNo, Decimal dAmount)
        {
            string mechId = SxfConfig.getMechId(business_id);
            Hashtable requestData = new Hashtable();
            requestData.Add("ordNo", ordNo);//随机订单号20个字符
            requestData.Add("origOrderNo", origOrderNo);
            requestData.Add("mno", mechId);
            requestData.Add("amt", dAmount);//元为单位  小数点后两位
            return requestData;
        }

        /// <summary>
        /// Checks a gateway reply. A code other than "0000" returns false with the gateway msg.
        /// Otherwise the sign field is removed, the remaining fields are turned into sign content
        /// by RSAUtil.GetSignContent, and that content is verified against SxfConfig.PublicKey. The
        /// result is a boxed bool, so callers must cast it.
        /// </summary>
        public static object getPayResult(string responseJson, string sign_key, ref string msg)
        {
            IDictionary<string, object> responses = null;
            try
            {
                responses = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseJson);
                if (responses["code"].ToString() != "0000")
                {
                    msg = responses["msg"].ToString();
                    return false;
                }
                string sign = responses["sign"].ToString();
                msg = responses["msg"].ToString();
                // The sign entry has to be removed before the content is built, because the
                // content being verified excludes the signature itself.
                responses.Remove("sign");
                string dataString = RSAUtil.GetSignContent(responses);
                if (RSAUtil.Verify(dataString, sign, SxfConfig.PublicKey))
                {
                    return true;
                }
                else
                {
                    msg = "本地验证签名不成功";
                }


                return false;
            }
            catch (Exception exp)
            {
                msg = "SXF返回解析失败," + exp.Message;
                return false;
            }
        }

        /// <summary>
        /// Fields for a payment-status query, used by Query: the trade number plus the merchant
        /// number for corpId.
        /// </summary>
        private static Hashtable GetQueryParam(string tradeno, int corpId)
        {
            Hashtable html = new Hashtable();
            html.Add("ordNo", tradeno);
            html.Add("mno", SxfConfig.getMechId(corpId));
            return html;
        }

        /// <summary>
        /// Asks for the status of payment tradeno. It returns true only when code is "0000" and the
        /// decoded respData has tranSts "SUCCESS". respData is assigned as soon as it parses, so
        /// the caller still gets it when the status is something else. Any exception returns false
        /// with no message.
        /// </summary>
        public static bool Query(string tradeno, int CorpID, ref Hashtable respData)
        {
            Hashtable html = GetQueryParam(tradeno, CorpID);
            string requestString = getRequestPara(html);
            string result = null;
            try
            {
                result = WelleNex.BLL.SxfPay.RequestClient.Post(SxfConfig.QueryServiceUrl, requestString);

                Hashtable ret = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(result);

                if (ret == null) { return false; }
                if (Convert.ToString(ret["code"]) != "0000") { return false; }

                // respData arrives as a JSON string inside the reply, so it is deserialized a
                // second time.
                respData = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(Convert.ToString(ret["respData"]));
                if (respData == null) { return false; }
                if (Convert.ToString(respData["tranSts"]) != "SUCCESS") { return false; }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fields for a WeChat payment. The mini-program app id and merchant number are looked up
        /// by business id and replace the initial literals, and userId carries the payer's openID.
        /// </summary>
        private static Hashtable GetPayParam(int business_id, string amt, string ordNo, string sOpenid)
        {
            Hashtable html = new Hashtable();
            String mAppID = "WECHAT_APPID_PLACEHOLDER";
            String mechId = "MERCHANT_NO_PLACEHOLDER";
            mAppID = SxfConfig.getMiniProgramAppId(business_id);
            mechId = SxfConfig.getMechId(business_id);
            html.Add("ordNo", ordNo);
            html.Add("mno", mechId);
            html.Add("amt", amt);
            html.Add("subAppid", mAppID);
            html.Add("payType", "WECHAT");//  WECHAT 微信    ALIPAY 支付宝    UNIONPAY 银联
            html.Add("payWay", "03"); //01 JS  02 微信公众号      03 其他微信支付场景
            html.Add("subject", "商品");
            html.Add("tradeSource", "01");
            html.Add("trmIp", GetLocalIp());
            html.Add("userId", sOpenid);
            html.Add("extend", "test");
            return html;
        }

        /// <summary>
        /// Local time as year followed by two-digit month, day, hour, minute and second, padding
        /// single digits with "0": a month of 3 becomes "03" and 11 stays "11".
        /// </summary>
        private static String getTimestamp()
        {
            DateTime now = DateTime.Now;
            return now.Year + (now.Month.ToString().Length == 1 ? "0" + now.Month : now.Month.ToString())
                                       + (now.Day.ToString().Length == 1 ? "0" + now.Day : now.Day.ToString())
                                       + (now.Hour.ToString().Length == 1 ? "0" + now.Hour : now.Hour.ToString())
                                       + (now.Minute.ToString().Length == 1 ? "0" + now.Minute : now.Minute.ToString())
                                       + (now.Second.ToString().Length == 1 ? "0" + now.Second : now.Second.ToString());
        }
        /// <summary>
        /// 生成请求参数
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private static string getRequestPara(Hashtable ht)
        {
            // PackReflectionEntity flattens the envelope into the string that is signed, and
            // fillFullRequestMessage serializes the same field values plus the signature. The
            // envelope must not change between those two steps, or the signature will not match
            // what is sent.
            ApiRequestBean apiRequestBean = new ApiRequestBean();
            apiRequestBean.orgId = "ORG_ID_PLACEHOLDER";
            // reqId is a new GUID with its hyphens removed, giving 32 hex characters per call.
            apiRequestBean.reqId = Guid.NewGuid().ToString().Replace("-", "");
            apiRequestBean.signType = "RSA";
            apiRequestBean.timestamp = getTimestamp();
            apiRequestBean.version = "1.0";
            apiRequestBean.reqData = ht;

            string token = "";
            string requestMessage = "";
            string data = PackReflectionEntity<ApiRequestBean>.GetEntityToString(apiRequestBean);
            // 签名
            token = RSAUtil.RSASign(data, SxfConfig.RsaPrivateKey);
            requestMessage = fillFullRequestMessage(token, apiRequestBean);


            return requestMessage;
        }

        /// <summary>
        /// 获取当前ip地址
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp()
        {
            ///返回 IP 地址列表中的第一个
            IPAddress localIpAddress = null;
            IPAddress[] ipAddresses;

            try
            {
                ipAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                // First throws when the host has no IPv4 address; the empty catch absorbs that and
                // leaves the loopback fallback below in force.
                localIpAddress = ipAddresses.First((IPAddress ip) => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception)
            {
            }

            if (localIpAddress == null)
            {
                localIpAddress = IPAddress.Parse("127.0.0.1");///若 没有找到 返回 127.0.0.1
            }

            var localIp = localIpAddress.ToString();

            return localIp;
        }

        /// <summary>
        /// 获取返回结果并验签
        /// </summary>
        /// <param name="responseJson"></param>
        public static bool getPayResult(string responseJson, string amt, string tradeno, ref string msg)
        {
            // Applies the same code check and signature verification as the object overload, but
            // returns bool. The trade number and amount only feed a WeChatPayQueryRequest built
            // after a valid signature.
            IDictionary<string, object> responses = null;
            try
            {
                responses = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseJson);
                if (responses["code"].ToString() != "0000")
                {
                    msg = responses["msg"].ToString();
                    return false;
                }
                string sign = responses["sign"].ToString();
                msg = responses["msg"].ToString();
                responses.Remove("sign");

                string dataString = RSAUtil.GetSignContent(responses);

                if (RSAUtil.Verify(dataString, sign, SxfConfig.PublicKey))
                {
                    WelleNex.BLL.SxfPay.WeChatPayQueryRequest request = new WeChatPayQueryRequest();
                    request = new WeChatPayQueryRequest()
                    {
                        WIDout_trade_no = tradeno,
                        Amount = amt,
                        Random = new Random().Next(0, 1000).ToString()
                    };
                    string responseJson2 = SerializerHelper.SerializeToString(request);
                    return true;
                }
                else
                {
                    msg = "本地验证签名不成功";
                }


                return false;
            }
            catch (Exception exp)
            {
                msg = "SXF返回解析失败," + exp.Message;
                return false;
            }
        }

        public static bool GetQueryPayResult(String sThreadID)
        {
            return true;
        }

        /// <summary>
        /// Copies every envelope field into ApiRequestBeanNew and adds queryResult, which is the
        /// RSA signature, as sign. The result is then serialized with Newtonsoft defaults.
        /// </summary>
        private static String fillFullRequestMessage(String queryResult, ApiRequestBean requestMsgBody)
        {
            ApiRequestBeanNew fullRequestMsgBody = new ApiRequestBeanNew();
            fullRequestMsgBody.reqData = requestMsgBody.reqData;
            fullRequestMsgBody.signType = requestMsgBody.signType;
            fullRequestMsgBody.version = requestMsgBody.version;
            fullRequestMsgBody.orgId = requestMsgBody.orgId;
            fullRequestMsgBody.reqId = requestMsgBody.reqId;
            fullRequestMsgBody.timestamp = requestMsgBody.timestamp;
            fullRequestMsgBody.sign = queryResult;
            string str = Newtonsoft.Json.JsonConvert.SerializeObject(fullRequestMsgBody);
            return str;
        }

        //预下单                
        public static bool GetCreateOrderPayAppletScanPre(int shop_id, decimal total_fee, string out_trade_no, ref string msg, ref Dictionary<string, object> Result)
        {

            // The merchant number here comes from the first t_ShouKuanElfin row for the shop, not
            // from SxfConfig. A missing row or a blank FMerchantCode puts a single msg entry in
            // Result and returns false before any request is sent.
            var dt = DBHelper.Select(@"select  * from t_ShouKuanElfin where FCorpID=@shopID", new List<SqlParameter>() { new SqlParameter("@shopID", shop_id) }.ToArray(), DBHelper.ConnMaster);
            if (dt.Count == 0)
            {
                Result = new Dictionary<string, object>() { { "msg", "未查询到商户!" } };
                msg = "SXF失败,未查询到商户!";
                return false;
            }
            Hashtable ret = dt[0] as Hashtable;

            // The as string cast yields null for DBNull or for a non-string value, and the blank
            // check then rejects it.
            string sxf_mno = ret["FMerchantCode"] as string;
            if (string.IsNullOrWhiteSpace(sxf_mno))
            {
                Result = new Dictionary<string, object>() { { "msg", "未配置商户号!" } };
                msg = "SXF失败,未配置商户号!";
                return false;
            }

            Result = new Dictionary<string, object>();
            Hashtable requestData = new Hashtable();
            requestData = GetPayParamAppletScanPre(sxf_mno, total_fee.ToString(), out_trade_no);
            string requestMessage = getRequestPara(requestData);
            string result = null;

            try
            {
                // The full request and reply are written to the console.
                Console.WriteLine("requestMessage==>" + requestMessage.ToString());
                result = WelleNex.BLL.SxfPay.RequestClient.Post(SxfConfig.PayAppletScanPreUrl, requestMessage);
                Result = (Dictionary<string, object>)LFTPayDoing.Json2Dictionary(result);
                Console.WriteLine("Result==>" + result.ToString());
                // Any reply that parses counts as success, with no code or signature check, so
                // callers must inspect Result themselves.
                return true;
            }
            catch (Exception exp)
            {
                msg = "SXF失败," + exp.Message;
                return false;
            }
        }

        /// <summary>
        /// Fields for the applet prepay; amt is already text from decimal.ToString() and trmIp
        /// comes from GetLocalIp.
        /// </summary>
        private static Hashtable GetPayParamAppletScanPre(string sxf_mno, string amt, string ordNo)
        {
            Hashtable html = new Hashtable();

            html.Add("ordNo", ordNo);
            html.Add("mno", sxf_mno);
            html.Add("amt", amt);
            html.Add("appletSource", "01");//暂时都是默认01
            html.Add("trmIp", GetLocalIp());
            html.Add("subject", "商品");


            return html;
        }
    }
}
