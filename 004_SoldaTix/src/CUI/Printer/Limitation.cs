using System;
using BaseWindowSystem;
using ValviRia;

namespace SoldaTix.CUI.Printer
{
    /// <summary>
    /// Top Logo Setting
    /// </summary>
    public class TopLogoSetting
    {
        /// <summary>
        /// Enable
        /// </summary>
        public Boolean IsEnable { get; set; }

        /// <summary>
        /// KeyCode1
        /// </summary>
        public int KeyCode1 { get; set; }

        /// <summary>
        /// KeyCode2
        /// </summary>
        public int KeyCode2 { get; set; }

        /// <summary>
        /// PrintJustification
        /// </summary>
        public PrintJustification Justification { get; set; }

        /// <summary>
        /// Removed Lines
        /// </summary>
        public int RemovedLines { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public TopLogoSetting(Boolean IsEnable)
        {
            // Defaults: no key codes, left justification and no removed lines, so only the enable
            // flag differs between instances.
            this.IsEnable = IsEnable;
            KeyCode1 = 0;
            KeyCode2 = 0;
            Justification = PrintJustification.Left;
            RemovedLines = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public TopLogoSetting(Boolean IsEnable, int KeyCode1, int KeyCode2, PrintJustification Justification, int RemovedLines)
        {
            this.IsEnable = IsEnable;
            this.KeyCode1 = KeyCode1;
            this.KeyCode2 = KeyCode2;
            this.Justification = Justification;
            this.RemovedLines = RemovedLines;
        }
    }
    /// <summary>
    /// Bottom Logo Setting
    /// </summary>
    public class BottomLogoSetting
    {
        /// <summary>
        /// Enable
        /// </summary>
        public Boolean IsEnable { get; set; }

        /// <summary>
        /// KeyCode1
        /// </summary>
        public int KeyCode1 { get; set; }

        /// <summary>
        /// KeyCode2
        /// </summary>
        public int KeyCode2 { get; set; }

        /// <summary>
        /// PrintJustification
        /// </summary>
        public PrintJustification Justification { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public BottomLogoSetting(Boolean IsEnable)
        {
            // Defaults: no key codes and left justification; unlike the top logo there is no
            // removed-lines count.
            this.IsEnable = IsEnable;
            KeyCode1 = 0;
            KeyCode2 = 0;
            Justification = PrintJustification.Left;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public BottomLogoSetting(Boolean IsEnable, int KeyCode1, int KeyCode2, PrintJustification Justification)
        {
            this.IsEnable = IsEnable;
            this.KeyCode1 = KeyCode1;
            this.KeyCode2 = KeyCode2;
            this.Justification = Justification;
        }
    }


    /// <summary>
    /// Setting Item
    /// </summary>
    public class SettingItem
    {
        //This is to  display "Value" selection of the configuration.
   
        public String Value { get; set; }
        /// <summary>
        /// Type tells how Value is to be read; Value holds the chosen option as text.
        /// </summary>
        public CommandType Type { get; set; }

        //Assuming max and Min is Integer Command Type value
        public String MaxValue { get; set; }
        /// <summary>
        /// Max and min are kept as text and are not checked against Value here; they are left null
        /// unless set after construction.
        /// </summary>
        public String MinValue { get; set; }

        public SettingItem(String Value, CommandType Type)
        {
            this.Value = Value;
            this.Type = Type;
        }
    }
}
