// Stands in for the firmware update of an IDEC PLC (its system software, its PIC, its expansion and HMI modules): it
// gathers the images it is sent (WN), keeps them and takes their versions. It is not the PLC. The image format is the
// maker's and is not known here: an image's version is its first two bytes, a version word like D8029, high byte first.
using System;
using System.Collections.Generic;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        /// <summary>
        /// Images taken, by target: "C00" system software, "P00" PIC, "Enn" expansion module in slot nn, "H00" HMI module.
        /// </summary>
        public readonly Dictionary<string, byte[]> Firmware = new Dictionary<string, byte[]>();

        private readonly List<byte> firmwareImage = new List<byte>();

        /// <summary>
        /// WN: target (3), force ('0'/'1'), image size and block offset (8 hex each), block (2 hex a byte). The whole image
        /// sets the version word of its target: D8029, D8283, D8471+2*nn or D8121. NG 06 for a target that is not there
        /// (a module needs its ID word, the word before) or for an image not newer than that word without force; NG 03 for
        /// the system software or the PIC while running.
        /// </summary>
        private byte[] WriteFirmware(string data)
        {
            string target = data.Substring(0, 3);
            int slot = int.Parse(target.Substring(1));
            int register = target switch { "C00" => 8029, "P00" => 8283, "H00" => 8121, _ => target[0] == 'E' && slot < 64 ? 8471 + 2 * slot : 0 };
            if (register == 0 || ("EH".Contains(target[0]) && D[register - 1] == 0))
            {
                return Ng("06");
            }
            if (Running && "CP".Contains(target[0]))
            {
                return Ng("03");
            }
            int offset = Convert.ToInt32(data.Substring(12, 8), 16);
            firmwareImage.RemoveRange(offset, firmwareImage.Count - offset);
            firmwareImage.AddRange(Convert.FromHexString(data.Substring(20)));
            if (firmwareImage.Count < Convert.ToInt32(data.Substring(4, 8), 16))
            {
                return Ack("");
            }
            ushort version = (ushort)((firmwareImage[0] << 8) | firmwareImage[1]);
            if (data[3] != '1' && Rank(version) <= Rank(D[register]))
            {
                return Ng("06");
            }
            Firmware[target] = firmwareImage.ToArray();
            D[register] = version;
            return Ack("");
        }

        /// <summary>
        /// Order of version words: the version digits (low 12 bits), then the revision (bits 12-15).
        /// </summary>
        private static int Rank(ushort word)
        {
            return ((word & 0x0FFF) << 4) | (word >> 12);
        }
    }
}
