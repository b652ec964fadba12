/*
 * Wraps file, XML, INI and download and unzip work behind one shared instance. The XML helpers
 * open a reader, hand it to a callback and dispose it straight after, so callers must finish
 * reading inside that callback. INI calls go through the Win32 profile functions.
 * DownLoadZipStream and DownLoadZip copy a remote stream in 16 KiB chunks and report progress per
 * chunk. UnZip then extracts an archive from a stream or file path. Each download and unzip method
 * shows the error in a message box and rethrows it, so callers still see the exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;

namespace GameLauncher.File
{
    public sealed class FileHelper
    {
        /// <summary>
        /// Shared instance used by callers; the class keeps no per-call state except the
        /// OnDownLoaderSpeed callback.
        /// </summary>
        public static FileHelper Instance = new FileHelper();

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        #region IO
        public string CombineFilePath(string dir, string fileName)
        {
            return Path.Combine(dir, fileName);
        }

        public string CombineFilePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// Appends the separator without checking the input, so a directory that already ends in
        /// one gets a second.
        /// </summary>
        public string AppendFileDirectorySeparatorChar(string dir)
        {
            return dir + Path.DirectorySeparatorChar;
        }

        public bool FileIsExists(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }

        /// <summary>
        /// Missing files are skipped rather than raising an error.
        /// </summary>
        public void FileDelete(string filePath)
        {
            if (FileIsExists(filePath))
                System.IO.File.Delete(filePath);
        }

        public bool DirectoryIsExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }
        #endregion

        #region XML

        /// <summary>
        /// Does nothing when the file is missing, so onFinish is not called at all in that case.
        /// The reader skips comments and whitespace and is disposed on return, so it must not be
        /// kept after the callback.
        /// </summary>
        public void LoadXMLFileByPath(string filePath, Action<XmlReader> onFinish)
        {
            if (!FileIsExists(filePath))
                return;
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(filePath, settings))
            {
                if (onFinish != null)
                    onFinish(reader);
                reader.Close();
            }
        }

        public void ReaderXML(Stream stream, Action<XmlReader> onFinish)
        {
            if (stream == null)
                return;
            XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                if (onFinish != null)
                    onFinish(reader);
                reader.Close();
            }
        }

        /// <summary>
        /// Copies from the reader's current position to a new file at outputPath, overwriting any
        /// existing file; false means default attributes from a schema or DTD are not written.
        /// </summary>
        public void WriterXML(string outputPath, XmlReader reader)
        {
            if (reader == null)
                return;

            using (XmlWriter writer = XmlWriter.Create(outputPath))
            {
                writer.WriteNode(reader, false);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// elementName is used as an XPath expression, for example "config/version". Only element
        /// nodes get their text replaced. The document is saved back to inputPath even when nothing
        /// matched.
        /// </summary>
        public void UpdateXml(string inputPath, string elementName, string newValue)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(inputPath);
            XmlNode node = doc.SelectSingleNode(elementName);
            if (node != null)
            {
                if (node is XmlElement)
                    (node as XmlElement).InnerText = newValue;
            }
            doc.Save(inputPath);
        }
        #endregion

        #region INI

        //读取
        public string ReadINI(string section, string key, string def, string filePath)
        {

            // Values longer than 1023 characters are cut off, because the buffer holds 1024
            // characters including the terminator. def is returned when the key or section is
            // missing.
            StringBuilder retVal = new StringBuilder(1024);
            GetPrivateProfileString(section, key, def, retVal, 1024, filePath);
            return retVal.ToString();
        }
        //写入
        public int WriteINI(string section, string key, string value, string filePath)
        {
            return WritePrivateProfileString(section, key, value, filePath);
        }
        //删除节点
        public int DeleteINISection(string section, string filePath)
        {
            // A null key tells WritePrivateProfileString to remove the whole section.
            return WriteINI(section, null, null, filePath);
        }
        //删除key
        public int DeleteINIKey(string section, string key, string filePath)
        {
            // A null value removes only this key from the section.
            return WriteINI(section, key, null, filePath);
        }
        #endregion

        #region Compression
        /// <summary>
        /// Receives the number of bytes copied since the last report, about once a second, during
        /// DownLoadZipStream.
        /// </summary>
        internal Action<int> OnDownLoaderSpeed { get; set; }

        /// <summary>
        /// Copies at most len bytes and stops early if the remote stream ends. onProgress gets each
        /// chunk's size plus the original total. For example, len 40000 gives reports of 16384,
        /// 16384 and 7232. nativeStream is closed here, so the caller must not use it afterwards.
        /// </summary>
        public void DownLoadZipStream(Stream remoteStream, Stream nativeStream, long len, Action<long, long> onProgress)
        {
            try
            {
                Byte[] buffer = new Byte[16384];
                long total = len;
                int progressSpeed = 0;
                TimeSpan previousTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                while (len > 0)
                {
                    int size = remoteStream.Read(buffer, 0, buffer.Length);
                    if (size <= 0)
                        break;
                    nativeStream.Write(buffer, 0, size);
                    //进度条
                    progressSpeed += size;
                    //计算速度
                    TimeSpan currentTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan duration = currentTimeSpan.Subtract(previousTimeSpan).Duration();
                    // Bytes are summed until at least one second has passed; then the sum is
                    // reported and the counter and timer restart. The first report covers the
                    // whole first second.
                    if (duration.TotalMilliseconds >= 1000)
                    {
                        int speedvalue = progressSpeed;
                        progressSpeed = 0;
                        previousTimeSpan = currentTimeSpan;
                        OnDownLoaderSpeed?.Invoke(speedvalue);
                    }
                    if (onProgress != null)
                        onProgress(size, total);
                    len -= size;
                }
                nativeStream.Flush();
                nativeStream.Close();
                nativeStream.Dispose();
                GC.Collect();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Same chunked copy without speed reporting, into a file created or overwritten at
        /// outputPath.
        /// </summary>
        public void DownLoadZip(Stream fileStream, long len, Action<long, long> onProgress, string outputPath)
        {
            try
            {
                using (FileStream sw = new FileStream(outputPath, FileMode.Create))
                {
                    Byte[] buffer = new Byte[16384];
                    long total = len;
                    while (len > 0)
                    {
                        int size = fileStream.Read(buffer, 0, buffer.Length);
                        if (size <= 0)
                            break;
                        sw.Write(buffer, 0, size);
                        //进度条
                        if (onProgress != null)
                            onProgress(size, total);
                        len -= size;
                    }
                    sw.Flush();
                    sw.Close();
                }
                GC.Collect();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "===========" + outputPath);
                throw e;
            }
        }

        /// <summary>
        /// Progress is the running sum of compressed entry sizes against the full stream length. A
        /// last call passes (length, length) so that progress ends at 100%. unZipPath is joined to
        /// entry names by plain concatenation, so it should end with a separator. The input stream
        /// is closed when the method finishes.
        /// </summary>
        public void UnZip(Stream stream, string unZipPath, Action<long, long, string> onWriteFinish)
        {
            try
            {
                long total = 0;
                // Needs a seekable stream, since Length is read before extraction starts.
                long length = stream.Length;
                using (ZipInputStream zip_inputstream = new ZipInputStream(stream))
                {
                    ZipEntry zip_entry;
                    string currentFileName = string.Empty;
                    Byte[] buffer = new Byte[16384];
                    while ((zip_entry = zip_inputstream.GetNextEntry()) != null)
                    {
                        string directory = Path.GetDirectoryName(unZipPath);
                        string entry = Path.GetFileName(zip_entry.Name);
                        if (!string.IsNullOrEmpty(directory))
                            Directory.CreateDirectory(directory);
                        // Entries with no file name, such as directory entries, and entries with a
                        // compressed size of zero are skipped.
                        if (!string.IsNullOrEmpty(entry) && zip_entry.CompressedSize != 0)
                        {
                            // With unZipPath "C:\Game\" the base directory is "C:\Game"; entry
                            // "data/a.bin" becomes "C:\Game\data/a.bin". An entry such as
                            // "../x.bin" resolves outside the base directory and is skipped by the
                            // check below.
                            string write_data_path = unZipPath + zip_entry.Name;
                            if (!IsWithinDirectory(directory, write_data_path))
                                continue;
                            directory = Path.GetDirectoryName(write_data_path);
                            Directory.CreateDirectory(directory);
                            using (FileStream fs = System.IO.File.Create(write_data_path))
                            {
                                long _length = zip_inputstream.Length;
                                // Keeps reading until the byte count the stream reports for the
                                // current entry has been written.
                                while (_length > 0)
                                {
                                    int size = zip_inputstream.Read(buffer, 0, buffer.Length);
                                    fs.Write(buffer, 0, size);
                                    _length -= size;
                                }

                                total += zip_entry.CompressedSize;
                                currentFileName = Path.GetFileName(zip_entry.Name);
                                if (onWriteFinish != null)
                                    onWriteFinish(total, length, currentFileName);
                                fs.Flush();
                                fs.Close();
                                fs.Dispose();
                            }
                        }
                    }
                    if (onWriteFinish != null)
                        onWriteFinish(length, length, currentFileName);

                    stream.Close();
                    stream.Dispose();
                    zip_inputstream.Close();
                    zip_inputstream.Dispose();
                }
                GC.Collect();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets a trailing separator so that "C:\Game2"
        /// does not match base "C:\Game". The comparison ignores case. An empty base means the
        /// current directory.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the archive read-only and passes it to the stream overload; the error message also
        /// names the archive path.
        /// </summary>
        public void UnZip(string zipFilePath, string unZipPath, Action<long, long, string> onWriteFinish)
        {
            try
            {
                using (FileStream fileStream = System.IO.File.OpenRead(zipFilePath))
                    UnZip(fileStream, unZipPath, onWriteFinish);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "===========" + zipFilePath);
                throw e;
            }
        }
        #endregion
    }
}
