using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using System;
using System.Collections.Generic;
using System.Text;
using SoldaTix.LanSetup.Printer;

namespace SoldaTix.LanSetup
{
    public class Limitation
    {
        bool mIsSnmpTrap1Disabled = false;
        bool mIsSnmpTrap2Disabled = false;
        string mGetAddress { get; set; }
        string mSetAddress { get; set; }

        int mTotalResponse { get; set; }
        int mConvertReceivedDataType { get; set; }
        bool mNeedToAddNull { get; set; }
        VegasLimitation mVegasLimitation = new VegasLimitation();
        ClaraLimitation mClaraLimitation = new ClaraLimitation();
        AmyLimitation mAmyLimitation = new AmyLimitation();
        public Limitation()
        {
        }

        /// <summary>
        /// Data is hex text with two characters per byte. It is left-padded with "30" (ASCII '0')
        /// until it holds MaxData bytes, so MaxData 5 and "3830" become "3030303830". Data already
        /// at or over MaxData bytes is returned unchanged.
        /// </summary>
        private string AutoZeroPadding(int MaxData, string Data) {
            if (Data.Length / 2 < MaxData) {
                string TempData = "";
                for (int i = 0; i < MaxData - Data.Length / 2;i++ ) {
                    TempData += "30";
                }
                Data = TempData + Data;
            }
            return Data;
        }
        /// <summary>
        /// Chooses the ConvertReceivedData format: 1 is a 16-character value, 2 a 5-digit number, 3
        /// a dotted address and 4 null-terminated text.
        /// </summary>
        private int GetConvertReceivedDataType(string GetSetCommand) {
            switch (GetSetCommand.ToLower()) {
                case "7370":
                case "7774":
                case "6f6c":
                    return 1;
                case "6764":
                case "6b68":
                    return 2;
                case "6360":
                case "f7f4":
                case "fbf8":
                case "fffc":
                case "7b78":
                case "7f7c":
                    return 3;
                case "e7e4":
                    return 4;
                default:
                    mConvertReceivedDataType = 0;
                    return 0;
            }
            
        }
        /// <summary>
        /// The trap commands follow the flags set by CheckDisabledList; both start as enabled.
        /// "e7e4" and "00e8" are reported disabled only when the first selected printer uses the
        /// LAN interface.
        /// </summary>
        public bool IsSettingEnabled(string Address,BaseWindow BaseWindowParam)
        {
            switch (Address.ToLower())
            {
                case "7b78":
                case "7370":
                    return !mIsSnmpTrap1Disabled;
                case "7f7c":
                case "7774":
                    return mIsSnmpTrap2Disabled == false;
                case "e7e4":
                case "00e8":
                    List<PrinterInformation> SelectedPrinter = BaseWindowParam.GetSelectedPrinterList();
                    if (SelectedPrinter.Count > 0 && SelectedPrinter[0].Interface == PrinterInterface.Ethernet)
                    { 
                        return false;
                    }
                    break;
            }

            return true;

        }
        /// <summary>
        /// The value "00", in any letter case, disables the matching trap; any other value enables
        /// it again. Unknown addresses leave both flags as they are.
        /// </summary>
        public void CheckDisabledList(string Address, string Value)
        {
            switch (Address.ToLower())
            {
                case "8a":
                    if (string.Compare(Value, "00", true) == 0)
                    {
                        mIsSnmpTrap1Disabled = true;
                    }
                    else 
                    {
                        mIsSnmpTrap1Disabled = false;
                    }

                    break;
                case "8b":
                    if (string.Compare(Value, "00", true) == 0)
                    {
                        mIsSnmpTrap2Disabled = true;
                    }
                    else
                    {
                        mIsSnmpTrap2Disabled = false;
                    }
                    break;

            }
        }

