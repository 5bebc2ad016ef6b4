using System;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        public static int Run(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
