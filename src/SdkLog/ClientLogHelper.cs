/*
 * Builds a usage report and signs it. The signature is the lowercase MD5 of the fields, sorted by
 * key and joined as key=value with '&', with PrivateKey appended. The fields are then copied into
 * JSON with the signature and posted to ServerURL. The field dictionary and JSON object are static
 * and cleared on every call, so overlapping calls from several threads would mix their fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using GameLauncher.Web;
using LitJson;
using System.Security.Cryptography;

namespace GameLauncher.SdkLog
{
    /// <summary>
    /// 客户端上报日志
    /// </summary>
    public static class ClientLogHelper
    {
        /// <summary>
        /// Public so the host can set them before calling SendLog; they are read on every call.
        /// </summary>
        public static string AppId = "YOUR_APP_ID";
        public static string ClientId = "YOUR_CLIENT_ID";
        public static string PrivateKey = "YOUR_PRIVATE_KEY";
        public static string ServerURL = "https://reporting.example/servlet/GameReportServlet";
        public static string LogName = "clientLog";
        public const string Version = "1.0.0";
        private static Dictionary<string, string> dict = new Dictionary<string, string>();
        private const string Tag_LogName = "logname";
        private const string Tag_AppId = "appid";
        private const string Tag_ClientId = "client_id";
        private const string Tag_OpenId = "openid";
        private const string Tag_Publisher = "publisher";
        private const string Tag_Version = "version";
        private const string Tag_OpType = "optype";
        private const string Tag_OS = "opsystem";
        private const string Tag_MAC = "mac";
        private const string Tag_Ip = "userip";
        private const string Tag_ServerId = "serverid";
        private const string Tag_Timestamp = "timestamp";
        private const string Tag_Sign = "sign";

        static JsonData jsonData = new JsonData();

        /// <summary>
        /// 发送日志
        /// </summary>
        /// <param name="opType">操作类型 1登录打开客户端1次、2安装使用客户端1次</param>
        /// <param name="publisher">发布人渠道编号 填个数字吧，让我们标识自己的渠道:1</param>
        /// <param name="serverId">登录的区服如："379服"</param>
        /// <param name="openId">用户openId，暂时传"0"，备用字段</param>
        /// <param name="verUrl">客户端版本地址</param>
        public static void SendLog(int opType, int publisher, string serverId, string openId, string verUrl = null)
        {
            dict.Clear();
            dict[Tag_LogName] = LogName;
            dict[Tag_AppId] = AppId;
            dict[Tag_ClientId] = ClientId;
            dict[Tag_Version] = Version;
            dict[Tag_Publisher] = publisher.ToString();
            dict[Tag_ServerId] = serverId;
            // Combines platform, OS version string and verUrl; a null verUrl leaves the string
            // ending in " - ".
            dict[Tag_OS] = System.Environment.OSVersion.Platform.ToString() + " - " + System.Environment.OSVersion.VersionString + " - " + verUrl;
            dict[Tag_MAC] = PhysicalAddress;
            dict[Tag_Ip] = IPv4;
            // Milliseconds since DateTime.MinValue in local time, not since the Unix epoch.
            dict[Tag_Timestamp] = ((long)(DateTime.Now - DateTime.MinValue).TotalMilliseconds).ToString();
            // openId must not be null, since Equals is called on it; the value "0" is replaced by
            // the MAC address.
            dict[Tag_OpenId] = openId.Equals("0") ? PhysicalAddress : openId;
            dict[Tag_OpType] = opType.ToString();

            //签名规则：先按照字母进行升序排序，然后按照K=V用&进行拼接字符串，
            //最后连接上客户端上报的私钥组成字符串，
            //该字符串的Md5值即为签名
            var signContent = Format(dict);
            var md5Value = GetMD5(signContent + PrivateKey);
            dict[Tag_Sign] = md5Value;


            jsonData.Clear();
            jsonData[Tag_LogName] = dict[Tag_LogName];
            jsonData[Tag_AppId] = dict[Tag_AppId];
            jsonData[Tag_ClientId] = dict[Tag_ClientId];
            jsonData[Tag_Version] = dict[Tag_Version];
            jsonData[Tag_Publisher] = dict[Tag_Publisher];
            jsonData[Tag_ServerId] = dict[Tag_ServerId];
            jsonData[Tag_OS] = dict[Tag_OS];
            jsonData[Tag_MAC] = dict[Tag_MAC];
            jsonData[Tag_Ip] = dict[Tag_Ip];
            jsonData[Tag_Timestamp] = dict[Tag_Timestamp];
            jsonData[Tag_OpenId] = dict[Tag_OpenId];
            jsonData[Tag_OpType] = dict[Tag_OpType];
            jsonData[Tag_Sign] = dict[Tag_Sign];
            var str = jsonData.ToJson();

            HttpHelper.Instance.PostRequestJson(ServerURL, str);
        }

        /// <summary>
        /// MAC of the first network interface reported as Up, in enumeration order; empty if none
        /// is up.
        /// </summary>
        static String PhysicalAddress
        {
            get
            {
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.OperationalStatus == OperationalStatus.Up)
                    {
                        return n.GetPhysicalAddress().ToString();
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// First IPv4 unicast address found on any interface that supports IPv4, whether or not it
        /// is up; empty if there is none.
        /// </summary>
        static String IPv4
        {
            get
            {
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        var ipprop = n.GetIPProperties();
                        var ipCollection = ipprop.UnicastAddresses;
                        if (ipCollection.Count > 0)

                        {
                            foreach (var ipadd in ipCollection)
                            {
                                if (ipadd.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    return ipadd.Address.ToString();
                                }
                            }
                        }

                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Sorts with the default string comparer and drops the trailing '&amp;'. This assumes at
        /// least one entry, which SendLog always supplies.
        /// </summary>
        private static string Format(Dictionary<string, string> dict)
        {
            var builder = new StringBuilder();
            foreach (var item in new SortedDictionary<string, string>(dict))
            {
                builder.Append(item.Key).Append('=').Append(item.Value).Append('&');
            }
            builder.Length = builder.Length - 1;
            return builder.ToString().Replace("\\+", "%20").Replace("\\*", "%2A");
        }

        /// <summary>
        /// Created on first use and reused for every hash after that.
        /// </summary>
        private static MD5 provider;
        private static MD5 Provider
        {
            get
            {
                if (provider == null)
                    provider = new MD5CryptoServiceProvider();
                return provider;
            }
        }

        public static String GetMD5(String s)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);
            return ToHexString(Provider.ComputeHash(bytes));
        }

        private static readonly String S_HexFormat = "X2";
        /// <summary>
        /// Each byte becomes two uppercase hex digits, which are then lowercased; an MD5 hash gives
        /// 32 characters. Null input returns an empty string.
        /// </summary>
        public static String ToHexString(byte[] bytes)
        {
            var result = string.Empty;
            if (bytes != null)
            {
                var strB = new StringBuilder();
                for (var i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString(S_HexFormat));
                }
                result = strB.ToString().ToLower();
            }
            return result;
        }
    }
}
