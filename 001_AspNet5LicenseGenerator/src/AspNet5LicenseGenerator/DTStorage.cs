/*
 * Records a UTC timestamp for each key in two hidden places for the current Windows user: a
 * registry value and a file under the local application-data folder. It reads the timestamp back
 * only when both copies agree. Each stored value starts with the system volume's serial number, so
 * a value written on another machine decodes to no date. SaveUtcDateTime writes both copies,
 * GetUtcDateTime decodes and cross-checks them, and GetCurrentUtcDateTime uses the two to move the
 * stored time forward or fall back to a default. Exceptions are caught and turned into return
 * values.
 */
namespace C1.Util.Licensing
{
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Semi-secure local storage handler to track trial DateTime
    ///  Read/Write applicable usage registry key &amp; file
    /// </summary>
    internal static class DTStorage
    {
        // variable used to construct storage junk data
        private const int trigger = 201;
        private const string KeyPath = @"Software\VelteNor\UsageData";
        private const string FilePath = @"\GrapeCity\Entropy";

        /// <summary>
        /// Retrieve volume id of the volume where OS is installed
        /// </summary>
        /// <param name="RootPathName">Root path of the volume, use <see cref="System.IO.Path.GetPathRoot"/> to get root path</param>
        /// <param name="VolumeNameBuffer">store volume name if param is defined</param>
        /// <param name="VolumeNameSize">Size of param <paramref name="VolumeNameBuffer"/></param>
        /// <param name="VolumeSerialNumber">store root volume id if the method call succeeded</param>
        /// <param name="MaximumComponentLength">store maximum file name length if the method call succeeded</param>
        /// <param name="FileSystemFlags">store current file attributes if the method call succeeded</param>
        /// <param name="FileSystemNameBuffer">store file system name if param is defined</param>
        /// <param name="nFileSystemNameSize">Size of param <paramref name="FileSystemNameBuffer"/></param>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVolumeInformation(string RootPathName, StringBuilder VolumeNameBuffer, int VolumeNameSize, out uint VolumeSerialNumber, out uint MaximumComponentLength, out uint FileSystemFlags, StringBuilder FileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// Returns the serial number, in uppercase hex, of the volume holding the system folder
        /// (serial 0x1A2B3C4D gives "1A2B3C4D"). If the call fails or throws, it uses the machine
        /// name, so a value written under that fallback matches only reads that fall back the same
        /// way.
        /// </summary>
        private static string getVolumeId()
        {
            uint volumeSerialNumber = 0;
            uint temp = 0;
            string rootPath = Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            string volId = null;
            try
            {
                volId = GetVolumeInformation(rootPath, null, 0, out volumeSerialNumber, out temp, out temp, null, 0)
                    ? volumeSerialNumber.ToString("X")
                    : Environment.MachineName;
            }
            catch
            {
                volId = Environment.MachineName;
            }
            return volId;
        }

        private static string userFilePath(string key)
        {
            return userFilePath(key, false);
        }

