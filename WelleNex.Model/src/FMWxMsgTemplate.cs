using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    /// <summary>
    /// 微信消息模板中心
    /// </summary>
    public class FMWeChatMsgTemplateEdit
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }
    }


    /// <summary>
    /// Both fields are strings; status is not limited to any fixed set of values here.
    /// </summary>
    public class SetWeChatAppletsMessageTip
    {
        /// <summary>
        /// 模板编号
        /// </summary>
        public string templateId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
    }
}
