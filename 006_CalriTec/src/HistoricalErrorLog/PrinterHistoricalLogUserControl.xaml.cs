using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvveNex;
using ValviRia;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using System.Linq;
using System.Windows.Media;

namespace CalriTec.HistoricalErrorLog
{
    /// <summary>
    /// Interaction logic for PrinterHistoricalLogUserControl.xaml
    /// </summary>
    public partial class PrinterHistoricalLogUserControl : UserControl
    {
        private BaseWindow mBaseWindow;
        private ZALDEFENLog mLog;
        private ZALDEFENInterface mZaldefenIf;
        private Limitation mLimitation;

        private bool mIsCommunicating;
        private PrinterType mCurrentPrinterType;
        private List<ErrorLogInformation.ErrorLog> mCurrentErrorLogs;
        private List<ErrorLogInformation.ErrorLog> mFullErrorLogs;
        private List<string> mIconName = new List<string>();
        private List<FilterItem> mFilterItem;

        // Color Scheme for this App
        public static SolidColorBrush HistoricalLogColor { get; } = new SolidColorBrush(Color.FromRgb(29, 190, 195));

        public PrinterHistoricalLogUserControl()
        {
            InitializeComponent();
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mLog = mBaseWindow.ZALDEFENLog;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;
            mLimitation = new Limitation(mLog);

            // Event Registration
            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;
            // Application exit is blocked while communicating
            mBaseWindow.Closing += ParentWindow_OnClosing;
        }

