/*
 * Parses one counter record from a byte buffer at a given offset: two 4-character hexadecimal text
 * fields hold the current and preset values, and the byte at offset + 9 packs the flag bits and
 * the counter kind. Deserialize reports failure by returning false instead of throwing.
 */
namespace Communications {
    public struct CounterData {
        private int Current { set; get; }
        private int Preset { set; get; }
        private bool IsUseSpecifiedCounter { set; get; }
        private bool IsDesignatePreset { set; get; }
        private bool IsChangePreset { set; get; }
        private CounterType Type { set; get; }
        private bool IsCountUp { set; get; }

        private enum CounterType {
            CNT,
            CDP,
            CUD
        }

        public bool Deserialize(byte[] serialData, int offset) {
            try {
                // Bytes offset to offset + 3 are read as UTF-8 hex text, so "00FF" yields 255; the
                // byte at offset + 8 is not read.
                Current = int.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset, 4),
                    System.Globalization.NumberStyles.HexNumber);
                Preset = int.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset + 4, 4),
                    System.Globalization.NumberStyles.HexNumber);

                IsUseSpecifiedCounter = (serialData[offset + 9] & 128) > 0;
                IsDesignatePreset = (serialData[offset + 9] & 64) > 0;
                IsChangePreset = (serialData[offset + 9] & 32) > 0;
                // Bits 3-4 select the kind: byte 0x08 gives 1, so CDP; values 2 and 3 both give
                // CUD.
                switch((serialData[offset + 9] >> 3) & 3) {
                    case 0: { Type = CounterType.CNT; break; }

                    case 1: { Type = CounterType.CDP; break; }

                    default: { Type = CounterType.CUD; break; }
                }

                IsCountUp = (serialData[offset + 9] & 1) > 0;
            }
            catch {
                // A short buffer or non-hex text ends here, and properties assigned before the
                // failing step keep their new values.
                return false;
            }

            return true;
        }
    }
}