        public string AutoZeroPadding(string GetSetCommand, string Data)
        {
            switch (GetSetCommand.ToLower())
            {
                case "7370":
                case "7774":
                case "6f6c":
                    Data = AutoZeroPadding(16, Data);
                    break;
                case "6764":
                case "6b68":
                    Data = AutoZeroPadding(5, Data);
                    break;
                case "6360":
                case "f7f4":
                case "fbf8":
                case "fffc":
                case "7b78":
                case "7f7c":
                    string IpAddr="";
                    // Each "2E" (ASCII '.') becomes a real dot, so the address can be split into
                    // its four blocks.
                    IpAddr = Data.Replace("2E", ".");

                    // Strings of up to 27 characters (four blocks of at most three bytes and three
                    // dots) are rebuilt with every block padded to three bytes. For example,
                    // "31302E302E302E31" becomes "3031302E3030302E3030302E303031".
                    if (IpAddr.Length <= 27) {
                        string[] SplitIp = IpAddr.Split('.');
                        IpAddr = "";
                        foreach (string Block in SplitIp) {
                            IpAddr += AutoZeroPadding(3, Block) + "2E";
                        }
                    }
                    // Drops the last two characters, which after the loop is the trailing "2E".
                    IpAddr = IpAddr.Substring(0, IpAddr.Length - 2);
                    return IpAddr;
            }
            return Data;
        }
        /// <summary>
        /// Gives "00" only after GetHeaderCommand has accepted a known command, and "" otherwise.
        /// </summary>
        public string GetAdditionalData() {
            if (mNeedToAddNull) {
                return "00";
            }
            else {
                return "";
            }
        }
        /// <summary>
        /// Decodes a reply using the type chosen by the last GetHeaderCommand call. The first byte
        /// is always skipped, and an unset or unknown type gives "". Types 1 and 3 overwrite null
        /// bytes in the caller's array with 0x30.
        /// </summary>
        public string ConvertReceivedData(byte[] Data) {
            if (mConvertReceivedDataType == 1) {
                for (int i = 0; i < Data.Length;i++ ) {
                    if (Data[i] == 0x00) {
                        Data[i] = 0x30;
                    } 
                }
                // Sixteen characters after the first byte, with nulls already turned into '0'.
                return System.Text.ASCIIEncoding.ASCII.GetString(Data).Substring(1,16);
            }
            else if(mConvertReceivedDataType == 2){
                // Five digits after the first byte, with leading zeros removed, so "09100" gives
                // "9100" and "00000" gives "".
                return System.Text.ASCIIEncoding.ASCII.GetString(Data).Substring(1,5).TrimStart('0');
            }
            else if (mConvertReceivedDataType == 3)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    if (Data[i] == 0x00)
                    {
                        Data[i] = 0x30;
                    }
                }
                string[] DataIp = System.Text.ASCIIEncoding.ASCII.GetString(Data).Substring(1, 15).Split('.');
                string Block="";
                string Ipaddr="";
                foreach (string Part in DataIp) { 
                    Block = Part.TrimStart('0');
                    if (string.Compare(Block, "", true) == 0) {Block = "0";}
                    Ipaddr += Block + ".";
                }
                Ipaddr = Ipaddr.Substring(0, Ipaddr.Length - 1);
                return Ipaddr;
            }
            else if (mConvertReceivedDataType == 4)
            {
                string RetData;
                int I=0;
                for (I = 0; I < Data.Length; I++)
                {
                    if (Data[I] == 0x00)
                    {
                        I -= 1;
                        break;
                    
                    }
                }
                // With no null byte, or a null in the first position, Substring runs out of range
                // and the result is "".
                try
                {
                    RetData = System.Text.ASCIIEncoding.ASCII.GetString(Data).Substring(1, I);
                }
                catch (Exception)
                {
                    RetData = "";
                }
                return RetData;
            }
            return "";

        }
        public int GetTotalResponse() 
        {
            return mTotalResponse;
        }
        public string GetSetAddress()
        {
            return mSetAddress;
        }
        public string GetGetAddress()
        {
            return mGetAddress;
        }
        /// <summary>
        /// Must run before GetTotalResponse, GetGetAddress, GetSetAddress, GetAdditionalData and
        /// ConvertReceivedData, because it sets the state they read. The first two characters of
        /// GetSetCommand are the get address and the last two the set address, so "7370" gives get
        /// "73" and set "70".
        /// </summary>
        public string GetHeaderCommand(string GetSetCommand)
        {
            string Header = "1D4940";
            switch (GetSetCommand.ToLower())
            { 
                case "7370":
                case "7774":
                case "6f6c":
                case "fffc":
                case "7b78":
                case "7f7c":
                case "fbf8":
                case "f7f4":
                case "6764":
                case "6b68":
                case "6360":
                case "e7e4":
                case "00e8":
                    mGetAddress = GetSetCommand.Substring(0, 2);
                    mSetAddress = GetSetCommand.Substring(2, 2);
                    // 17 bytes is the default reply length; serial-style commands expect 19, port
                    // commands 7 and "e7e4" 18.
                    mTotalResponse = 17;
                    switch (GetSetCommand.ToLower())
                    {
                        case "6f6c":
                        case "7370":
                        case "7774":
                            mTotalResponse = 19;
                            break;
                        case "6764":
                        case "6b68":
                            mTotalResponse = 7;
                            break;
                        case "e7e4":
                            mTotalResponse = 18;
                            break;
                    }
                    mConvertReceivedDataType = GetConvertReceivedDataType(GetSetCommand);
                    mNeedToAddNull = true;
                    // Only "e7e4" and "00e8" use the alternative header; every other listed
                    // command keeps "1D4940".
                    if (string.Compare(GetSetCommand.ToLower(), "e7e4", true) == 0 || string.Compare(GetSetCommand.ToLower(), "00e8", true)==0)
                    {
                        Header = "1D493F";
                    }
                    
                    return Header;
            
            }
            // An unlisted command clears all state, so a later ConvertReceivedData returns "" and
            // no trailing "00" is added.
            mGetAddress = "";
            mSetAddress = "";
            mConvertReceivedDataType = 0;
            mTotalResponse = 0;
            mNeedToAddNull = false;
            return "";
        }

        /// <summary>
        /// Only addresses "88" and "89" hold values shown in decimal.
        /// </summary>
        public bool IsCurrentValueDecimalFormat(string Address)
        {
            switch (Address.ToLower()) { 
                case "88":
                case "89":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A printer type not listed here, or an exception from a model check, counts as supported.
        /// </summary>
        public bool IsSupport(PrinterInformation PrinterInfo, LanSetupInformation.LanSettingParam LanSetParam)
        {
            try
            {
                switch (PrinterInfo.Type)
                {
                    case PrinterType.Vegas:
                            return mVegasLimitation.IsSupport(LanSetParam);
                    case PrinterType.Clara:
                            return mClaraLimitation.IsSupport(LanSetParam);
                    case PrinterType.Amy:
                            return mAmyLimitation.IsSupport(LanSetParam);
                }
            }
            catch
            {
                return true;
            }


            return true;
        }

        /// <summary>
        /// Unknown type numbers fall back to the Amy rules, unlike the PrinterInformation overload
        /// below, which leaves BaseCmd and Index untouched for unknown types.
        /// </summary>
        public void GetSettingParameterCmd(int PrinterInfo, LanSetupInformation.LanSettingParam LanSetParam, ref byte[] BaseCmd, ref int Index, bool IsGetCmdType)
        {
            switch (PrinterInfo)
            {
                case (int)PrinterType.Vegas:
                    mVegasLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
                case (int)PrinterType.Clara:
                    mClaraLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
                case (int)PrinterType.Amy:
                    mAmyLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
                default:
                    mAmyLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
            }

        }

        public void GetSettingParameterCmd(PrinterInformation PrinterInfo, LanSetupInformation.LanSettingParam LanSetParam, ref byte[] BaseCmd, ref int Index, bool IsGetCmdType)
        {
            switch (PrinterInfo.Type)
            {
                case PrinterType.Vegas:
                    mVegasLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
                case PrinterType.Clara:
                    mClaraLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
                case PrinterType.Amy:
                    mAmyLimitation.GetSettingParameterCmd(LanSetParam, ref BaseCmd, ref Index, IsGetCmdType);
                    break;
            }

        }
        /// <summary>
        /// Returns 0 for a printer type not listed here.
        /// </summary>
        public byte GetCmd(PrinterInformation PrinterInfo, LanSetupInformation.LanSettingParam LanSetParam, bool IsGetCmdType)
        {
            switch (PrinterInfo.Type)
            {
                case PrinterType.Vegas:
                    return mVegasLimitation.GetCmd(LanSetParam, IsGetCmdType);
                case PrinterType.Clara:
                return mClaraLimitation.GetCmd(LanSetParam, IsGetCmdType);
                case PrinterType.Amy:
                   return mAmyLimitation.GetCmd(LanSetParam, IsGetCmdType);

            }
            return 0;
        }

        public byte GetCmd(int PrinterInfo, LanSetupInformation.LanSettingParam LanSetParam, bool IsGetCmdType)
        {
            switch (PrinterInfo)
            {
                case (int)PrinterType.Vegas:
                    return mVegasLimitation.GetCmd(LanSetParam, IsGetCmdType);
                case (int)PrinterType.Clara:
                    return mClaraLimitation.GetCmd(LanSetParam, IsGetCmdType);
                case (int)PrinterType.Amy:
                    return mAmyLimitation.GetCmd(LanSetParam, IsGetCmdType);

            }
            return 0;
        }

    }
    
}
