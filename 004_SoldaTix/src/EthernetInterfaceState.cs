using System;

namespace SoldaTix
{
    public class EthernetInterfaceState
    {
        public EthernetInterfaceState()
        {
        }

        public string CurrentStaticIpAddress { get; set; }
        public string NewStaticIpAddress { get; set; }

        public string DHCP_IP_ADDRESS { get; set; }

        public Boolean CurrentDHCP_state { get; set; }
        public Boolean NewDHCP_state { get; set; }

        public Boolean IsHaveDHCP_IP_ADDRESS { get; set; }

        public Boolean IsDhcpStatusChanged()
        {
            if (CurrentDHCP_state != NewDHCP_state)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison. Two nulls count as equal, while null and an empty
        /// string count as changed.
        /// </summary>
        public Boolean IsStaticIpAddressChanged()
        {
            if (String.Compare(CurrentStaticIpAddress, NewStaticIpAddress, false) != 0)
            {
                return true;
            }
            return false;    
        }
    }
}