        /// <summary>
        /// With create true, a missing folder is created hidden and excluded from indexing. The key
        /// is appended whether or not the folder exists, and any exception yields null instead of a
        /// path.
        /// </summary>
        private static string userFilePath(string key, bool create)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + FilePath;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if (!dir.Exists)
                {
                    if (create)
                    {
                        dir.Create();
                        dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden | FileAttributes.NotContentIndexed;
                    }
                }
                path = path + "\\" + key;
            }
            catch
            {
                path = null;
            }
            return path;
        }

        /// <summary>
        /// UTF-8 Base64 without trailing padding, used for both registry value names and file
        /// names; "ab" encodes to "YWI=" and is stored as "YWI".
        /// </summary>
        private static string keyString(string key)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).TrimEnd('=');
        }

        private static string valueString(string key, string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=');
        }

        private static string valueStringParse(string key, string value)
        {
            // (value.Length + 3) & ~3 rounds the length up to a multiple of four, since + binds
            // tighter than &, which restores the stripped '=' padding; a 10-character value
            // becomes 12 characters ending in "==". Malformed Base64 throws FormatException, which
            // the caller's catch absorbs.
            value = value.PadRight(value.Length + 3 & ~3, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        /// <summary>
        /// Builds at least minlen characters from the text of successive multiples of π, each cut
        /// at an offset of 0 to 14 taken from the current second and clamped to keep three
        /// characters, then Base64-encodes it. Writes made in different seconds therefore get
        /// different filler.
        /// </summary>
        private static string junk(int minlen)
        {
            double junk = Math.PI;
            StringBuilder sb = new StringBuilder();
            int start = DateTime.UtcNow.Second;
            while (sb.Length < minlen)
            {
                string s = junk.ToString();
                int index = start % 15;
                if (index > s.Length - 3)
                {
                    index = s.Length - 3;
                }
                sb.Append(junk.ToString().Substring(index));
                junk += Math.PI;
                start++;
            }
            return keyString(sb.ToString());
        }

        private static string swab(string value)
        {
            char[] chars = value.ToCharArray();
            for (int i = 0; i < value.Length / 2; i++)
            {
                char tmp = chars[i];
                chars[i] = chars[chars.Length - 1 - i];
                chars[chars.Length - 1 - i] = tmp;
            }
            return new string(chars);
        }

        /// <summary>
        /// The value is reversed and inserted after the first trigger characters of a three-digit
        /// length prefix plus filler; value "ABC" gives "003" plus filler with "CBA" at offset 201.
        /// Asking for at least length + trigger + 500 filler characters guarantees both Substring
        /// calls have enough text.
        /// </summary>
        private static string makeFileContent(string content)
        {
            string junk = content.Length.ToString("000") + DTStorage.junk(content.Length + trigger + 500);
            content = junk.Substring(0, trigger) + swab(content) + junk.Substring(trigger);
            return content;
        }

        /// <summary>
        /// Reads the three-digit length, then takes that many characters from offset trigger and
        /// reverses them, turning the example above back into "ABC". Text under three characters
        /// gives null; a non-numeric prefix or too-short text comes back unchanged and so will not
        /// equal the registry value.
        /// </summary>
        private static string parseFileContent(string content)
        {
            int len = 0;
            if (content.Length < 3)
            {
                return null;
            }
            if (int.TryParse(content.Substring(0, 3), out len))
            {
                if (content.Length > len + trigger)
                {
                    content = content.Substring(trigger, len);
                    content = swab(content);
                }
            }
            return content;
        }

        /// <summary>
        /// Writes UTF-8 text with exclusive access. An IOException whose message mentions another
        /// process is retried up to five attempts, 100 ms apart; any other IOException, or the last
        /// failing attempt, is rethrown.
        /// </summary>
        private static void WriteAllText(string filename, string text)
        {
            int tries = 5;
            do
            {
                try
                {
                    var fm = FileMode.OpenOrCreate;
                    // For an existing file, OpenOrCreate (4) OR Truncate (5) gives 5, which is
                    // Truncate, so old content is cleared; a new file keeps OpenOrCreate because
                    // Truncate requires the file to exist.
                    if (File.Exists(filename))
                    {
                        fm |= FileMode.Truncate;
                    }
                    using (FileStream fs = File.Open(filename, fm, FileAccess.ReadWrite, FileShare.None))
                    {
                        if (fs != null)
                        {
                            tries = 0;
                            var buff = Encoding.UTF8.GetBytes(text);
                            fs.Write(buff, 0, buff.Length);
                        }
                    }
                }
                catch (IOException e)
                {
                    tries = e.Message.Contains("another process") ? tries - 1 : 0;
                    if (tries > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        throw e;
                    }
                }
            } while (tries > 0);
        }

        /// <summary>
        /// A non-empty read ends the loop. IOExceptions mentioning another process are retried
        /// after 100 ms until the counter reaches zero, and then rethrown.
        /// </summary>
        private static string ReadAllText(string filename)
        {
            string str = null;
            int tries = 5;
            do
            {
                try
                {
                    str = File.ReadAllText(filename);
                    if (str != null && str.Length > 0)
                    {
                        tries = 0;
                    }
                }
                catch (IOException e)
                {
                    tries = e.Message.Contains("another process") ? tries - 1 : 0;
                    if (tries > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        throw e;
                    }
                }
            } while (tries > 0);

            return str;
        }

        internal static bool SaveUtcDateTime(string key, DateTime timeData)
        {
            return SaveUtcDateTime(key, timeData, null);
        }

        internal static bool SaveUtcDateTime(string key, DateTime timeData, string payload)
        {
            return SaveUtcDateTime(key, timeData, payload, false);
        }

        /// <summary>
        /// Stores "volumeId;ticks" or "volumeId:payload;ticks", with ticks from DateTime.ToBinary,
        /// Base64-encoded in the registry and wrapped in the file. Volume 1A2B3C4D with payload "p"
        /// gives "1A2B3C4D:p;" plus the ticks. Any exception returns false, possibly after the
        /// registry value was already written.
        /// </summary>
        internal static bool SaveUtcDateTime(string key, DateTime timeData, string payload, bool forceCreationTime)
        {
            bool written = false;
            string regKey = keyString(key);
            string dataStr = valueString(regKey, getVolumeId() + (payload == null ? ";" : ":" + payload + ";") + timeData.ToBinary().ToString());
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue(regKey, dataStr);
                        string filepath = userFilePath(regKey, true);
                        // Rewrites keep the first-save creation time unless forced; GetUtcDateTime
                        // uses that creation time as the earliest acceptable stored date.
                        bool setfileTime = !File.Exists(filepath) ? true : forceCreationTime;
                        WriteAllText(filepath, makeFileContent(dataStr));
                        if (setfileTime)
                        {
                            File.SetCreationTimeUtc(filepath, timeData);
                        }
                        written = true;
                    }
                }
            }
            catch
            {
                written = false;
            }

            return written;
        }

        internal static bool GetUtcDateTime(string key, out DateTime timeData)
        {
            string payload = null;
            return GetUtcDateTime(key, out timeData, out payload);
        }

        /// <summary>
        /// Returns true when either copy exists. timeData stays MinValue unless both copies are
        /// identical, the file's creation time is not after its last write, the text splits into
        /// exactly two parts on ';', the volume id matches, the ticks parse, and the date is at or
        /// after the file's creation time. payload is set whenever the first part contains one ':',
        /// even if the volume id then mismatches.
        /// </summary>
        internal static bool GetUtcDateTime(string key, out DateTime timeData, out string payload)
        {
            bool found = true;
            DateTime fileDate = DateTime.MaxValue;
            timeData = DateTime.MinValue;
            payload = null;
            string regKey = keyString(key);
            string valueStr = null;
            try
            {
                string regValueStr = null;
                string fileValueStr = null;
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    if (subKey != null)
                    {
                        regValueStr = subKey.GetValue(regKey) as string;
                    }
                }
                string filename = userFilePath(regKey);
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists && fi.CreationTimeUtc <= fi.LastWriteTimeUtc)
                {
                    fileValueStr = parseFileContent(ReadAllText(filename));
                    fileDate = fi.CreationTimeUtc;
                }
                found = (regValueStr != null || fileValueStr != null);
                if (regValueStr == fileValueStr)
                {
                    valueStr = regValueStr;
                }

                if (valueStr != null && valueStr.Length > 0)
                {
                    valueStr = valueStringParse(regKey, valueStr);
                    string ver = getVolumeId();
                    if (valueStr != null && valueStr.Length > ver.Length + 1)
                    {
                        var items = valueStr.Split(';');
                        valueStr = null;
                        if (items.Length == 2)
                        {
                            string[] payloadItem = items[0].Split(':');
                            if (payloadItem.Length == 2)
                            {
                                payload = payloadItem[1];
                                items[0] = payloadItem[0];
                            }
                            if (items[0] == ver)
                            {
                                valueStr = items[1];
                            }
                        }
                    }
                    if (valueStr != null && valueStr.Length > 0)
                    {
                        long ticks = long.MinValue;
                        if (long.TryParse(valueStr, out ticks))
                        {
                            DateTime dt = DateTime.FromBinary(ticks);
                            // fileDate is still MaxValue when the file was absent or skipped, so
                            // no date passes without a valid file.
                            if (dt >= fileDate)
                            {
                                timeData = dt;
                            }
                        }
                    }
                }
            }
            catch
            {
                // On any failure return DateTime.MinValue
                timeData = DateTime.MinValue;
                // A failed read reports a record as present, with timeData left at MinValue, which
                // GetCurrentUtcDateTime rejects.
                found = true;
            }
            return found;
        }

        /// <summary>
        /// A valid stored time not later than the clock is replaced by now, which is returned,
        /// while the file keeps its first-save creation time. Otherwise defaultTime is returned,
        /// unless neither the registry value nor the file exists; then now is saved and returned as
        /// the first use. A stored time ahead of the clock, mismatching copies, or an error while
        /// checking existence all yield defaultTime.
        /// </summary>
        internal static DateTime GetCurrentUtcDateTime(string key, DateTime defaultTime)
        {
            DateTime timeData = DateTime.MinValue;
            DateTime now = DateTime.UtcNow;
            if (GetUtcDateTime(key, out timeData) && timeData <= now && timeData > DateTime.MinValue)
            {
                SaveUtcDateTime(key, now);
                timeData = now;
                return timeData;
            }
            timeData = defaultTime;
            bool regExist = true;
            bool fileExist = true;
            string regKey = keyString(key);
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    regExist = false;
                    if (subKey != null)
                    {
                        var valueStr = subKey.GetValue(regKey) as string;
                        regExist = (valueStr != null && valueStr.Length > 0);
                    }
                }
                string filename = userFilePath(regKey);
                fileExist = File.Exists(filename);
            }
            catch
            {
                regExist = true;
                fileExist = true;
            }
            if (!regExist && !fileExist)
            {
                timeData = now;
                SaveUtcDateTime(key, timeData);
            }
            return timeData;
        }
    }
}
