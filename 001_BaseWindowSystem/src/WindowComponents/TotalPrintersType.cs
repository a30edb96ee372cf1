namespace BaseWindowSystem.WindowComponents
{
    // プリンター選択状態と機種の種別
    public enum TotalPrintersType : int
    {
        /// <summary>
        /// NoSelection and MultipleSelection occupy 0 and 1, so each model value here is two higher
        /// than in PrinterType.
        /// </summary>
        NoSelection = 0,
        MultipleSelection,
        UnknownPrinter,
        Clara,
        Amy,
        Vegas,
        Pony,
        GENT
    }
}
