using System;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ValviRia
{
    /// <summary>
    /// Support class using VCOM
    /// </summary>
    class ZALDEFENInterfaceVCOM
    {
        /// <summary>
        /// This is the Windows service name checked by IsRunningVCOMService.
        /// </summary>
        private static string gServiceName = "USBPrintServ";
        /// <summary>
        /// On 64-bit Windows the key is read from the WOW6432Node view. Numbered subkeys "00" to
        /// "09" are appended to this path.
        /// </summary>
        private static string gRegistryPath = Environment.Is64BitOperatingSystem
			? @"SOFTWARE\WOW6432Node\ALROLIOSerialPortReg\Device"
			: @"SOFTWARE\ALROLIOSerialPortReg\Device";

		/// <summary>
		///  Check the USB serial port driver is installed
		/// </summary>
		public static bool IsVCOMInstalled()
        {
            try
            {
                // Only the first slot "00" is checked to decide whether the driver is installed.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(gRegistryPath + "00");
                if( key == null)
                {
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

		/// <summary>
		///  Check the USB serial port service is started
		/// </summary>
		public static bool IsRunningVCOMService()
        {
            try
            {
                // An unknown service name throws when Status is read, and that is reported as not
                // running.
                var service = new ServiceController(gServiceName);
                return (service.Status == ServiceControllerStatus.Running);
            }
            catch(Exception)
            {
                return false;
            }
        }

		/// <summary>
		///  Check assigned USB serial port using VID and PID
		/// </summary>
		public static bool IsAssignedVCOMPort(int VendorId, int ProductId)
		{
			if (IsRunningVCOMService() == false)
			{
				return false;
			}

			// Only slots 00 to 09 are searched. A missing key or value causes an exception, and
			// the loop moves on to the next slot.
			for (int i = 0; i < 10; ++i)
            {
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(gRegistryPath + string.Format("{0:d2}", i));
					// The VID and PID are formatted as four lowercase hex digits, for example
					// 0x04B8 gives "vid_04b8". Regex.IsMatch is case-sensitive and treats the
					// pattern as a regex.
					if (Regex.IsMatch(key.GetValue("VPid") as string, string.Format("vid_{0:x4}&pid_{1:x4}", VendorId, ProductId)))
                    {
                        if (key.GetValue("WritePort") != null)
                        {
                            return true;
                        }
                    }
				}
				catch (Exception)
				{
					continue;
				}
			}

			return false;
		}

		/// <summary>
		///  Get port name of USB serial port using VID and PID
		/// </summary>
		public static string GetAssignedVCOMPort(int VendorId, int ProductId)
		{
			if (IsRunningVCOMService() == false)
			{
				return "";
			}

            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(gRegistryPath + string.Format("{0:d2}", i));
                    // The first matching slot wins, even if it has no WritePort; "" means none was
                    // found.
                    if (Regex.IsMatch(key.GetValue("VPid") as string, string.Format("vid_{0:x4}&pid_{1:x4}", VendorId, ProductId)))
                    {
                        return key.GetValue("WritePort") == null ? "" : (string)key.GetValue("WritePort");
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return "";
        }

        /// <summary>
        ///  Get the flow control of USB serial port using VID and PID
        /// </summary>
        public static string GetAssignedVCOMFlowControl(int VendorId, int ProductId)
        {
            if (IsRunningVCOMService() == false)
            {
                return "";
            }

            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(gRegistryPath + string.Format("{0:d2}", i));
                    // The first matching slot decides the result; "" means no flow control value
                    // was found.
                    if (Regex.IsMatch(key.GetValue("VPid") as string, string.Format("vid_{0:x4}&pid_{1:x4}", VendorId, ProductId)))
                    {
                        return key.GetValue("FlowControl") == null ? "" : (string)key.GetValue("FlowControl");
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return "";
        }
    }
}
