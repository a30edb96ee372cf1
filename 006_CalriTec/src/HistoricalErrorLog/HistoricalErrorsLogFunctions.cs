using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CalriTec.HistoricalErrorLog
{
    /// <summary>
    /// Container for the error log entries and error categories; both lists start empty rather than
    /// null.
    /// </summary>
    public class ErrorLogInformation
    {
        public List<ErrorLog> ErrorLogs = new List<ErrorLog>();

        public List<ErrorCategory> ErrorCategories = new List<ErrorCategory>();
        /// <summary>
        /// One logged error. Text fields left null are left out of both the text report and the CSV
        /// row. ErrorID must parse as a 16-bit integer for those reports.
        /// </summary>
        public class ErrorLog
        {
            public BaseWindowSystem.PrinterType Printer {get;set;}
            public string ErrorID { get; set; }

            public string TimeAfterPowerON { get; set; }

            public string CommandNumber { get; set; }

            public string CutCycleTime { get; set; }

            public string TallyInformation { get; set; }

            public string DotHeadFailure { get; set; }

            public string ErrorCodeInformation { get; set; }

            public string SensorandKeyInformation { get; set; }

            public string AnalogSensorInformation { get; set; }

            public string PrinterStatus { get; set; }

            public long ReceiptLength { get; set; }
        }

        public class ErrorCategory
        {

            public string Name { get; set; }

            public List<string> Members { get; set; }
        }

        public class ErrorCategoryMember
        {
            public string Name { get; set; }

            public int Value { get; set; }
        }
    }

    public class FilterItem
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public bool? IsChecked { get; set; }
    }

}
