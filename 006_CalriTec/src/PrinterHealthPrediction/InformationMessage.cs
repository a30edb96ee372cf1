using System.Windows.Documents;
using BaseWindowSystem;

namespace CalriTec.PrinterHealthPrediction
{
    /// <summary>
    /// The text of one health check (0 thermal head, 1 cutter, 2 sensors, 3 imminent errors)
    /// </summary>
    class InformationMessage
    {
        private static readonly string[] gTitles = { "Thermal Head", "Cutter", "Sensors", "Imminent Errors" };

        public FlowDocument CreateHealthCheckInfoMessage(PrinterMaintenanceInformation MaintenanceInformation, PrinterType Printertype, int HealthCheckCategory)
        {
            ErrorType result = ErrorType.Unknown;
            return CreateHealthCheckInfoMessage(MaintenanceInformation, Printertype, HealthCheckCategory, ref result);
        }

        /// <summary>
        /// Null when there is no data or the check can't run; Result is the check's worst result
        /// </summary>
        public FlowDocument CreateHealthCheckInfoMessage(PrinterMaintenanceInformation MaintenanceInformation, PrinterType Printertype, int HealthCheckCategory, ref ErrorType Result)
        {
            string messages;
            if (MaintenanceInformation == null || HealthCheckCategory < 0 || HealthCheckCategory >= gTitles.Length
                || !new Limitation(null).TryPerformHealthCheck(MaintenanceInformation, Printertype, out Result, out messages, SettingWindow.OperatingHour, HealthCheckCategory))
                return null;

            FlowDocument document = new FlowDocument();
            Paragraph para = new Paragraph();
            para.Inlines.Add(new Bold(new Run(gTitles[HealthCheckCategory] + " : " + Result + "\n")));
            para.Inlines.Add(new Run(messages + "\n"));
            document.Blocks.Add(para);
            return document;
        }
    }
}
