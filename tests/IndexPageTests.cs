using Xunit;

namespace WelleNex.Tests
{
    public class IndexPageTests
    {
        [Fact]
        public void IndexPageServesItsFormAndButton()
        {
            string html = Api.Client.GetStringAsync("index.aspx").Result;
            Assert.Contains("id=\"form1\"", html);
            Assert.Contains("name=\"Button1\"", html);
        }
    }
}
