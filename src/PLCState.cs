/*
 * Decodes a PLC status reply into run state, protection level and PLC type. For the PLC types
 * accepted by isAdditionalData, it also decodes the force condition, error codes, remote I/O
 * state, programming method and a 4-byte access token. Deserialize reads fixed positions relative
 * to offset and returns false if any read or hex parse throws.
 */
using System;

namespace Communications;

public struct PLCState {
    public RunStopState PLCOperatingStatus { set; get; }
    public bool TimerCounterPresetValueChange { set; get; }
    public UserProgramProtection Protection { set; get; }
    public PLCType PLCType { set; get; }
    public ForceCondition ForceCondition { set; get; }
    public int GeneralErrorCodes { set; get; }
    public int UserProgramExecutionErrorCodes { set; get; }
    public RemoteIOCondition RemoteIoCondition { set; get; }
    public ProgrammingMethod Program { set; get; }
    public byte[] AccessToken { set; get; }
    public enum RunStopState {
        Running,
        Stop,
        USBboot,
        Unknow
    }
    public enum UserProgramProtection {
        /// <summary>
        /// Values are ASCII digit codes, so the raw byte at offset + 2 casts directly: byte 0x32
        /// ('2') becomes ReadProtection.
        /// </summary>
        NoProtection = '0',
        WriteProtection = '1',
        ReadProtection = '2',
        ReadAndWriteProtection = '3',
        ReadProhibit = '4',
        WriteProtectionAndReadProhibit = '5',
    }
    public enum RemoteIOCondition {
        NotConfigured,
        Configured
    }

    public enum ProgrammingMethod {
        Ladder,
        FBD
    }

    public bool Deserialize(byte[] serialData, int offset) {
        try {
            // Only '0', '1' and '2' map to a real state; any other byte gives Unknow.
            if(serialData[offset] == (byte)'0') {
                PLCOperatingStatus = RunStopState.Running;
            }
            else if(serialData[offset] == (byte)'1') {
                PLCOperatingStatus = RunStopState.Stop;
            }
            else if(serialData[offset] == (byte)'2') {
                PLCOperatingStatus = RunStopState.USBboot;
            }
            else {
                PLCOperatingStatus = RunStopState.Unknow;
            }

            TimerCounterPresetValueChange = (serialData[offset + 1] == (byte)'1');
            Protection = (UserProgramProtection)serialData[offset + 2];
            PLCType = (PLCType)serialData[offset + 3];
            // Bytes offset + 12 to offset + 20 are read only for the types listed in
            // isAdditionalData; for other types these properties keep whatever the struct held
            // before.
            if(isAdditionalData(PLCType)) {
                ForceCondition = (ForceCondition)serialData[offset + 12];
                // Four hex characters at offset + 13 to 16, so "001A" gives 26; the user program
                // code that follows uses two characters, offset + 17 to 18.
                GeneralErrorCodes =
                    Int32.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset + 13, 4),
                        System.Globalization.NumberStyles.HexNumber);
                UserProgramExecutionErrorCodes =
                    Int32.Parse(System.Text.Encoding.UTF8.GetString(serialData, offset + 17, 2),
                        System.Globalization.NumberStyles.HexNumber);
                // Any byte other than '0' counts as Configured, and likewise any byte other than
                // '0' at offset + 20 means FBD.
                RemoteIoCondition = (serialData[offset + 19] == '0') ? RemoteIOCondition.NotConfigured : RemoteIOCondition.Configured;
                Program = (serialData[offset + 20] == '0') ? ProgrammingMethod.Ladder : ProgrammingMethod.FBD;
            }


            // Cleared first so that types without additional data report no token rather than one
            // left from an earlier call.
            AccessToken = null;
            if(isAdditionalData(PLCType)) {
                AccessToken = new byte[4];
                Array.Copy(serialData, offset + 21, AccessToken, 0, AccessToken.Length);
            }
        }
        catch {
            return false;
        }

        return true;
    }
    //判斷plcType
    public bool isAdditionalData(PLCType plcType) {
        // Thirteen types qualify: the four NX and N5X models and nine NX_CPU variants.
        if((plcType == PLCType.NX3 ||
            plcType == PLCType.NX2 ||
            plcType == PLCType.NX1 ||
            plcType == PLCType.N5X
        ) ||
           (plcType == PLCType.NX_CPU_512_ECAT ||
            plcType == PLCType.NX_CPU_512_MECT ||
            plcType == PLCType.NX_CPU_512_EIP ||
            plcType == PLCType.NX_CPU_310_ECAT ||
            plcType == PLCType.NX_CPU_310_MECT ||
            plcType == PLCType.NX_CPU_310_EIP ||
            plcType == PLCType.NX_CPU_120_ECAT ||
            plcType == PLCType.NX_CPU_120_MECT ||
            plcType == PLCType.NX_CPU_120_EIP
        )) {
            return true;
        }

        return false;
    }
}
