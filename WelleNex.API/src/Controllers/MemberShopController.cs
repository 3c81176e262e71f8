/*
 * Returns shop member data for the platform user named in the mSystemAppID header, after first
 * building a fixed tenant context and registering it with SetSystemAppID. A null or empty result
 * gives state 0 with a prompt to create the member. Otherwise the reply is state 1 with an empty
 * message.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Routing;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    public class MemberShopController : ApiController
    {
        //获取商城会员信息
        public Result_Member GetMemberData()
        {
            string msg = "";
            int state = 1;
            //单独转直接请求，无法获取SystemAPIID，需要人工设置SystemAPIID
            SystemAppModel model = new SystemAppModel();
            model.FCorpID = 44; //租户ID
            model.FUserID = 1058842;
            model.FStockID = 84;
            model.FOwnerID = 4195;
            model.FParentID = 0;
            model.FDtSplit = "203.0.113.8";
            model.FDbSplit = "";
            string LoginSystemAppID = SystemInfo.SetSystemAppID(model);

            string platformUserID = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["mSystemAppID"]);
            List<MemberDataResponse> dt = BLL.MemberShopService.GetMemberData(platformUserID);
            // Null and an empty list are treated the same way.
            if (dt==null || dt.Count==0)
            {
                state = 0;
                msg = "会员信息不存在，请创建";
            }

            return new Result_Member(state, msg, dt);
        }
    }
}
