namespace SoldaTix.CUI.Printer
{
    /// <summary>
    /// Specifies whether or not justification is applied to
    /// the <see cref="PrintString"/> command parameter.
    /// </summary>
    public enum PrintJustification
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Specifies the type of command to execute.
    /// </summary>
    public enum CommandType
    {
        PrinterSettingChange,
        PrinterSettingChangeVariable,
        /// <summary>
        /// Groups start at fixed values and later members count up from them, so Diagnostic is 11
        /// and DiagnosticwNullTerminator is 12; inserting members shifts these numbers.
        /// </summary>
        DiagnosticIPAddress = 10,
        Diagnostic,
        DiagnosticwNullTerminator,
        TopLogoSetting = 20,
        BottomLogoSetting,
        /// <summary>
        /// The value -1 stays outside every group.
        /// </summary>
        Unknown = -1
    }
}