        private void UpdateProgressBar(int TargetValue)
        {
            bool IsCompleted = false;

            // Polls until the bar reaches TargetValue. Each queued action raises the bar by one on
            // the UI thread, and the 10 ms sleep paces the steps, so going from 0 to 40 takes
            // about 400 ms. IsCompleted is set only inside the dispatched action, so this loop
            // must run on a worker thread; called on the UI thread, the queued actions could never
            // run and the loop would never end.
            while (!IsCompleted)
            {
                // BeginInvoke does not wait, so several increments may already be queued when the
                // target is reached. The Value < TargetValue check inside the action keeps the bar
                // from passing the target.
                this.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        if (AppProgressBar.Value < TargetValue)
                        {
                            AppProgressBar.Value++;
                        }
                else
                        {
                            IsCompleted = true;
                        }
                    }
                ));
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs on a worker thread started by Window_Loaded, the Reload menu item or a printer
        /// selection change. Every control access is marshalled through the Dispatcher, and every
        /// exit path clears mIsCommunicating and unlocks the main window from the UI thread. A new
        /// path that skips this leaves Back, the menu and application exit blocked.
        /// </summary>
        private void Reload()
        {
            // Reset progress bar
            this.Dispatcher.BeginInvoke(
            new Action(() =>
                {
                    AppProgressBar.Value = 0;
                    AppProgressBar.Visibility = Visibility.Visible;
                }
            ));

            // Exactly one printer must be selected. Zero or several selected printers end the
            // reload with a message, and the logs already shown stay as they were.
            var PrinterList = mBaseWindow.GetSelectedPrinterList();

            if (PrinterList.Count == 0)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            AppProgressBar.Visibility = Visibility.Hidden;
                            MessageBox.Show(mBaseWindow, "There is no printer selected", "No Printer Selected", MessageBoxButton.OK, MessageBoxImage.Information);
                            mIsCommunicating = false;
                            mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        }
                ));
            }
            else if (PrinterList.Count > 1)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        AppProgressBar.Visibility = Visibility.Hidden;
                        MessageBox.Show(mBaseWindow, "More than one printer are selected. Please select only one printer", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        mIsCommunicating = false;
                        mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    }
                ));
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        ProgressLabel.Content = "Communicating with printer...";
                    }
                ));

                List<ErrorLogView> errorLogsView = new List<ErrorLogView>();

                // The progress targets 40, 80 and 100 are fixed UI pacing points and do not
                // measure actual work. The call blocks this worker thread until the bar reaches
                // each target.
                UpdateProgressBar(40);

                foreach (var item in PrinterList)
                {
                    // A null result means the read failed. GetLastError is then checked on the UI
                    // thread: an empty string shows a generic message, otherwise the library's own
                    // text is shown.
                    var errorlog = mLimitation.CreateHistoricalErrorLogInformation(item, mZaldefenIf);

                    if (errorlog == null)
                    {
                        UpdateProgressBar(100);
                        this.Dispatcher.BeginInvoke(
                            new Action(() =>
                        {
                            if (mLimitation.GetLastError() == string.Empty)
                            {
                                MessageBox.Show(mBaseWindow, "Fail to create historical log information.\nPlease make sure correct printer is selected", "Get Error Log Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                    else
                            {
                                MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            AppProgressBar.Visibility = Visibility.Hidden;
                            ProgressLabel.Content = "";
                            mIsCommunicating = false;
                            mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        }
        ));
                        // Returning here skips the list update, so the previous logs, icon and
                        // printer type remain on screen.
                        return;
                    }
                    else
                    {
                        // mFullErrorLogs keeps the unfiltered source for Filter and CSV export.
                        // mCurrentErrorLogs is a separate copy that Filter clears and refills, so
                        // the two must not share one list instance.
                        mFullErrorLogs = errorlog;
                        mCurrentErrorLogs = new List<ErrorLogInformation.ErrorLog>();
                        mCurrentErrorLogs.AddRange(mFullErrorLogs);
                        // mIconName grows by one entry on every successful load or import and is
                        // never read here. The displayed icon comes from mLimitation.IconName.
                        mIconName.Add(mLimitation.IconName);
                    }
                }

                UpdateProgressBar(80);

                // Assign Error log to User control after all error logs are obtained
                foreach (var item in mCurrentErrorLogs)
                {
                    // ErrorLogView only shapes the list item text. Its index must match
                    // mCurrentErrorLogs, because the selection handler uses the list index to look
                    // up the log.
                    errorLogsView.Add(new ErrorLogView()
                    {
                        ErrorId = item.ErrorID,
                        ReceiptLength = item.ReceiptLength.ToString() + " meter of print length reached",
                        General = item.ErrorCodeInformation
                    });
                }

                UpdateProgressBar(100);

                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            // The printer type is updated only after a successful load. Filter,
                            // Graph and binary export then use it to look up categories and to
                            // shape the exported data.
                            mCurrentPrinterType = PrinterList[0].Type;
                            ListBoxErrorLogs.ItemsSource = errorLogsView;
                            if (errorLogsView.Count == 0)
                            {
                                MessageBox.Show(mBaseWindow, "Historical Error Log is empty", "Get Error Log Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                // An empty log clears the detail pane, because no selection change
                                // event will fire to do it.
                                UpdateErrorInformation(null);
                            }
                            else
                            {
                                // Selecting the first item raises ErrorIdSelectionChanged_ListBox,
                                // which fills the detail pane.
                                ListBoxErrorLogs.SelectedIndex = 0;
                            }
                            PrinterIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.IconName));
                            AppProgressBar.Visibility = Visibility.Hidden;
                            ProgressLabel.Content = "";
                            mIsCommunicating = false;
                            mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        }
                ));
            }
        }

        /// <summary>
        /// ErrorGroup "All Categories" with ErrorName "All Error Count" returns mFullErrorLogs
        /// itself rather than a copy. With "All Categories" and any other name, ErrorName is
        /// treated as a category, and a log matches if any one of its error lines belongs to that
        /// category. For any other group, ErrorName must equal an error line exactly. Each log is
        /// added at most once per call, because of the break.
        /// </summary>
        private List<ErrorLogInformation.ErrorLog> GetFilteredErrorLog(string ErrorGroup, string ErrorName)
        {
            List<ErrorLogInformation.ErrorLog> TempList = new List<ErrorLogInformation.ErrorLog>();

            if (ErrorGroup == "All Categories")
            {
                if (ErrorName == "All Error Count")
                {
                    TempList = mFullErrorLogs;
                }
                else
                {
                    for (int i = 0; i < mFullErrorLogs.Count; i++)
                    {
                        // ErrorCodeInformation holds one error per line. Splitting on both CR and
                        // LN with RemoveEmptyEntries handles CRLF as well as bare line breaks
                        // without yielding empty items. A null ErrorCodeInformation would throw
                        // here.
                        string[] TotalErrors = mFullErrorLogs[i].ErrorCodeInformation.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var item in TotalErrors)
                        {
                            if (mLimitation.GetErrorCategory(mCurrentPrinterType, item) == ErrorName)
                            {
                                TempList.Add(mFullErrorLogs[i]);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < mFullErrorLogs.Count; i++)
                {
                    string[] TotalErrors = mFullErrorLogs[i].ErrorCodeInformation.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in TotalErrors)
                    {
                        if (item == ErrorName)
                        {
                            TempList.Add(mFullErrorLogs[i]);
                            break;
                        }
                    }
                }
            }
            return TempList;
        }

        /// <summary>
        /// Runs on the UI thread. mLimitation's last error and RawHistoricalLogData reflect
        /// whichever of load or import ran last. The printer type comes from the file, not from the
        /// selected printer.
        /// </summary>
        private void Import()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Binary files (*.bin)|*.bin";
            var result = openFileDialog.ShowDialog();

            if (result == true)
            {
                byte[] data = ZALDEFENFile.ReadBinary(openFileDialog.FileName);
                List<ErrorLogInformation.ErrorLog> errorLog = null;

                PrinterType fetchedType = default(PrinterType);
                // fetchedType is filled by the parser and applied only after a successful parse. A
                // failed import leaves the current view and printer type unchanged.
                errorLog = mLimitation.CreateHistoricalErrorLogInformationFromLog(data, ref fetchedType);

                if (errorLog == null)
                {
                    // Import failed
                    if (mLimitation.GetLastError() == string.Empty)
                    {
                        MessageBox.Show(mBaseWindow, "Incorrect file format or size", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                else
                    {
                        MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    return;
                }

                mFullErrorLogs = errorLog;
                mCurrentErrorLogs = new List<ErrorLogInformation.ErrorLog>();
                mCurrentErrorLogs.AddRange(mFullErrorLogs);
                mIconName.Add(mLimitation.IconName);

                // Import success
                List<ErrorLogView> errorLogsView = new List<ErrorLogView>();

                foreach (var item in mCurrentErrorLogs)
                {
                    errorLogsView.Add(new ErrorLogView()
                    {
                        ErrorId = item.ErrorID,
                        ReceiptLength = item.ReceiptLength.ToString() + " meter of print length reached",
                        General = item.ErrorCodeInformation
                    });
                }

                ListBoxErrorLogs.ItemsSource = errorLogsView;
                if (errorLogsView.Count == 0)
                {
                    MessageBox.Show(mBaseWindow, "Historical Error Log is empty", "Import Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    UpdateErrorInformation(null);
                }
                else
                {
                    ListBoxErrorLogs.SelectedIndex = 0;
                }

                mCurrentPrinterType = fetchedType;
                PrinterIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.IconName));
            }
        }

        /// <summary>
        /// The saved bytes are not the raw dump. They are first passed through
        /// ModifyBinaryExportData for the current printer type, and a null result stops the export
        /// before any file is written.
        /// </summary>
        private void ExportAsBin()
        {
            if (mLimitation.RawHistoricalLogData == null)
            {
                MessageBox.Show(mBaseWindow, "Historical Log Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Binary files (*.bin)|*.bin";
            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                byte[] data = mLimitation.ModifyBinaryExportData(mCurrentPrinterType, mLimitation.RawHistoricalLogData);

                if (data == null)
                {
                    MessageBox.Show(mBaseWindow, "Failed to create saved data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    // The extension check ignores case, so "log.BIN" is kept as it is, while "log"
                    // becomes "log.bin".
                    if (string.Equals(".bin", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        ZALDEFENFile.WriteBinary(saveFileDialog.FileName, data, false);
                    }
                else
                    {
                        ZALDEFENFile.WriteBinary(saveFileDialog.FileName + ".bin", data, false);
                    }
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The text export covers mCurrentErrorLogs, so an active filter limits what is written.
        /// The CSV export, by contrast, always writes mFullErrorLogs.
        /// </summary>
        private void ExportAsReadableFile()
        {
            if (mLimitation.RawHistoricalLogData == null)
            {
                MessageBox.Show(mBaseWindow, "Historical Log Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            InformationMessage InfoMessage = new InformationMessage();

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text Files (*.txt)|*.txt";
            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                string FilePath = "";
                if (string.Equals(".txt", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                {
                    FilePath = saveFileDialog.FileName;
                }
        else
                {
                    FilePath = saveFileDialog.FileName + ".txt";
                }

                try
                {
                    var document = InfoMessage.CreateHistoricalLogMessage(mCurrentErrorLogs);

                    // The TextRange spans the whole generated document, and DataFormats.Text saves
                    // it as plain text without formatting. FileMode.Create overwrites any existing
                    // file.
                    var range = new System.Windows.Documents.TextRange(document.ContentStart, document.ContentEnd);

                    // Open the file as a stream.
                    using (var fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Create))
                    {
                        // Save the document to the stream.
                        range.Save(fs, System.Windows.DataFormats.Text);
                    }
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ExportAsCSVFile()
        {
            if (mLimitation.RawHistoricalLogData == null)
            {
                MessageBox.Show(mBaseWindow, "Historical Log Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            InformationMessage InfoMessage = new InformationMessage();

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Comma-Separated Values File (*.csv)|*.csv";
            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // The ".csv" suffix is appended to the dialog's FileName before the writer
                    // opens it, so the same path is used throughout.
                    if (!string.Equals(".csv", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        saveFileDialog.FileName += ".csv";
                    }

                    using (CSVWriterReader.CsvFileWriter Writer = new CSVWriterReader.CsvFileWriter(saveFileDialog.FileName))
                    {
                        foreach (CSVWriterReader.CsvRow row in InfoMessage.CreateHistoricalLogMessageAsCSVStringBuilder(mFullErrorLogs))
                        {
                            Writer.WriteRow(row);
                        }
                    }
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds the category list from the current printer type's definitions and stops at the
        /// first category whose members cannot be read. It then opens the filter dialog as a modal
        /// window. The previous selection in mFilterItem is passed back in, so checkboxes keep
        /// their state between uses.
        /// </summary>
        private void Filter()
        {
            if (mFullErrorLogs == null || mFullErrorLogs.Count == 0)
            {
                MessageBox.Show(mBaseWindow, "Historical Log Data is empty", "Read File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            List<string> temp = mLimitation.ListAllErrorCategory(mCurrentPrinterType);
            if (temp == null)
            {
                MessageBox.Show(mBaseWindow, "XML file data parsing error. Failed to retrieved error categories information", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            List<ErrorLogInformation.ErrorCategory> ErrorCategoryList = new List<ErrorLogInformation.ErrorCategory>();

            foreach (string Category in temp)
            {
                ErrorLogInformation.ErrorCategory NewCategory = new ErrorLogInformation.ErrorCategory();
                NewCategory.Name = Category;
                NewCategory.Members = mLimitation.ListAllMembersOfErrorCategory(mCurrentPrinterType, Category);

                if (NewCategory.Members == null)
                {
                    MessageBox.Show(mBaseWindow, "XML file data parsing error. Failed to retrieved error categories information", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ErrorCategoryList.Add(NewCategory);
            }

            // The dialog receives a non-null list even on first use.
            mFilterItem = (mFilterItem == null) ? new List<FilterItem>() : mFilterItem;

            FilterSelection FilterSelectWindow = new FilterSelection(mFilterItem, ErrorCategoryList)
            {
                Owner = mBaseWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Subscribe event
            FilterSelectWindow.FilterItems += (List<FilterItem> value) =>
            {
                mFilterItem = value;
            };

            // This is a blocking action;
            FilterSelectWindow.ShowDialog();

            // An empty or missing selection leaves the current view untouched instead of showing
            // an empty list.
            if (mFilterItem == null || mFilterItem.Count == 0)
            {
                return;
            }
            else
            {
                // mCurrentErrorLogs is cleared in place. This is safe only because it was built as
                // a separate list from mFullErrorLogs, which GetFilteredErrorLog may return
                // directly.
                mCurrentErrorLogs.Clear();

                // Display new logs according to the filter selection.
                foreach (var item in mFilterItem)
                {
                    // Checkbox is checked
                    if (item.IsChecked == true)
                    {
                        mCurrentErrorLogs.AddRange(GetFilteredErrorLog(item.Group, item.Name));

                        // Removed duplicate
                        mCurrentErrorLogs = mCurrentErrorLogs.Distinct().ToList();
                    }
                }

                // Sort by error ID in descending order
                mCurrentErrorLogs.Sort((ErrorLogInformation.ErrorLog x, ErrorLogInformation.ErrorLog y)
                    => Convert.ToInt32(y.ErrorID).CompareTo(Convert.ToInt32(x.ErrorID)));

                List<ErrorLogView> FilteredErrorLog = new List<ErrorLogView>();

                foreach (var item in mCurrentErrorLogs)
                {
                    var tempView = new ErrorLogView()
                    {
                        ErrorId = item.ErrorID,
                        ReceiptLength = item.ReceiptLength.ToString() + " meter of print length reached",
                        General = item.ErrorCodeInformation
                    };
                    FilteredErrorLog.Add(tempView);
                }

                ListBoxErrorLogs.ItemsSource = FilteredErrorLog;
                if (mCurrentErrorLogs.Count == 0)
                {
                    // Setting ItemsSource clears the selection without choosing a row, so the
                    // detail pane is set here directly.
                    UpdateErrorInformation(null);
                }
                else
                {
                    UpdateErrorInformation(mCurrentErrorLogs[0]);
                }
            }
        }

        /// <summary>
        /// A null argument shows "No Data". Otherwise the title pads the ID to three digits: "7"
        /// becomes "007", "42" becomes "042", and values of 100 or more are left as they are. The
        /// ID must parse as Int16. Each detail section is added only when its field is non-null.
        /// </summary>
        private void UpdateErrorInformation(ErrorLogInformation.ErrorLog ErrorInfo)
        {
            FlowDocument mcFlowDoc = null;
            Paragraph mcPara = null;

            if (ErrorInfo == null)
            {
                TitleLabel.Content = "Error Information";
                mcFlowDoc = new FlowDocument();
                mcPara = new Paragraph();

                mcPara.Inlines.Add(new Bold(new Run("No Data")));
                mcFlowDoc.Blocks.Add(mcPara);
                ErrorInformationTextBox.Document = mcFlowDoc;
                return;
            }

            if (Convert.ToInt16(ErrorInfo.ErrorID) < 10)
            {
                TitleLabel.Content = "00" + ErrorInfo.ErrorID + " - " + ErrorInfo.ReceiptLength.ToString() + " meter of print length reached";
            }
            else if (Convert.ToInt16(ErrorInfo.ErrorID) >= 10 && Convert.ToInt16(ErrorInfo.ErrorID) < 100)
            {
                TitleLabel.Content = "0" + ErrorInfo.ErrorID + " - " + ErrorInfo.ReceiptLength.ToString() + " meter of print length reached";
            }
            else
            {
                TitleLabel.Content = ErrorInfo.ErrorID + " - " + ErrorInfo.ReceiptLength.ToString() + " meter of print length reached";
            }

            mcFlowDoc = new FlowDocument();
            mcPara = new Paragraph();

            if (ErrorInfo.ErrorCodeInformation != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Error Status :\n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.ErrorCodeInformation));
                mcPara.Inlines.Add(new Run("\n"));
            }

            if (ErrorInfo.CommandNumber != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Latest Command Number : ")));
                mcPara.Inlines.Add(new Run(ErrorInfo.CommandNumber + "\n\n"));
            }

            if (ErrorInfo.PrinterStatus != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Printer Status :\n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.PrinterStatus + "\n"));
            }

            if (ErrorInfo.SensorandKeyInformation != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Sensor and Key Status :\n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.SensorandKeyInformation + "\n"));
            }

            if (ErrorInfo.AnalogSensorInformation != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Sensor Level:\n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.AnalogSensorInformation + "\n"));
            }

            if (ErrorInfo.TimeAfterPowerON != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Time After Power ON : \n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.TimeAfterPowerON + "\n\n"));
            }

            if (ErrorInfo.TallyInformation != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Tally Information : \n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.TallyInformation));
            }

            if (ErrorInfo.DotHeadFailure != null)
            {
                mcPara.Inlines.Add(new Run(ErrorInfo.DotHeadFailure + "\n"));
            }

            if (ErrorInfo.CutCycleTime != null)
            {
                mcPara.Inlines.Add(new Bold(new Run("Cut Cycle Time :\n")));
                mcPara.Inlines.Add(new Run(ErrorInfo.CutCycleTime));
            }

            mcFlowDoc.Blocks.Add(mcPara);
            ErrorInformationTextBox.Document = mcFlowDoc;
        }

        /// <summary>
        /// While a reload runs, both buttons do nothing. Back detaches the main-window handlers
        /// before closing, so a closed control no longer reacts to printer changes or blocks
        /// application exit.
        /// </summary>
        private void Button_Click_Event(object sender, RoutedEventArgs e)
        {
            if (!mIsCommunicating)
            {
                if ((sender as Button).Equals(BackButton))
                {
                    mBaseWindow.OnPrinterListSelectionChanged -= ParentWindow_OnPrinterListSelectionChanged;
                    mBaseWindow.Closing -= ParentWindow_OnClosing;
                    mBaseWindow.CloseUserControl(this);
                }
                else if ((sender as Button).Equals(MenuButton))
                {
                    // Filter and Graph are enabled only once logs exist, and the check runs each
                    // time the menu opens.
                    contextMenu.StaysOpen = true;
                    contextMenu.IsOpen = true;

                    if (mFullErrorLogs == null || mFullErrorLogs.Count == 0)
                    {
                        FilterButtonMenu.IsEnabled = false;
                        GraphButtonMenu.IsEnabled = false;
                    }
                    else
                    {
                        FilterButtonMenu.IsEnabled = true;
                        GraphButtonMenu.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The list index maps straight onto mCurrentErrorLogs, so the two must always be replaced
        /// together. A value of -1 appears while ItemsSource is being replaced.
        /// </summary>
        private void ErrorIdSelectionChanged_ListBox(object sender, SelectionChangedEventArgs e)
        {
            var index = ListBoxErrorLogs.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            UpdateErrorInformation(mCurrentErrorLogs[index]);
        }

        private void Menu_Click_Event(object sender, RoutedEventArgs e)
        {
            if (!mIsCommunicating)
            {
                if ((sender as MenuItem).Equals(ReloadButtonMenu))
                {
                    // The flag is set on the UI thread before the worker starts, so a second click
                    // cannot start a concurrent reload. Reload clears the flag when it finishes.
                    mIsCommunicating = true;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);

                    // Start Communication in another thread to prevent GUI from freezing
                    Thread workerThreadLoadBit = new Thread(Reload);
                    workerThreadLoadBit.Start();
                }
                else if ((sender as MenuItem).Equals(ExportButtonMenu))
                {
                    ExportAsBin();
                }
                else if ((sender as MenuItem).Equals(ImportButtonMenu))
                {
                    Import();
                }
                else if ((sender as MenuItem).Equals(ExportReadableFileButtonMenu))
                {
                    ExportAsReadableFile();
                }
                else if ((sender as MenuItem).Equals(ExportCSVFileButtonMenu))
                {
                    ExportAsCSVFile();
                }
                else if ((sender as MenuItem).Equals(FilterButtonMenu))
                {
                    Filter();
                }
                else if ((sender as MenuItem).Equals(GraphButtonMenu))
                {
                    // Graph checks the filtered list, so a filter that matches nothing also blocks
                    // it.
                    if (mCurrentErrorLogs == null || mCurrentErrorLogs.Count == 0)
                    {
                        MessageBox.Show(mBaseWindow, "Historical Log Data is empty", "Show Graph Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    List<string> temp = mLimitation.ListAllErrorCategory(mCurrentPrinterType);
                    if (temp == null)
                    {
                        MessageBox.Show(mBaseWindow, "XML file data parsing error. Failed to retrieved error categories information", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    List<ErrorLogInformation.ErrorCategory> ErrorCategoryList = new List<ErrorLogInformation.ErrorCategory>();

                    foreach (string Category in temp)
                    {
                        ErrorLogInformation.ErrorCategory NewCategory = new ErrorLogInformation.ErrorCategory();
                        NewCategory.Name = Category;
                        NewCategory.Members = mLimitation.ListAllMembersOfErrorCategory(mCurrentPrinterType, Category);

                        if (NewCategory.Members == null)
                        {
                            MessageBox.Show(mBaseWindow, "XML file data parsing error. Failed to retrieved error categories information", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        ErrorCategoryList.Add(NewCategory);
                    }

                    HistoricalLogGraphWindow GraphWindow = new HistoricalLogGraphWindow(mCurrentErrorLogs, ErrorCategoryList, mCurrentPrinterType)
                    {
                        Owner = mBaseWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    GraphWindow.ShowDialog();
                }
                else if ((sender as MenuItem).Equals(ExportXMLButtonMenu))
                {
                    // This local shadows MessageBox for the rest of this branch.
                    ConsoleParameterWindow MessageBox = new ConsoleParameterWindow(SubApplication.HistoricalLog)
                    {
                        Owner = mBaseWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    MessageBox.ShowDialog();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Create arbitrary Flow Document at first to prevent blank screen
            FlowDocument mcFlowDoc = new FlowDocument();
            Paragraph mcPara = new Paragraph();
            mcPara.Inlines.Add("No Data");
            mcFlowDoc.Blocks.Add(mcPara);
            ErrorInformationTextBox.Document = mcFlowDoc;

            mIsCommunicating = true;
            mBaseWindow.LockCommunicationMode(mIsCommunicating);

            // Start Communication in another thread to prevent GUI from freezing
            Thread workerThreadLoadBit = new Thread(Reload);
            workerThreadLoadBit.Start();
        }

        /// <summary>
        /// Enforces single selection. Deselecting a printer does nothing, while selecting one
        /// clears every other selection and starts a reload unless one is already running. A change
        /// made during a reload updates the selection but does not reload.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            BaseWindow Parent = Application.Current.MainWindow as BaseWindow;

            /* Since this window allows only single printer selection, uncheck the rest */
            if (!Parent.AllPrinterList[Index].IsSelected)
            {
                return;
            }
            else
            {
                for (int i = 0; i < Parent.AllPrinterList.Count; i++)
                {
                    Parent.AllPrinterList[i].IsSelected = false;
                }
                Parent.AllPrinterList[Index].IsSelected = true;
                Parent.UpdatePrinterListSelection();
            }

            if (!mIsCommunicating)
            {
                mIsCommunicating = true;
                mBaseWindow.LockCommunicationMode(mIsCommunicating);

                // Start Communication in another thread to prevent GUI from freezing
                Thread workerThread = new Thread(Reload);
                workerThread.Start();
            }
        }

        /// <summary>
        /// Cancels closing the main window while a worker thread is still communicating.
        /// </summary>
        private void ParentWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Application exit is blocked while communicating
            if (mIsCommunicating)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Used only as the list item shape. General is not bound in the item template.
        /// </summary>
        private class ErrorLogView
        {
            public string ErrorId { get; set; }
            public string ReceiptLength { get; set; }
            public string General { get; set; }
        }
    }
}
