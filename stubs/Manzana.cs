// Stand-in for the Manzana library, which reaches an iPhone over USB. The phone, a device, is played by
// the folder of this machine named by the environment variable IPHONE_ROOT: phone paths map below it.
using System;
using System.IO;

namespace Manzana
{
    public class iPhone
    {
        public enum FileTypes
        {
            DATA,
            DIRECTORY,
            DISPATCH_FILE,
            INVALID,
            LINK,
            MODULE,
            NOT_FOUND,
            UNIXEXEC
        }

        public bool IsConnected
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("IPHONE_ROOT");
                return !string.IsNullOrEmpty(root) && Directory.Exists(root);
            }
        }

        internal string LocalPath(string path)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("IPHONE_ROOT"), path.TrimStart('/'));
        }

        /// <summary>
        /// The names in a phone folder, "." and ".." first as the phone lists them; none for a
        /// missing folder.
        /// </summary>
        public string[] GetFiles(string path)
        {
            string localPath = LocalPath(path);
            if (!Directory.Exists(localPath))
            {
                return new string[0];
            }
            string[] entries = Directory.GetFileSystemEntries(localPath);
            string[] names = new string[entries.Length + 2];
            names[0] = ".";
            names[1] = "..";
            for (int i = 0; i < entries.Length; i++)
            {
                names[i + 2] = Path.GetFileName(entries[i]);
            }
            Array.Sort(names, 2, entries.Length, StringComparer.Ordinal);
            return names;
        }

        public bool Exists(string path)
        {
            string localPath = LocalPath(path);
            return File.Exists(localPath) || Directory.Exists(localPath);
        }

        public void GetFileInfoDetails(string path, out int size, out FileTypes type)
        {
            string localPath = LocalPath(path);
            FileInfo info = new FileInfo(localPath);
            size = 0;
            if (info.LinkTarget != null)
            {
                type = FileTypes.LINK;
            }
            else if (Directory.Exists(localPath))
            {
                type = FileTypes.DIRECTORY;
            }
            else if (info.Exists)
            {
                type = FileTypes.DATA;
                size = (int)info.Length;
            }
            else
            {
                type = FileTypes.NOT_FOUND;
            }
        }
    }

    public static class iPhoneFile
    {
        public static Stream OpenRead(iPhone phone, string path)
        {
            return File.OpenRead(phone.LocalPath(path));
        }
    }
}
