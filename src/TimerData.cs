/*
 * Parses one timer record from a byte buffer at a given offset, using the same layout as the
 * counter record: hex current and preset values, then flag bits and a timer kind in the byte at
 * offset + 9. Deserialize returns false rather than throwing on a short buffer or bad hex.
 */
namespace Communications {
    public struct TimerData {
        private int Current { set; get; }
        private int Preset { set; get; }
        private bool IsUseSpecifiedCounter { set; get; }
        private bool IsDesignatePreset { set; get; }
        private bool IsChangePreset { set; get; }
        private TimerType Type { set; get; }
        private bool IsTimerUp { set; get; }

        private enum TimerType {
            TMS,
            TIM,
            TMH,
            TML
        }

        public bool Deserialize(byte[] serialData, int offset) {
            try {
                Current = int.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset, 4),
                    System.Globalization.NumberStyles.HexNumber);
                Preset = int.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset + 4, 4),
                    System.Globalization.NumberStyles.HexNumber);

                IsUseSpecifiedCounter = (serialData[offset + 9] & 128) > 0;
                IsDesignatePreset = (serialData[offset + 9] & 64) > 0;
                IsChangePreset = (serialData[offset + 9] & 32) > 0;
                // Bits 3-4 choose among four kinds: byte 0x19 gives (0x19 >> 3) & 3 = 3, so TML,
                // and its set bit 0 makes IsTimerUp true.
                switch((serialData[offset + 9] >> 3) & 3) {
                    case 0: { Type = TimerType.TMS; break; }

                    case 1: { Type = TimerType.TIM; break; }

                    case 2: { Type = TimerType.TMH; break; }

                    default: { Type = TimerType.TML; break; }
                }

                IsTimerUp = (serialData[offset + 9] & 1) > 0;
            }
            catch {
                return false;
            }

            return true;
        }
    }
}
