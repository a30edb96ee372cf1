using System;
using System.Timers;
using System.Windows;
using SoldaTix;
using System.Linq;

namespace SoldaTix.LanSetup.Printer
{
    /// <summary>
    /// Printer limitation of Vegas
    /// </summary>
    public class VegasLimitation
    {
        /// <summary>
        /// Is supported Printer Command
        /// </summary>
        /// <param name="LanSetParam">Set Item</param>
        /// <returns></returns>
        public Boolean IsSupport(LanSetupInformation.LanSettingParam LanSetParam)
        {
            // Every LAN setting item is accepted here, even USERNAME and PASSWORD, which
            // GetSettingParameterCmd below leaves unhandled.
            Boolean IsSupportedPrinter = true;
            return IsSupportedPrinter;
        }

        /// <summary>
        /// Retrieve the Printer Parameter from Setting Item
        /// </summary>
        /// <param name="LanSetParam">Set Item</param>
        /// <param name="BaseCmd">Command</param>
        /// <param name="Index">index</param>
        /// <param name="IsGetCmdType">Requested command type</param>
        public void GetSettingParameterCmd(LanSetupInformation.LanSettingParam LanSetParam, ref byte[] BaseCmd, ref int Index, Boolean IsGetCmdType)
        {
            // BaseCmd must already hold at least four bytes; Index is left at the last header byte
            // written. Unlike the other models, USERNAME and PASSWORD fall to default here, so no
            // header is written for them.
            switch (LanSetParam)
            {
                case LanSetupInformation.LanSettingParam.CHANGE_ETH_PARM_NOT_RESTART:
                    //None
                    break;
                case LanSetupInformation.LanSettingParam.REQUEST_DHCP_IP_ADDRESS:
                case LanSetupInformation.LanSettingParam.FIXED_IP_ADDRESS:
                case LanSetupInformation.LanSettingParam.SUBNET_MASK:
                case LanSetupInformation.LanSettingParam.DEFAULT_GATEWAY:
                case LanSetupInformation.LanSettingParam.TCP:
                case LanSetupInformation.LanSettingParam.UDP:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1_IP:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2_IP:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1_COMMUNITY:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2_COMMUNITY:
                case LanSetupInformation.LanSettingParam.SNMP_COMMUNITY:
                    // Network address, port and SNMP items share the four-byte header GS I @ n,
                    // where n is the item code from GetCmd.
                    BaseCmd[0] = 0x1D; //GS
                    BaseCmd[1] = 0x49; //I
                    BaseCmd[2] = 0x40; //@
                    BaseCmd[3] = GetCmd(LanSetParam, IsGetCmdType);
                    Index = 3;
                    break;
                case LanSetupInformation.LanSettingParam.DHCP_MODE:
                case LanSetupInformation.LanSettingParam.ETHERNET_PHYSICAL_LAN_SPEED:
                case LanSetupInformation.LanSettingParam.LINK_DOWN_TIMEOUT:
                case LanSetupInformation.LanSettingParam.TCP_IDLE_TIMEOUT:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1:
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2:
                    // These items use a three-byte header: US, then DC2 when reading or '6' when
                    // writing, then the item code.
                    BaseCmd[0] = 0x1F; //US
                    if (IsGetCmdType)
                    {
                        BaseCmd[1] = 0x12; //DC2
                    }
                    else
                    {
                        BaseCmd[1] = 0x36; //6
                    }
                    BaseCmd[2] = GetCmd(LanSetParam, IsGetCmdType);
                    Index = 2;
                    break;
                default:
                    //None
                    break;
            }
        }
        /// <summary>
        /// Retrieve the Printer Parameter from LAN configuration item
        /// </summary>
        /// <param name="LanSetParam">Enum of LAN setup item</param>
        /// <returns></returns>
        public byte GetCmd(LanSetupInformation.LanSettingParam LanSetParam, Boolean IsGetCmdType)
        {
            switch (LanSetParam)
            {
                case LanSetupInformation.LanSettingParam.FIXED_IP_ADDRESS:
                    if (IsGetCmdType)
                        //0xF7
                        return 247;
                    else
                        //0xF4
                        return 244;
                case LanSetupInformation.LanSettingParam.REQUEST_DHCP_IP_ADDRESS:
                    if (IsGetCmdType)
                        //0x63
                        return 99;
                    else
                        //0x60
                        return 96;
                case LanSetupInformation.LanSettingParam.SUBNET_MASK:
                        if (IsGetCmdType)
                            //0xFB
                            return 251;
                    else
                            //0xF8
                            return 248;
                case LanSetupInformation.LanSettingParam.DEFAULT_GATEWAY:
                    if (IsGetCmdType)
                        //0xFF
                        return 255;
                    else
                        //0xFC
                        return 252;
                case LanSetupInformation.LanSettingParam.TCP:
                    if (IsGetCmdType)
                        //0x67
                        return 103;
                    else
                        //0x64
                        return 100;
                case LanSetupInformation.LanSettingParam.UDP:
                    if (IsGetCmdType)
                        //0x6B
                        return 107;
                    else
                        //0x68
                        return 104;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1_IP:
                    if (IsGetCmdType)
                        //0x7B
                        return 123;
                    else
                        //0x78
                        return 120;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1_COMMUNITY:
                    if (IsGetCmdType)
                        //0x73
                        return 115;
                    else
                        //0x70
                        return 112;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2_IP:
                    if (IsGetCmdType)
                        //0x7F
                        return 127;
                    else
                        //0x7C
                        return 124;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2_COMMUNITY:
                    if (IsGetCmdType)
                        //0x77
                        return 119;
                    else
                        //0x74
                        return 116;
                case LanSetupInformation.LanSettingParam.SNMP_COMMUNITY:
                    if (IsGetCmdType)
                        //0x6F
                        return 111;
                    else
                        //0x6C
                        return 108;
                case LanSetupInformation.LanSettingParam.DHCP_MODE:
                    //0x81
                    return 129;
                case LanSetupInformation.LanSettingParam.ETHERNET_PHYSICAL_LAN_SPEED:
                    //0x87
                    return 135;
                case LanSetupInformation.LanSettingParam.LINK_DOWN_TIMEOUT:
                    //0x88
                    return 136;
                case LanSetupInformation.LanSettingParam.TCP_IDLE_TIMEOUT:
                    //0x89
                    return 137;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP1:
                    //0x8A
                    return 138;
                case LanSetupInformation.LanSettingParam.SNMP_TRAP2:
                    //0x8B
                    return 139;
                // USERNAME and PASSWORD have no code for this model and land here with zero.
                default:
                    //None. Not support
                    return 0x00;
            }
        }
    }
}
