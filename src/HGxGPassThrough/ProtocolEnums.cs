namespace Communications.HGxGPassThrough
{
    internal class ProtocolEnums
    {
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
    }
}
