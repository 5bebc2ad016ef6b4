/*
 * Declares the two-way byte conversion contract for packets, with an optional serial mode.
 */
using System.Collections.Generic;

namespace Communications.HGxGPassThrough
{
    internal interface IPacket
    {
        List<byte> Decode(List<byte> data, bool isSerial = false);
        List<byte> Encode(List<byte> data, bool isSerial = false);
    }
}
