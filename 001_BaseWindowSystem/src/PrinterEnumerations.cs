namespace BaseWindowSystem
{
    // PrinterInterfaceのタイプ
    public enum PrinterInterface
    {
        USB,
        Ethernet,
        Serial,
        WindowsDriver,
    }
    // プリンターの型
    public enum PrinterType
    {
        /// <summary>
        /// Starts at 0, unlike TotalPrintersType where UnknownPrinter is 2; convert by name, not by
        /// number.
        /// </summary>
        UnknownPrinter,
        Clara,
        Amy,
        Vegas,
        Pony,
        GENT,
    }
}
