namespace WelleNex.API
{
    public partial class index
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
