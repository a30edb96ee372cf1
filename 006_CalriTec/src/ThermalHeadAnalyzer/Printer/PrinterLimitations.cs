using BaseWindowSystem;
using EvveNex;

namespace CalriTec.ThermalHeadAnalyzer.Printer
{
    /// <summary>
    /// TRST-P1X
    /// </summary>
    class ClaraLimitation : PrinterLimitation
    {
        /// <summary>
        /// Both printer classes of this screen must pass "ThermalHead" as the settings name.
        /// </summary>
        public ClaraLimitation(ZALDEFENLog Log) : base(Log, PrinterType.Clara, "ThermalHead")
        {
        }
    }

    /// <summary>
    /// TRST-P2X
    /// </summary>
    class AmyLimitation : PrinterLimitation
    {
        public AmyLimitation(ZALDEFENLog Log) : base(Log, PrinterType.Amy, "ThermalHead")
        {
        }
    }
}
