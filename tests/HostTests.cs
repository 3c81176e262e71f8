/*
 * Checks that a cross-origin preflight is answered before routing: an OPTIONS request carrying
 * Origin gets 200 with an empty body even for a route with no controller.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace WelleNex.Tests
{
    public class HostTests
    {
        [Fact]
        public void CrossOriginPreflightIsEndedEmptyBeforeRouting()
        {
            var request = new HttpRequestMessage(HttpMethod.Options, "NoSuchController/NoSuchAction");
            request.Headers.Add("Origin", "http://shop.example");
            var response = Api.Client.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("", response.Content.ReadAsStringAsync().Result);

            // Without Origin the same request reaches Web API routing, which finds no controller.
            var plain = Api.Client.SendAsync(new HttpRequestMessage(HttpMethod.Options, "NoSuchController/NoSuchAction")).Result;
            // The 404 shows that the 200 above came from the preflight handling, not from a
            // matching route.
            Assert.Equal(HttpStatusCode.NotFound, plain.StatusCode);
        }
    }
}
