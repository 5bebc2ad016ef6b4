// Stands in for the SD card of an IDEC PLC (FC6A and others) on the maintenance protocol's storage commands
// "F" + type: its card is a folder on this machine, and the commands list, read, write, delete, make, rename
// and format in it for real. It is not the card.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        private string sdCard;
        private readonly List<string> temporaryFolders = new List<string>();

        /// <summary>
        /// Folder that holds the card's files: a fresh temporary folder unless set.
        /// </summary>
        public string SDCard
        {
            get { return sdCard ??= TemporaryFolder("sdcard"); }
            set { sdCard = value; }
        }

        /// <summary>
        /// Card inserted: bit 1 of D8031, as the PLC shows it.
        /// </summary>
        public bool SDCardInserted
        {
            get { return (D[8031] & 0x0002) != 0; }
            set { D[8031] = (ushort)(value ? D[8031] | 0x0002 : D[8031] & ~0x0002); }
        }

        public bool SDCardWriteProtected { get; set; }

        /// <summary>
        /// F + type, data: drive (2 hex, FF = the card, any other the web-page area of PLCStandIn.Web.cs), then per type
        /// (paths in UTF-8, "/" the drive's root):
        /// R path; U offset8 count4 path; u offset8 count4 bytes(2 hex each) path; D path; M path; C path NUL new name; F.
        /// Reply: result (2 hex, as ResultCodeMemCard: 00 done, 05 no card, 10 write-protected, 11 not found,
        /// 14 folder not empty, 15 already there), payload length (4 hex), payload. R gives the entries, each '0' (file)
        /// or '1' (folder) and the name, joined by '/'; U gives the file size (8 hex) and the bytes read.
        /// F empties the card and sets D8253 (FC6A) or D8195 to 0x40, or to 0x41 when no card is inserted.
        /// </summary>
        private byte[] Storage(char type, string data)
        {
            bool isCard = data.Substring(0, 2) == "FF";
            if (isCard && !SDCardInserted && type != 'F')
            {
                return StorageReply(0x05);
            }
            if (isCard && SDCardInserted && SDCardWriteProtected && type != 'R' && type != 'U')
            {
                return StorageReply(0x10);
            }
            data = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(data.Substring(2)));
            int offset = 0, count = 0;
            if (type == 'U' || type == 'u')
            {
                offset = Convert.ToInt32(data.Substring(0, 8), 16);
                count = Convert.ToInt32(data.Substring(8, 4), 16);
            }
            string[] names = data.Substring(type == 'U' ? 12 : type == 'u' ? 12 + count * 2 : 0).Split('\0');
            string root = isCard ? SDCard : WebPages;
            string path = Path.Combine(root, names[0].TrimStart('/'));
            switch (type)
            {
                case 'R':
                    if (!Directory.Exists(path))
                    {
                        return StorageReply(0x11);
                    }
                    return StorageReply(0, string.Join("/", new[] { "1.", "1.." }.Concat(new DirectoryInfo(path).GetFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal).Select(e => (e is DirectoryInfo ? "1" : "0") + e.Name))));
                case 'U':
                    if (!File.Exists(path))
                    {
                        return StorageReply(0x11);
                    }
                    byte[] file = File.ReadAllBytes(path);
                    return StorageReply(0, file.Length.ToString("X8") + Convert.ToHexString(file, offset, Math.Min(count, file.Length - offset)));
                case 'u':
                    if (!Directory.Exists(Path.GetDirectoryName(path)) || Directory.Exists(path))
                    {
                        return StorageReply(0x11);
                    }
                    using (FileStream stream = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.Open))
                    {
                        stream.Position = offset;
                        stream.Write(Convert.FromHexString(data.Substring(12, count * 2)));
                    }
                    return StorageReply(0);
                case 'D':
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    else if (!Directory.Exists(path))
                    {
                        return StorageReply(0x11);
                    }
                    else if (Directory.EnumerateFileSystemEntries(path).Any())
                    {
                        return StorageReply(0x14);
                    }
                    else
                    {
                        Directory.Delete(path);
                    }
                    return StorageReply(0);
                case 'M':
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        return StorageReply(0x15);
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        return StorageReply(0x11);
                    }
                    Directory.CreateDirectory(path);
                    return StorageReply(0);
                case 'C':
                    string newPath = Path.Combine(Path.GetDirectoryName(path), names[1]);
                    if (File.Exists(newPath) || Directory.Exists(newPath))
                    {
                        return StorageReply(0x15);
                    }
                    if (Directory.Exists(path))
                    {
                        Directory.Move(path, newPath);
                    }
                    else if (File.Exists(path))
                    {
                        File.Move(path, newPath);
                    }
                    else
                    {
                        return StorageReply(0x11);
                    }
                    return StorageReply(0);
                default: // 'F', format
                    if (SDCardInserted)
                    {
                        foreach (FileSystemInfo entry in new DirectoryInfo(root).GetFileSystemInfos())
                        {
                            if (entry is DirectoryInfo folder)
                            {
                                folder.Delete(true);
                            }
                            else
                            {
                                entry.Delete();
                            }
                        }
                    }
                    D[0x67 <= PLCType && PLCType <= 0x71 ? 8253 : 8195] = (ushort)(SDCardInserted ? 0x40 : 0x41);
                    return StorageReply(0);
            }
        }

        private byte[] StorageReply(int result, string payload = "")
        {
            payload = Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(payload));
            return Ack(result.ToString("X2") + payload.Length.ToString("X4") + payload);
        }

        /// <summary>
        /// A fresh temporary folder, deleted by Dispose.
        /// </summary>
        private string TemporaryFolder(string prefix)
        {
            temporaryFolders.Add(Directory.CreateTempSubdirectory(prefix).FullName);
            return temporaryFolders[^1];
        }

        /// <summary>
        /// Deletes the folders that the stand-in made.
        /// </summary>
        private void DeleteTemporaryFolders()
        {
            temporaryFolders.ForEach(folder => Directory.Delete(folder, true));
        }
    }
}
