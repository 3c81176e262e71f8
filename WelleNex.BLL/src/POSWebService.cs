/*
 * SOAP client proxies for two remote POS web services, built on SoapHttpClientProtocol. Each
 * method sends a byte buffer (plus a sign string for most member calls) as a document-style SOAP
 * call whose action URI matches the method name, and returns the first result as a byte array.
 * POSWebServiceVip has no constructor, so its Url must be set before any call. POSWebService sets
 * its Url from the SysGoodsServiceUrl app setting when it is constructed.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace WelleNex.BLL.POSWebServiceVip
{
    /// <summary>
    /// 会员 POS Web 服务的 SOAP 客户端代理（Url 由调用方取自 MemberHostUrl）
    /// </summary>
    [WebServiceBinding(Name = "POSWebServiceVipSoap", Namespace = "http://tempuri.org/")]
    public class POSWebServiceVip : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/SetPosMemberDataEx")]
        public byte[] SetPosMemberDataEx(byte[] zipBuffer, string sign)
        {
            // Invoke runs synchronously and returns the out values in an array; element 0 is the
            // return value, cast to byte[].
            return (byte[])Invoke("SetPosMemberDataEx", new object[] { zipBuffer, sign })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetPosMemberInfo")]
        public byte[] GetPosMemberInfo(byte[] zipBuffer, string sign)
        {
            return (byte[])Invoke("GetPosMemberInfo", new object[] { zipBuffer, sign })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/SetPosRechargeOrder")]
        public byte[] SetPosRechargeOrder(byte[] zipBuffer, string sign)
        {
            return (byte[])Invoke("SetPosRechargeOrder", new object[] { zipBuffer, sign })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/SetMemberRechargeEx")]
        public byte[] SetMemberRechargeEx(byte[] zipBuffer, string sign)
        {
            return (byte[])Invoke("SetMemberRechargeEx", new object[] { zipBuffer, sign })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetMemberDpOrderState")]
        public byte[] GetMemberDpOrderState(byte[] zipBuffer, string sign)
        {
            return (byte[])Invoke("GetMemberDpOrderState", new object[] { zipBuffer, sign })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DepositeRefund")]
        public byte[] DepositeRefund(byte[] zipBuffer)
        {
            // The only member operation sent without a sign argument.
            return (byte[])Invoke("DepositeRefund", new object[] { zipBuffer })[0];
        }
    }
}

namespace WelleNex.BLL.sysgoods
{
    /// <summary>
    /// 系统商品库 Web 服务的 SOAP 客户端代理（地址为 SysGoodsServiceUrl）
    /// </summary>
    [WebServiceBinding(Name = "POSWebServiceSoap", Namespace = "http://tempuri.org/")]
    public class POSWebService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The Url is read from configuration on each construction; if the setting is missing it
        /// stays null, and Invoke cannot run until a Url is set.
        /// </summary>
        public POSWebService()
        {
            Url = ConfigurationManager.AppSettings["SysGoodsServiceUrl"];
        }

        [SoapDocumentMethod("http://tempuri.org/ImportSysGood_Code")]
        public byte[] ImportSysGood_Code(byte[] zipBuffer)
        {
            // Same single-result, blocking pattern as the member proxy calls.
            return (byte[])Invoke("ImportSysGood_Code", new object[] { zipBuffer })[0];
        }
    }
}
