using System;
using System.Net;
using System.Xml;
using GameLauncher.File;

namespace GameLauncher.Version
{
    /// <summary>
    /// 版本检测：从更新服务器读取微端的版本、下载地址、大小和md5
    /// </summary>
    public sealed class VersionManager
    {
        public static VersionManager Instance = new VersionManager();
        public static string ServerURL = "https://update.launcher.example/servlet/VersionServlet";

        private string _version = string.Empty;
        private string _downLoadURL = string.Empty;
        private long _zipFileSize;
        private string _zipHashCode = string.Empty;

        /// <summary>
        /// 游戏已在运行时跳过版本检测
        /// </summary>
        public bool SkipVersion { get; set; }

        /// <summary>
        /// Reads &lt;version&gt;&lt;ver/&gt;&lt;url/&gt;&lt;size/&gt;&lt;md5/&gt;&lt;/version&gt; from ServerURL. When the
        /// request fails, the values stay empty and nothing is thrown.
        /// </summary>
        public void GetVersionInfo()
        {
            // Reset first, so a failed request leaves empty values instead of those from an
            // earlier call on the shared Instance.
            _version = _downLoadURL = _zipHashCode = string.Empty;
            _zipFileSize = 0;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerURL);
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    FileHelper.Instance.ReaderXML(response.GetResponseStream(), reader =>
                    {
                        // The ReadElementContentAs calls move past the element they read, so only
                        // other nodes need an explicit Read; without it the loop would never end.
                        while (!reader.EOF)
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                            {
                                reader.Read();
                                continue;
                            }
                            switch (reader.Name)
                            {
                                case "ver": _version = reader.ReadElementContentAsString(); break;
                                case "url": _downLoadURL = reader.ReadElementContentAsString(); break;
                                // Parsed as long because a package can exceed the int range, e.g.
                                // 123456789012. A non-numeric size throws into the catch, leaving
                                // later fields empty.
                                case "size": _zipFileSize = reader.ReadElementContentAsLong(); break;
                                case "md5": _zipHashCode = reader.ReadElementContentAsString(); break;
                                // Reading into an unknown element such as the <version> wrapper
                                // steps into its children, so the nested fields are still reached.
                                default: reader.Read(); break;
                            }
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetDownLoadURL()
        {
            return _downLoadURL;
        }

        public long GetZipFileSize()
        {
            return _zipFileSize;
        }

        public string GetZipHashCode()
        {
            return _zipHashCode;
        }

        /// <summary>
        /// 读取本地version.ini的版本，与服务器版本不同时返回true，即需要重新下载
        /// </summary>
        public bool CheckVersion(string versionFile, ref string version)
        {
            version = FileHelper.Instance.ReadINI("version", "ver", string.Empty, versionFile);
            // Ordinal inequality, not ordering: an older server version also returns true. If both
            // sides are empty, it returns false.
            return !version.Equals(_version);
        }
    }
}
