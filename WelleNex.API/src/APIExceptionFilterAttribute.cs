/*
 * Global Web API exception filter: it builds text from the exception message and a trimmed stack
 * trace, then hands the context to the base handling.
 */
using System.Text;
using System.Web;
using System.Web.Http.Filters;


namespace WelleNex.API
{
    public class APIExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(context.Exception.Message+ "\r\n");
            sb.Append(context.Exception.StackTrace.Replace("\r\n--- 引发异常的上一位置中堆栈跟踪的末尾 ---", "").Trim());
            
            base.OnException(context);
        }
    }
}
