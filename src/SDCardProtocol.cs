using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Communications
{
    /// <summary>
    /// File access to the PLC's SD card. Each call is one or more maintenance-protocol requests "F" + type + data, where the
    /// data starts with the drive (2 hex, FF = the SD card) and carries paths in UTF-8. The reply data is a result code
    /// (2 hex, ResultCodeMemCard), the payload length (4 hex) and the payload. The same requests with another drive reach
    /// the PLC's web-page area (PLCProtocol.ReadHTMLData, WriteHTMLData).
    /// </summary>
    internal class SDCardProtocol : ExternalStorageProtocol
    {
        /// <summary>
        /// Bytes of file data one download request carries.
        /// </summary>
        public int DownloadBytesPerRequest { get; set; } = 128;

        /// <summary>
        /// Drive of the requests other than the listing: -1 (FF) the SD card.
        /// </summary>
        public int Drive { get; set; } = -1;

        /// <summary>
        /// FR: the payload is the folder's entries, each the FileFolderType character ('0' file, '1' folder) and the name,
        /// joined by '/'.
        /// </summary>
        public override ResultCode GetFolderAndFileList(string path, out FileFolderInfo[] list, int targetDrive = -1)
        {
            list = null;
            ResultCode result = Request('R', targetDrive, path, out string payload);
            if (result == ResultCode.Success)
            {
                list = payload.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(entry => new FileFolderInfo((FileFolderType)entry[0], entry.Substring(1))).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Fu: offset (8 hex), byte count (4 hex), the bytes (2 hex each), path. Offset 0 makes the file anew.
        /// </summary>
        public override ResultCode DownloadDataFile(string pcSrcPath, string plcDstPath, Action<int> progress)
        {
            byte[] file;
            try
            {
                file = File.ReadAllBytes(pcSrcPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ResultCode.FileError;
            }

            int offset = 0;
            do
            {
                if (IsCancel)
                {
                    return ResultCode.Cancel;
                }
                int count = Math.Min(DownloadBytesPerRequest, file.Length - offset);
                ResultCode result = Request('u', Drive, offset.ToString("X8") + count.ToString("X4") + Convert.ToHexString(file, offset, count) + plcDstPath, out _);
                if (result != ResultCode.Success)
                {
                    return result;
                }
                offset += count;
                progress?.Invoke(file.Length == 0 ? 100 : (int)(offset * 100L / file.Length));
            } while (offset < file.Length);
            return ResultCode.Success;
        }

        /// <summary>
        /// FU: offset (8 hex), byte count (4 hex), path; the payload is the file size (8 hex) and up to that many bytes from
        /// the offset (2 hex each). isEnableDLPacketChange only says that maxBytesPerDlUnit is more than the usual 128.
        /// </summary>
        public override ResultCode UploadDataFile(string plcSrcPath, string pcDstPath, int maxBytesPerDlUnit, bool isEnableDLPacketChange, Action<int> progress)
        {
            List<byte> file = new List<byte>();
            int size;
            do
            {
                if (IsCancel)
                {
                    return ResultCode.Cancel;
                }
                ResultCode result = Request('U', Drive, file.Count.ToString("X8") + maxBytesPerDlUnit.ToString("X4") + plcSrcPath, out string payload);
                if (result != ResultCode.Success)
                {
                    return result;
                }
                size = Convert.ToInt32(payload.Substring(0, 8), 16);
                file.AddRange(Convert.FromHexString(payload.Substring(8)));
                progress?.Invoke(size == 0 ? 100 : (int)(file.Count * 100L / size));
            } while (file.Count < size);

            try
            {
                File.WriteAllBytes(pcDstPath, file.ToArray());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ResultCode.FileError;
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// FD: path of a file or of an empty folder.
        /// </summary>
        public override ResultCode DeleteDataFile(string path, Action progress)
        {
            ResultCode result = Request('D', Drive, path, out _);
            if (result == ResultCode.Success)
            {
                progress?.Invoke();
            }
            return result;
        }

        /// <summary>
        /// FM: path of the new folder.
        /// </summary>
        public override ResultCode MakeFolder(string path)
        {
            return Request('M', Drive, path, out _);
        }

        /// <summary>
        /// FC: path, NUL, new name.
        /// </summary>
        public override ResultCode RenameDataFileOrFolder(string beforePath, string afterName)
        {
            return Request('C', Drive, beforePath + "\0" + afterName, out _);
        }

        /// <summary>
        /// FF: no data. The PLC then formats the card and sets the end in its status register.
        /// </summary>
        public override ResultCode Format()
        {
            return Request('F', Drive, "", out _);
        }

        /// <summary>
        /// Sends "F" + type with the drive and data, and reads the reply. A card that the PLC reports write-protected
        /// gives WriteProtected; no card, no such path or any other refusal gives NoStorageNoPath.
        /// </summary>
        private ResultCode Request(char type, int targetDrive, string data, out string payload)
        {
            payload = null;
            string request = (targetDrive & 0xFF).ToString("X2") + data;
            ResultCode result = PLCProtocol.Request(Connection, DeviceNo, 0, 'F', type, Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(request)), 6, head => Convert.ToInt32(Encoding.ASCII.GetString(head, 6, 4), 16), out byte[] receive);
            if (result != ResultCode.Success)
            {
                return result;
            }
            payload = Encoding.UTF8.GetString(receive, 10, receive.Length - 13);
            switch ((ResultCodeMemCard)Convert.ToInt32(Encoding.ASCII.GetString(receive, 4, 2), 16))
            {
                case ResultCodeMemCard.NoError:
                    return ResultCode.Success;
                case ResultCodeMemCard.DeviceAccessError:
                    return ResultCode.WriteProtected;
                default:
                    return ResultCode.NoStorageNoPath;
            }
        }
    }
}
