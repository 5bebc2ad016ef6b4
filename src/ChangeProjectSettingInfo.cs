/*
 * Immutable set of network settings (IP address, subnet mask, default gateway, port number) each
 * paired with a flag saying whether it should be changed, plus a setting-type string. All values
 * are fixed by the constructor, and private setters keep outside code from altering them.
 */
namespace Communications
{
    public class ChangeProjectSettingInfo
    {
        /// <summary>
        /// Each value follows its flag, and strings are stored as given with no parsing or format
        /// check, so any text, including null, is accepted.
        /// </summary>
        public ChangeProjectSettingInfo(bool isChangeIP, string ipAddress, bool isChangeSubnetMask, string subnetMask,bool isChangeDefaultGateway, string defaultGateway, bool isChangePotrtNo, int portNo, string ipSettingType)
        {
            IsChangeIP = isChangeIP;
            IpAddress = ipAddress;
            
            IsChangeSubnetMask = isChangeSubnetMask;
            SubnetMask = subnetMask;
            IsChangeDefaultGateway = isChangeDefaultGateway;
            DefaultGateway = defaultGateway;
            IsChangePotrtNo = isChangePotrtNo;
            PortNo = portNo;
            IPSettingType = ipSettingType;



        }
        public bool IsChangeIP { get; private set; }
        public string IpAddress { get; private set; }

        public bool IsChangeSubnetMask { get; private set; }
        public string SubnetMask { get; private set; }
        public bool IsChangeDefaultGateway { get; private set; }
        public string DefaultGateway { get; private set; }

        public bool IsChangePotrtNo { get; private set; }
        public int PortNo { get; private set; }

        /// <summary>
        /// Unlike the other values, this has no change flag and is always carried.
        /// </summary>
        public string IPSettingType { get; private set; }
    }
}
