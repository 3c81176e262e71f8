// Stand-in for SxfPay/Tianque, a billing service (part of the service stand-in, Program.cs). It
// takes orders, pre-orders, queries and refunds and answers them signed (SHA1withRSA) with the
// platform key of this machine's settings, so the client's verify passes. It answers unpaid: an
// order has been paid only after a test's own call to /stub/sxf/pay?ordNo=... marked it; that call
// answers the signed payment notice SxfPay then posts to the shop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;

namespace ServicesStandIn
{
    /// <summary>
    /// Takes orders, queries and refunds like SxfPay but never posts the payment notice itself:
    /// /stub/sxf/pay returns it in its answer instead. A refund succeeds at once and is not checked
    /// against what was already refunded on the order.
    /// </summary>
    static class SxfPay
    {
        class Order { public string Mno; public decimal Amount; public bool Paid; public string PayTime, TransactionId; }
        static readonly ConcurrentDictionary<string, Order> orders = new ConcurrentDictionary<string, Order>();
        static readonly ConcurrentDictionary<string, string> refunds = new ConcurrentDictionary<string, string>();

        public static Response Handle(Request r)
        {
            if (r.Path == "/stub/sxf/pay")
            {
                if (!orders.TryGetValue(r["ordNo"] ?? "", out var paid)) return new Response { Status = 404, Body = Encoding.UTF8.GetBytes("no such order") };
                paid.Paid = true;
                paid.PayTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                paid.TransactionId = Program.NewId("42");
                // The signed notice SxfPay posts to the shop's notify address.
                var notice = new JObject { ["ordNo"] = r["ordNo"], ["mno"] = paid.Mno, ["amt"] = paid.Amount.ToString(), ["payTime"] = paid.PayTime,
                    ["transactionId"] = paid.TransactionId, ["bizCode"] = "0000", ["bizMsg"] = "交易成功" };
                notice["sign"] = Sign(SignContent(notice));
                return Response.Json(new { ordNo = r["ordNo"], paid = true, notice = notice.ToString(Formatting.None) });
            }
            var request = JObject.Parse(r.Text);
            var data = request["reqData"] as JObject ?? new JObject();
            string ordNo = (string)data["ordNo"] ?? "", mno = (string)data["mno"] ?? "";
            var resp = new Dictionary<string, string>();
            string code = "0000", msg = "操作成功";
            if (mno == "" || ordNo == "")
            {
                code = "0001";
                msg = "商户号和订单号不能为空";
            }
            else
            {
                switch (r.Path)
                {
                    case "/sxf/order/jsapiScan":
                    case "/sxf/order/appletScanPre":
                    {
                        decimal amt = decimal.TryParse((string)data["amt"], out var a) ? a : 0;
                        if (amt <= 0) { resp["bizCode"] = "2003"; resp["bizMsg"] = "金额错误"; break; }
                        orders[ordNo] = new Order { Mno = mno, Amount = amt };
                        resp["bizCode"] = "0000";
                        resp["bizMsg"] = "交易成功";
                        resp["ordNo"] = ordNo;
                        resp["uuid"] = Program.Id("", ordNo);
                        resp["payAppId"] = (string)data["subAppid"] ?? "";
                        resp["payTimeStamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                        resp["paynonceStr"] = Program.NewId("");
                        resp["payPackage"] = "prepay_id=" + Program.Id("wx", ordNo);
                        resp["paySignType"] = "RSA";
                        // Here paySign signs only the order number and amount, not the appId,
                        // timestamp, nonce and package that a WeChat payment signature covers.
                        resp["paySign"] = Sign(ordNo + amt);
                        break;
                    }
                    case "/sxf/query/tradeQuery":
                        if (!orders.TryGetValue(ordNo, out var order) || order.Mno != mno) { resp["bizCode"] = "2005"; resp["bizMsg"] = "订单不存在"; break; }
                        resp["bizCode"] = "0000";
                        resp["ordNo"] = ordNo;
                        resp["amt"] = order.Amount.ToString();
                        resp["tranSts"] = order.Paid ? "SUCCESS" : "PAYING";
                        if (order.Paid) { resp["payTime"] = order.PayTime; resp["transactionId"] = order.TransactionId; }
                        break;
                    case "/sxf/order/refund":
                    {
                        string orig = (string)data["origOrderNo"] ?? "";
                        decimal amt = (decimal?)data["amt"] ?? 0;
                        if (!orders.TryGetValue(orig, out var paid) || !paid.Paid) { resp["bizCode"] = "2001"; resp["bizMsg"] = "原交易未支付"; break; }
                        if (amt <= 0 || amt > paid.Amount) { resp["bizCode"] = "2003"; resp["bizMsg"] = "退款金额错误"; break; }
                        refunds[ordNo] = orig;
                        resp["bizCode"] = "0000";
                        resp["bizMsg"] = "退款成功";
                        resp["ordNo"] = ordNo;
                        break;
                    }
                    case "/sxf/query/refundQuery":
                        resp["bizCode"] = "0000";
                        resp["ordNo"] = ordNo;
                        resp["tranSts"] = refunds.ContainsKey(ordNo) ? "REFUNDSUC" : "REFUNDFAIL";
                        resp["bizMsg"] = refunds.ContainsKey(ordNo) ? "退款成功" : "退款单不存在";
                        break;
                    default:
                        return null;
                }
            }
            var answer = new JObject
            {
                ["code"] = code, ["msg"] = msg, ["orgId"] = (string)request["orgId"], ["reqId"] = (string)request["reqId"],
                ["respData"] = JObject.FromObject(resp), ["signType"] = "RSA", ["timestamp"] = DateTime.Now.ToString("yyyyMMddHHmmss"),
            };
            answer["sign"] = Sign(SignContent(answer));
            return Response.Json(answer.ToString(Formatting.None));
        }

        /// <summary>Keys in order, empty values left out, objects as compact JSON: key=value&amp;...</summary>
        static string SignContent(JObject o) => string.Join("&", o.Properties().OrderBy(p => p.Name, StringComparer.Ordinal)
            .Select(p => (p.Name, Value: p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)))
            .Where(p => p.Value != "").Select(p => p.Name + "=" + p.Value));

        static string Sign(string content)
        {
            var signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(ConfigurationManager.AppSettings["SxfPlatformPrivateKey"])));
            var bytes = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }
    }
}
