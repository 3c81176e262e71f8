/*
 * Loads index.aspx, then posts it back as a click on Button1, carrying the view state fields that
 * the first response held.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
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

            // The button posts the page back and runs getBillData; the page comes back.
            string Hidden(string name) => Regex.Match(html, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
            // Hidden reads an input's value by matching its id and value attributes in that order;
            // if the markup puts them otherwise, the field is posted empty.
            var click = Api.Client.PostAsync("index.aspx", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__VIEWSTATE"] = Hidden("__VIEWSTATE"), ["__EVENTVALIDATION"] = Hidden("__EVENTVALIDATION"), ["Button1"] = "getBillData",
            })).Result;
            Assert.Equal(HttpStatusCode.OK, click.StatusCode);
            Assert.Contains("id=\"form1\"", click.Content.ReadAsStringAsync().Result);
        }
    }
}
