using System;
using System.Collections.Generic;

namespace SoldaTix.CUI.Printer
{
    /// <summary>
    /// Configuration Item: one setting of the model's settings file, with the value to send
    /// </summary>
    public class ConfigurationItem
    {
        /// <summary>
        /// Category (Software, Hardware, Ethernet, RS232C)
        /// </summary>
        public String Category { get; set; }

        /// <summary>
        /// Setting Name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Setting Address (one byte, hex)
        /// </summary>
        public String Address { get; set; }

        /// <summary>
        /// Value to send (one byte, hex); the model's default until a job sets it
        /// </summary>
        public SettingItem Setting { get; set; }

        /// <summary>
        /// Allowed values (hex) with their names
        /// </summary>
        public Dictionary<String, String> Items { get; set; }

        public ConfigurationItem(String Category, String Name, String Address, SettingItem Setting)
        {
            this.Category = Category;
            this.Name = Name;
            this.Address = Address;
            this.Setting = Setting;
            Items = new Dictionary<String, String>();
        }
    }
}
