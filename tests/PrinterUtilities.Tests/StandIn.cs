using Xunit;

// The tests share one printer stand-in and its state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterUtilities.Tests
{
    /// <summary>The one printer stand-in the tests talk to, started on first use.</summary>
    public static class StandIn
    {
        public const string Address = "127.0.0.1";
        private static PrinterStandIn.Printer gPrinter;

        public static PrinterStandIn.Printer Printer
        {
            get
            {
                lock (typeof(StandIn))
                {
                    if (gPrinter == null)
                    {
                        gPrinter = new PrinterStandIn.Printer { DataPort = 19100, RealTimePort = 13000, HttpPort = 18080 };
                        gPrinter.Start();
                    }
                    return gPrinter;
                }
            }
        }
    }
}
