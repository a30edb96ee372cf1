using System;
using System.Collections.Generic;
using CSVWriterReader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CalriTec.HistoricalErrorLog
{
    class InformationMessage
    {
        /// <summary>
        /// Builds a readable report with up to four paragraphs per log: a header, the error status,
        /// command and status details, then timing details closed by a dashed separator line. An
        /// empty list gives an empty document.
        /// </summary>
        public System.Windows.Documents.FlowDocument CreateHistoricalLogMessage(List<ErrorLogInformation.ErrorLog> ErrorLogs)
        {
            FlowDocument Info = new FlowDocument();

            foreach (ErrorLogInformation.ErrorLog log in ErrorLogs)
            {
                // ErrorID is zero-padded to three digits, e.g. "7" becomes "007" and "42" becomes
                // "042"; IDs of 100 or more are shown unchanged. A non-numeric ID, or one outside
                // the Int16 range, throws.
                Paragraph para = new Paragraph();
                //Error ID
                if (Convert.ToInt16(log.ErrorID) < 10)
                {
                    para.Inlines.Add(new Run("00" + log.ErrorID + " - " + log.ReceiptLength.ToString() + " meter of print length reached"));
                }
                else if (Convert.ToInt16(log.ErrorID) >= 10 && Convert.ToInt16(log.ErrorID) < 100)
                {
                    para.Inlines.Add(new Run("0" + log.ErrorID + " - " + log.ReceiptLength.ToString() + " meter of print length reached"));
                }
                else
                {
                    para.Inlines.Add(new Run(log.ErrorID + " - " + log.ReceiptLength.ToString() + " meter of print length reached"));
                }

                //Error Discription
                para.Inlines.Add(new Run("\n"));
                Info.Blocks.Add(para);

                if (log.ErrorCodeInformation != null)
                {
                    para = new Paragraph();
                    para.Inlines.Add(new Bold(new Run("Error Status :\n")));
                    para.Inlines.Add(new Run(log.ErrorCodeInformation));
                    Info.Blocks.Add(para);
                }

                // This paragraph and the one at the timing section are added even when all their
                // fields are null.
                para = new Paragraph();
                if (log.CommandNumber != null)
                {
                    para.Inlines.Add(new Bold(new Run("Latest Command Number : ")));
                    para.Inlines.Add(new Run(log.CommandNumber + "\n\n"));
                }
                //Miscellaneous Information
                if (log.PrinterStatus != null)
                {
                    para.Inlines.Add(new Bold(new Run("Printer Status :\n")));
                    para.Inlines.Add(new Run(log.PrinterStatus + "\n"));
                }
                if (log.SensorandKeyInformation != null)
                {
                    para.Inlines.Add(new Bold(new Run("Sensor and Key Status :\n")));
                    para.Inlines.Add(new Run(log.SensorandKeyInformation + "\n"));
                }
                if (log.AnalogSensorInformation != null)
                {
                    para.Inlines.Add(new Bold(new Run("Sensor Level:\n")));
                    para.Inlines.Add(new Run(log.AnalogSensorInformation + "\n"));
                }
                Info.Blocks.Add(para);

                para = new Paragraph();
                //Time After Power ON
                if (log.TimeAfterPowerON != null)
                {
                    para.Inlines.Add(new Bold(new Run("Time After Power ON : \n")));
                    para.Inlines.Add(new Run(log.TimeAfterPowerON + "\n\n"));
                }

                if (log.TallyInformation != null)
                {
                    para.Inlines.Add(new Bold(new Run("Tally Information : \n")));
                    para.Inlines.Add(new Run(log.TallyInformation));
                }

                if (log.DotHeadFailure != null)
                {
                    // Dot head failure text is written without a heading of its own.
                    para.Inlines.Add(new Run(log.DotHeadFailure + "\n"));
                }

                if (log.CutCycleTime != null)
                {
                    para.Inlines.Add(new Bold(new Run("Cut Cycle Time :\n")));
                    para.Inlines.Add(new Run(log.CutCycleTime));
                }

                //Section
                para.Inlines.Add(new Run("--------------------------------------------------------------------------------\n\n"));
                Info.Blocks.Add(para);
            }

            return Info;
        }


        /// <summary>
        /// Returns one heading row followed by one row per log, so N logs give N + 1 rows and an
        /// empty list gives no rows at all. A column is written only when its field is non-null,
        /// and the heading follows the first log's fields, so columns line up only when every log
        /// has the same fields set. Column order differs from the text report.
        /// </summary>
        public List<CsvRow> CreateHistoricalLogMessageAsCSVStringBuilder(List<ErrorLogInformation.ErrorLog> ErrorLogs)
        {
            List<CsvRow> report = new List<CsvRow>();
            bool writeheading = true;

            for(int i = 0; i < ErrorLogs.Count; i++)
            {
                ErrorLogInformation.ErrorLog log = ErrorLogs[i];

                // On the heading pass ErrorID is not parsed, so a bad ID in the first log only
                // throws on the following data pass.
                CsvRow row = new CsvRow();

                //Error ID
                if (writeheading)
                {
                    row.Add("Error ID#");
                }
                else if (Convert.ToInt16(log.ErrorID) < 10)
                {
                    row.Add("00" + log.ErrorID);
                }
                else if (Convert.ToInt16(log.ErrorID) >= 10 && Convert.ToInt16(log.ErrorID) < 100)
                {
                    row.Add("0" + log.ErrorID);
                }
                else
                {
                    row.Add(log.ErrorID);
                }

                //Error Discription
                if (log.ErrorCodeInformation != null)
                {
                    if (writeheading)
                    {
                        row.Add("Error Description");
                    }
                    else
                    {
                        row.Add(log.ErrorCodeInformation);
                    }
                }

                if (writeheading)
                {
                    row.Add("Print Length Reached");
                }
                else
                {
                    // Print length is always written, e.g. 12 becomes "12 meter"; unlike the
                    // fields below, it is never left out.
                    row.Add(log.ReceiptLength + " meter");
                }

                //Time After Power ON
                if (log.TimeAfterPowerON != null)
                {
                    if (writeheading)
                    {
                        row.Add("Time After Power ON");
                    }
                    else
                        row.Add(log.TimeAfterPowerON);
                }
                if (log.CommandNumber != null)
                {
                    if (writeheading)
                    {
                        row.Add("Latest Command Number");
                    }
                    else
                    {
                        row.Add(log.CommandNumber);
                    }
                }
                //Miscellaneous Information
                if (log.PrinterStatus != null)
                {
                    if (writeheading)
                    {
                        row.Add("Printer Status");
                    }
                    else
                    {
                        row.Add(log.PrinterStatus);
                    }
                }
                if (log.SensorandKeyInformation != null)
                {
                    if (writeheading)
                    {
                        row.Add("Sensor and Key Status");
                    }
                    else
                    {
                        row.Add(log.SensorandKeyInformation);
                    }
                }
                if (log.AnalogSensorInformation != null)
                {
                    if (writeheading)
                    {
                        row.Add("Sensor Level");
                    }
                    else
                    {
                        row.Add(log.AnalogSensorInformation);
                    }
                }
                if (log.TallyInformation != null)
                {
                    if (writeheading)
                    {
                        row.Add("Tally Information");
                    }
                    else
                    {
                        row.Add(log.TallyInformation);
                    }
                }

                if (log.DotHeadFailure != null)
                {
                    if (writeheading)
                    {
                        row.Add("Dot Failure");
                    }
                    else
                    {
                        row.Add(log.DotHeadFailure);
                    }
                }
                if (log.CutCycleTime != null)
                {
                    if (writeheading)
                    {
                        row.Add("Cut Cycle Time");
                    }
                    else
                    {
                        row.Add(log.CutCycleTime);
                    }
                }

                // After the heading pass i is set to -1, so the loop increment brings it back to 0
                // and the first log is then written as data. The ternary must read writeheading
                // before the next line clears it, or the first log's data row is lost.
                i = writeheading ? -1 : i;
                writeheading = false;
                report.Add(row);
            }

            return report;
        }
    }
}
