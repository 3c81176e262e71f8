/*
 * Web Forms page whose methods call the business layer for orders, goods, cart, users, members and
 * goods categories, using the fixed shop key and sample arguments. Button1_Click runs the
 * order-list query. UploadImage is a standalone helper that posts one local file as a hand-built
 * multipart/form-data request and reads the reply as UTF-8 text.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using PluSoft.Utils;
using WelleNex.BLL;
using WelleNex.BLL.SxfPay;
using WelleNex.Model;

namespace WelleNex.API
{
    public partial class index : System.Web.UI.Page
    {
        /// <summary>
        /// 档口密钥
        /// </summary>
        private string shop_appid = "YOUR_SHOP_APPID";
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// 获取小程序账单数据
        /// </summary>
        public void getBillData()
        {
            int pageIndex = 1;
            long fcustomer = 772;
            int count = 0;
            // Queries orders for the fixed shop key between the two dates; the total row count
            // comes back through count.
            ArrayList mdataList = BusinessCommon.GetOrderList(shop_appid, "", 0, 15, "2021-01-01", "2022-12-01", 0, out count);
        }


        /// <summary>
        /// 小程序获取商品数据列表
        /// </summary>
        public void getGoodsList()
        {
            string seachGoodsKey = "";
            int pageIndex = 0;
            int pageSize = 15;
            int rowCount = 0;
            // Uses page index 0 and page size 15 with an empty search key; the total number of
            // matches is returned in rowCount.
            var goodsList = BusinessCommon.GetGoodsList(shop_appid, seachGoodsKey, 0, pageIndex, pageSize, out rowCount);
        }

        /// <summary>
        /// 添加到购物车
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SetShoppingCart()
        {
            BusinessCommon common = new BusinessCommon();
            // The method returns true whatever SetShoppingCart reports in flag, and its body has
            // no await, so it runs synchronously.
            bool flag = common.SetShoppingCart(shop_appid, 174788, 259);
            return true;
        }

        /// <summary>
        /// 修改界面测试数据用
        /// </summary>
        public void GetTestData()
        {
            int pageIndex = 0;
            int pageSize = 15;
            string startDate = "2022-01-01";
            string endDate = "2022-12-30";
            string groupID = "";
            string userNO = "";
            long shopClient = 0;
            int goodsClassID = -1;
            // The JSON uses single-quoted keys; PluSoft's JSON.Decode turns it into the Hashtable
            // that SetUserInfo reads its fields from.
            string jsonData = "{'FNumber':'','FName':'测试','FTelephone':'5555555555','FPassword':'123456','FType':1}";
            Hashtable hash = (Hashtable)PluSoft.Utils.JSON.Decode(jsonData);
            int errcode = 0;
            // msg starts as the failure text, so it stays that way unless SetUserInfo overwrites
            // it through ref.
            string msg = "保存失败";
            var retHash = MiniMngCommon.SetUserInfo(hash, shop_appid, ref errcode, ref msg);
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        public static void UploadImage(string uploadUrl, string imgPath,string fileparameter= "file")
        {
            HttpWebRequest webRequest = WebRequest.Create(uploadUrl) as HttpWebRequest;
            webRequest.AllowAutoRedirect = true;
            webRequest.Method = "POST";
            // The boundary is the current tick count in hex, which marks the start of the file
            // part and, with a trailing "--", the end of the body.
            string time = DateTime.Now.Ticks.ToString("X");
            webRequest.ContentType = "multipart/form-data;charset=utf-8;boundary=" + time;
            byte[] forcedData = Encoding.UTF8.GetBytes("\r\n--" + time + "\r\n");
            byte[] endData = Encoding.UTF8.GetBytes("\r\n--" + time + "--\r\n");

            // The file name is taken after the last '/' or '\'; with neither, pos is -1 and the
            // whole path is used, and "C:\img\a.png" gives "a.png".
            int pos = Math.Max(imgPath.LastIndexOf("/"), imgPath.LastIndexOf("\\"));
            string fileName = imgPath.Substring(pos + 1);
            //请求头部信息 
            StringBuilder sbHeader =new StringBuilder(string.Format("Content-Disposition:form-data;name=\"" + fileparameter + "\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileName));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());
            // The whole file is read into memory so its bytes can be written into the request body
            // in one block.
            FileStream fileStream = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
            byte[] bArr = new byte[fileStream.Length];
            fileStream.Read(bArr, 0, bArr.Length);
            fileStream.Close();

            // The body order is the opening boundary, then the part headers, the file bytes and
            // the closing boundary; any other order makes the multipart body invalid.
            Stream stream = webRequest.GetRequestStream();
            stream.Write(forcedData, 0, forcedData.Length);
            stream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            stream.Write(bArr, 0, bArr.Length);
            stream.Write(endData, 0, endData.Length);
            stream.Close();

            //成功后 返回的数据如下 
            HttpWebResponse myResponse = webRequest.GetResponse() as HttpWebResponse;
            // GetResponse throws a WebException on an error status, so these lines only run after
            // a successful reply.
            Stream sr_stream = myResponse.GetResponseStream();
            StreamReader sr = new StreamReader(sr_stream, Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();
            myResponse.Close();
        }
        /// <summary>
        /// 删除商品分类
        /// </summary>
        public void DeleteGoodsType()
        {
            long classID = 16884;
            int errcode = 1;
            int count = 0;
            string msg = "删除失败";
            // errcode is passed by value, while count and msg are passed by ref and can be changed
            // by DeleteInfo.
            var retHash = MiniMngCommon.DeleteInfo(shop_appid, classID, errcode, ref count, ref msg);
        }

        public void getJson()
        {
            string jsonData = "";

            MemberModel model = new MemberModel();
            model.FItemID = 0;
            model.FNumber = "1001";
            model.FName = "VIP";
            model.FMembersClassID = 0;
            model.FSex = 0;
            model.FMemberRankID = 1;
            model.FDiscount = 1;
            model.FPhone = "13700000000";
            model.FAddress = "";
            model.FEmail = "";
            model.FBirthday = "";
            model.FRemark = "";
            model.FSheAmount = 0;
            int errcode = 0;
            string msg = "保存失败";
            // The model holds the sample member fields and is passed with an empty jsonData
            // string.
            var retHash = MiniMngCommon.SetMemberInfo(model, jsonData, ref errcode, ref msg);
        }
        /// <summary>
        /// The page button only runs the order-list query.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            getBillData();
        }
    }
}
