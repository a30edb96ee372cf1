using System.Collections.Generic;
using System.Windows.Documents;

namespace CalriTec.Information
{
    /// <summary>
    /// The printer information screen's two texts, one "name : value" line an item
    /// </summary>
    class InformationMessage
    {
        /// <summary>
        /// Writes a bold title, then one line per item. An empty list leaves only the title.
        /// </summary>
        private static void AddSection(FlowDocument Document, string Title, IEnumerable<KeyValuePair<string, string>> Items)
        {
            Paragraph para = new Paragraph();
            // Every run ends with its own "\n", so sections and items stay one per line inside a
            // single paragraph.
            para.Inlines.Add(new Bold(new Run(Title + "\n")));
            foreach (KeyValuePair<string, string> item in Items)
                para.Inlines.Add(new Run(item.Key + " : " + item.Value + "\n"));
            Document.Blocks.Add(para);
        }

        /// <summary>
        /// Model, firmware and configuration; null when there is no data
        /// </summary>
        public FlowDocument CreatePrinterConfigurationMessage(PrinterMaintenanceInformation MaintenanceInformation)
        {
            if (MaintenanceInformation == null)
                return null;
            FlowDocument document = new FlowDocument();
            AddSection(document, "Printer Information", MaintenanceInformation.ModelInformation);
            AddSection(document, "Firmware Revision", MaintenanceInformation.FirmwareRevision);
            AddSection(document, "Printer Configuration", MaintenanceInformation.PrinterConfiguration);
            return document;
        }

        /// <summary>
        /// Tallies, sensors, cut cycle time and the current status; null when there is no data
        /// </summary>
        public FlowDocument CreateTallyInformationMessage(PrinterMaintenanceInformation MaintenanceInformation)
        {
            if (MaintenanceInformation == null)
                return null;
            FlowDocument document = new FlowDocument();
            AddSection(document, "Tally Information", MaintenanceInformation.TallyInformation);
            AddSection(document, "Current Sensor Values", MaintenanceInformation.CurrentSensorValue);
            AddSection(document, "Sensor Calibration Values", MaintenanceInformation.SensorCalibrationValue);
            AddSection(document, "Cut Cycle Time", MaintenanceInformation.CutCycleTime);
            // Status texts are added as given with no separator, so each one must end with its own
            // line break.
            Paragraph status = new Paragraph(new Bold(new Run("Printer Status\n")));
            foreach (string text in MaintenanceInformation.PrinterStatus)
                status.Inlines.Add(new Run(text));
            document.Blocks.Add(status);
            return document;
        }
    }
}
