using GameLauncher.Version;
using Xunit;

namespace GameLauncher.Tests
{
    public class VersionManagerTests
    {
        [Fact]
        public void GetVersionInfoReadsTheUpdateServersXml()
        {
            // The size is beyond the int range, so it checks that the size is read as long.
            using (LocalServer server = new LocalServer("<?xml version=\"1.0\"?><version><ver>1.2.3</ver><url>http://127.0.0.1/client.zip</url><size>123456789012</size><md5>0123456789abcdef0123456789abcdef</md5></version>"))
            {
                VersionManager.ServerURL = server.Url;
                VersionManager.Instance.GetVersionInfo();

                Assert.Equal("http://127.0.0.1/client.zip", VersionManager.Instance.GetDownLoadURL());
                Assert.Equal(123456789012L, VersionManager.Instance.GetZipFileSize());
                Assert.Equal("0123456789abcdef0123456789abcdef", VersionManager.Instance.GetZipHashCode());
            }
        }

        [Fact]
        public void GetVersionInfoLeavesTheValuesEmptyWhenNothingAnswers()
        {
            // Nothing listens at this address, so the fields must be reset even if another test
            // filled the shared Instance.
            VersionManager.ServerURL = LocalServer.FreeUrl();
            VersionManager.Instance.GetVersionInfo();

            Assert.Equal(string.Empty, VersionManager.Instance.GetDownLoadURL());
            Assert.Equal(0, VersionManager.Instance.GetZipFileSize());
        }
    }
}
