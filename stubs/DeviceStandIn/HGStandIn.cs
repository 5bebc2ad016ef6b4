using System;

namespace DeviceStandIn
{
    public partial class HGStandIn
    {
        public static int Run(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
