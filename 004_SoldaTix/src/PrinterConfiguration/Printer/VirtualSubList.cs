namespace SoldaTix.PrinterConfiguration.Printer
{
    /// <summary>
    /// Limits the choices for setting "AA" on this model: SkipSubList hides a value from the list,
    /// and ManipulateValue maps any value to the one actually sent.
    /// </summary>
    class AmyLimitation
    {
        public bool SkipSubList(string Address, string Value)
        {
            // The address compare ignores case, and values are lowered before matching, so "0A"
            // and "0a" are treated the same.
            if (string.Compare(Address, "AA", true) == 0)
            {
                switch (Value.ToLower())
                {
                    case "01":
                    case "04":
                    case "06":
                    case "08":
                        return true;
                    // "09" is hidden here and is rewritten to "0a" below, so it matches the
                    // existing note about falling back to the domestic setting.
                    case "09":
                        return true;
                    // "0a" is the only listed value left visible for this model, and it maps to
                    // itself.
                    case "0a":
                        return false;
                    case "0c":
                    case "0d":
                        return true;
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Any address other than "AA", or any unlisted value, is returned unchanged. Hidden values
        /// map to a neighbour, for example "04" becomes "05".
        /// </summary>
        public string ManipulateValue(string Address, string Value)
        {
            if (string.Compare(Address, "AA", true) == 0)
            {
                switch (Value.ToLower())
                {
                    case "01": return "02";
                    case "04": return "05";
                    case "06": return "07";
                    case "08": return "0a";
                    case "09": return "0a"; //イーサーネイットが無い場合、強制的に日本国内の設定に変更する。
                    case "0a": return "0a";
                    case "0c":
                    case "0d": return "0e";
                    default:
                        break;
                }
            }
            return Value;
        }
    }

    /// <summary>
    /// Same as AmyLimitation except that "09" and "0a" swap roles: "09" stays visible and "0a" is
    /// hidden and becomes "0b".
    /// </summary>
    class ClaraLimitation
    {
        public bool SkipSubList(string Address, string Value)
        {
            if (string.Compare(Address, "AA", true) == 0)
            {
                switch (Value.ToLower())
                {
                    case "01":
                    case "04":
                    case "06":
                    case "08":
                        return true;
                    case "09":
                        return false;
                    case "0a":
                        return true;
                    case "0c":
                    case "0d":
                        return true;
                    default:
                        break;
                }
            }
            return false;
        }

        public string ManipulateValue(string Address, string Value)
        {
            if (string.Compare(Address, "AA", true) == 0)
            {
                switch (Value.ToLower())
                {
                    case "01": return "02";
                    case "04": return "05";
                    case "06": return "07";
                    // Unlike AmyLimitation, "08" falls back to "09" here rather than "0a".
                    case "08": return "09";
                    case "09": return "09"; //イーサーネイットが無い場合、強制的に日本国内の設定に変更する。
                    case "0a": return "0b";
                    case "0c":
                    case "0d": return "0e";
                    default:
                        break;
                }
            }
            return Value;
        }
    }
}
