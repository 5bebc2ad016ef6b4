namespace Communications
{
    /// <summary>
    /// IP address and MAC address of a PLC found on the network.
    /// </summary>
    public class IpSearchProtocolData
    {
        public string IPAdress { get; set; }
        public string MacAddress { get; set; }
    }
}
