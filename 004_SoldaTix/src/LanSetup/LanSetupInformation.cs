using BaseWindowSystem;
using System.Windows;
using ValviRia;

namespace SoldaTix.LanSetup
{
    public class LanSetupInformation
    {
        public enum LanSettingParam { DHCP_MODE, REQUEST_DHCP_IP_ADDRESS, FIXED_IP_ADDRESS, SUBNET_MASK, DEFAULT_GATEWAY, TCP, UDP, SNMP_TRAP1_IP, SNMP_TRAP2_IP, SNMP_TRAP1_COMMUNITY, SNMP_TRAP2_COMMUNITY, SNMP_COMMUNITY, ETHERNET_PHYSICAL_LAN_SPEED, LINK_DOWN_TIMEOUT, TCP_IDLE_TIMEOUT, SNMP_TRAP1, SNMP_TRAP2, USERNAME, PASSWORD, CHANGE_ETH_PARM_NOT_RESTART }

        /// <summary>
        /// Parallel is not mapped here, so a parallel printer gets Lan. A null PrinterInfo throws.
        /// </summary>
        public TransferType GetTransferType(PrinterInformation PrinterInfo)
        {
            switch (PrinterInfo.Interface)
            {
                case PrinterInterface.Ethernet:
                    return TransferType.EthernetTcp;
                case PrinterInterface.Serial:
                    return TransferType.SerialAll;
                case PrinterInterface.USB:
                    return TransferType.UsbBulk;
            }
            return TransferType.EthernetTcp;
        }
    }
}
