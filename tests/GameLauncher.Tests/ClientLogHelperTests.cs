using System.Linq;
using GameLauncher.SdkLog;
using LitJson;
using Xunit;

namespace GameLauncher.Tests
{
    public class ClientLogHelperTests
    {
        private static JsonData Report(string openId)
        {
            using (LocalServer server = new LocalServer("ok"))
            {
                ClientLogHelper.ServerURL = server.Url;
                ClientLogHelper.SendLog(49, 15001, "379", openId, "http://127.0.0.1/client.zip-1.2.3");
                // The first line is the request's content type and the rest is the body; limiting
                // the split to 2 keeps any newlines in the body.
                string[] received = server.Received.Split(new[] { '\n' }, 2);
                Assert.StartsWith("application/json", received[0]);
                return JsonMapper.ToObject(received[1]);
            }
        }

        [Fact]
        public void SendLogPostsASignedReport()
        {
            JsonData report = Report("0");

            string[] names = { "appid", "client_id", "logname", "mac", "openid", "opsystem", "optype", "publisher", "serverid", "timestamp", "userip", "version" };
            Assert.Equal(names.Concat(new[] { "sign" }).OrderBy(n => n), report.Keys.OrderBy(n => n));
            Assert.Equal("49", (string)report["optype"]);
            Assert.Equal("379", (string)report["serverid"]);
            // An openid of "0" is sent as the MAC address.
            Assert.Equal((string)report["mac"], (string)report["openid"]);
            // Sign is the MD5 of the alphabetically ordered name=value pairs, excluding sign and
            // joined with "&", with PrivateKey appended.
            string signed = string.Join("&", names.Select(n => n + "=" + (string)report[n])) + ClientLogHelper.PrivateKey;
            Assert.Equal(ClientLogHelper.GetMD5(signed), (string)report["sign"]);

            Assert.Equal("player42", (string)Report("player42")["openid"]);
        }

        [Fact]
        public void SendLogReturnsWhenNothingAnswers()
        {
            ClientLogHelper.ServerURL = LocalServer.FreeUrl();
            // The test passes if SendLog returns without throwing while nothing is listening.
            ClientLogHelper.SendLog(10, 15001, "0", "0");
        }
    }
}
