namespace SoldaTix.SerialSetup
{
    public class SerialSetupLimitation
    {
        private const int SPEC1 = 1;

        public bool AreSamePrintersSpec(BaseWindowSystem.WindowComponents.BaseWindow UiBaseWindow)
        {
            int preSpec = 0;
            var interfaceController = UiBaseWindow.ZALDEFENInterface;
            var printerList = UiBaseWindow.GetSelectedPrinterList();
            foreach (BaseWindowSystem.PrinterInformation printerProfile in printerList)
            {
                BaseWindowSystem.PrinterType printerType = printerProfile.Type;
                #region SpecComparison

                switch (printerType)
                {
                    case BaseWindowSystem.PrinterType.Clara:
                    case BaseWindowSystem.PrinterType.Amy:
                        // OR-ing keeps the result independent of order and duplicates.
                        preSpec |= SPEC1;
                        break;
                    default:
                        preSpec |= 128;
                        break;
                }

                #endregion SpecComparison
            }
            // Only true when at least one selected printer is an ST300 type and none is another
            // type. An empty selection leaves preSpec at 0 and fails, as does any mix, since 128
            // sets its own bit.
            if (preSpec == SPEC1)
            {
                return true;
            }
            return false;
        }
    }
}
