using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EvveNex;
using ValviRia;

namespace CalriTec.PrinterHealthPrediction
{
    /// <summary>
    /// PrinterHealthPredictionUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PrinterHealthPredictionUserControl
    {
        /// <summary>
        /// Internal enum type of Health Check Types.
        /// </summary>
        private enum HealthCheckType
        {
            ThermalHead = 0,
            Cutter = 1,
            Sensors = 2,
            Imminent = 3,
        }
        /// <summary>
        /// Internal enum type of Application Mode.
        /// Menu defines user clicked from printer navigator.
        /// WindowLoaded defines that the first launch of printer notification
        /// caused by the launcher application.
        /// </summary>
        private enum Mode
        {
            Menu = 0,
            WindowLoaded = 1
        }
        private BaseWindow mBaseWindow; // Reference to BaseWindow.
        private ZALDEFENLog mLog; // Reference to log
        private ZALDEFENInterface mZaldefenIf; // Reference to interface communication
        private Limitation mLimitation;
        private PrinterType mCurrentPrinterType = PrinterType.UnknownPrinter;
        private HealthCheckType mHealthCheckType = HealthCheckType.Imminent;
        private PrinterMaintenanceInformation mMaintenanceInformation;
        private bool mIsCommunicating;

        public PrinterHealthPredictionUserControl()
        {
            InitializeComponent();
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mLog = mBaseWindow.ZALDEFENLog;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;
            mLimitation = new Limitation(mLog);

            mBaseWindow.OnPrinterListSelectionChanged += this.ParentWindow_OnPrinterListSelectionChanged;
            mBaseWindow.Closing += this.ParentWindow_OnClosing;

        }

        /// <summary>
        /// UpdateProgressBar function.
        /// Simulate forward movement of progress bar till it reached 
        /// the target value.
        /// </summary>
        /// <param name="TargetValue">Target value of the progress bar</param>
        private void UpdateProgressBar(int TargetValue)
        {
            // Must run on a worker thread. The loop sleeps between steps and only ends once a
            // queued dispatcher callback sets the flag, so calling it on the UI thread would block
            // the very callbacks it waits for.
            bool IsCompleted = false;
            while (!IsCompleted)
            {
                // Each pass queues at most one step of 1 on the UI thread. Going from 20 to 100
                // takes about 80 passes of 10 ms, so roughly 0.8 seconds.
                Dispatcher.BeginInvoke(
                new Action(delegate ()
                {
                    if (this.AppProgressBar.Value < TargetValue)
                    {
                        this.AppProgressBar.Value = this.AppProgressBar.Value + 1;
                    }
                    else
                    {
                        // This is written on the UI thread and read by the loop on the worker
                        // thread. The loop may queue a few extra no-op callbacks before it sees
                        // the change.
                        IsCompleted = true;
                    }
                }));
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Renders one category into the text box and colours the title and body by the status the
        /// message builder reports. A null result leaves the current document and colours as they
        /// are, which covers null maintenance information on the "no printer" path.
        /// </summary>
        private void UpdateHealthPredictionInformationOnGUI(PrinterMaintenanceInformation MaintenanceInformation, int HealthCheckCategory)
        {
            ErrorType ThermalHeadHealthCheckErrorType = ErrorType.Unknown;
            
            InformationMessage mInformationMessage = new InformationMessage();
            
            // The category int must match the HealthCheckType values: 0 thermal head, 1 cutter, 2
            // sensors, 3 imminent.
            var printheadHealthCheckdata = mInformationMessage.CreateHealthCheckInfoMessage(MaintenanceInformation, mCurrentPrinterType, HealthCheckCategory, ref ThermalHeadHealthCheckErrorType);

            if (printheadHealthCheckdata == null) { return; }

            HealthPredictionTextBox.Document = printheadHealthCheckdata;

            // Update Color
            BrushConverter converter = new BrushConverter();
            // Each status sets a title and body brush pair. Unknown or any other status keeps the
            // previous colours.
            if (ThermalHeadHealthCheckErrorType == ErrorType.NoError)
            {
                TitleGrid.Background = (Brush)converter.ConvertFrom("#FF61CB1F");
                HealthPredictionTextBox.Background = (Brush)converter.ConvertFrom("#FFA2FA6B");
            }
            else if (ThermalHeadHealthCheckErrorType == ErrorType.Information)
            {
                TitleGrid.Background = (Brush)converter.ConvertFrom("#FF8DD0F9");
                HealthPredictionTextBox.Background = (Brush)converter.ConvertFrom("#FFDBE8F0");
            }
            else if (ThermalHeadHealthCheckErrorType == ErrorType.Alert)
            {
                TitleGrid.Background = (Brush)converter.ConvertFrom("#FFFFB700");
                HealthPredictionTextBox.Background = (Brush)converter.ConvertFrom("#FFFFE500");
            }
            else if (ThermalHeadHealthCheckErrorType == ErrorType.Error)
            {
                TitleGrid.Background = (Brush)converter.ConvertFrom("#FFF09E87");
                HealthPredictionTextBox.Background = (Brush)converter.ConvertFrom("#FFD1441D");
            }
        }


        /// <summary>
        /// Runs on a worker thread started by Window_Loaded, the Reload menu, or a printer
        /// selection change. Every UI access is marshalled through the Dispatcher. Every exit path
        /// must clear mIsCommunicating and unlock the base window, or the control stays locked and
        /// the main window cannot close.
        /// </summary>
        private void Reload()
        {
            Dispatcher.BeginInvoke(
                    new Action(delegate ()
                    {
                        AppProgressBar.Value = 0;
                        AppProgressBar.Visibility = Visibility.Visible;

                    }));
            // Selection is read on the worker thread before anything is queued to the UI.
            List<PrinterInformation> mlist = mBaseWindow.GetSelectedPrinterList();

            // Exactly one printer is required. Both early exits unlock communication inside their
            // UI callback, because the flag is read on the UI thread.
            if (mlist.Count > 1)
            {
                Dispatcher.BeginInvoke(
                new Action(delegate ()
                {
                    this.mIsCommunicating = false;
                    this.mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    AppProgressBar.Value = 100;
                    AppProgressBar.Visibility = Visibility.Hidden;
                    MessageBox.Show(mBaseWindow, "More than one printer are selected. Please select only one printer", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                }));
                return;
            }
            if (mlist.Count == 0)
            {
                Dispatcher.BeginInvoke(
                new Action(delegate ()
                {
                    AppProgressBar.Visibility = Visibility.Hidden;
                    MessageBox.Show(mBaseWindow, "There is no printer selected", "No Printer Selected", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.mIsCommunicating = false;
                    this.mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    // Passing null here leaves the previous document and colours unchanged, since
                    // the renderer returns early on a null result.
                    this.UpdateHealthPredictionInformationOnGUI(null, (int)mHealthCheckType);
                }));
                return;
            }
            // Progress bar 20% if connected
            this.UpdateProgressBar(20);
            Dispatcher.BeginInvoke(
            new Action(delegate ()
            {
                this.ProgressLabel.Content = "Communicating with printer...";
            }));

            // Create PrinterMaintenanceInformation.
            PrinterMaintenanceInformation information = new PrinterMaintenanceInformation();
            // The field is reset before communication starts. The real result is only assigned on
            // the UI thread once every printer has succeeded.
            mMaintenanceInformation = new PrinterMaintenanceInformation();

            // After the count checks above, the list holds exactly one printer, so this runs once
            // and mlist[0] below is that same printer.
            foreach (PrinterInformation p in mlist)
            {
                // This is blocking printer communication on the worker thread. A null result means
                // failure, and GetLastError may give a more specific message.
                information = this.mLimitation.CreateMaintenanceInformation(p , mZaldefenIf);
                if (information == null)
                {
                    UpdateProgressBar(100);
                    Dispatcher.BeginInvoke(
                    new Action(delegate ()
                    {
                        // An empty last error falls back to a generic hint to check the printer
                        // selection.
                        if (mLimitation.GetLastError() == String.Empty)
                        {
                            MessageBox.Show(mBaseWindow, "Fail to create maintenance information.\nPlease make sure correct printer is selected"
                                    , "Load Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                        }
                        else
                        {
                            MessageBox.Show(mBaseWindow, this.mLimitation.GetLastError()
                                      , "Load Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        this.AppProgressBar.Visibility = Visibility.Hidden;
                        this.mIsCommunicating = false;
                        this.mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        this.ProgressLabel.Content = "";
                    }));
                    return;
                }
            }
            // Progress bar 100% means completed
            this.UpdateProgressBar(100);

            Dispatcher.BeginInvoke(
            new Action(delegate ()
            {
                // The printer type is set before rendering, because the message builder depends on
                // it.
                mMaintenanceInformation = information;
                mCurrentPrinterType = mlist[0].Type;
                this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation, (int)mHealthCheckType);
                try
                {
                    // IconName comes from the Limitation after CreateMaintenanceInformation, so it
                    // names the icon for the printer just read.
                    this.printerIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + this.mLimitation.IconName)); ;
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + this.mLimitation.IconName
                                             , "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // Index i follows the category order 0 thermal head, 1 cutter, 2 sensors, 3
                // imminent. This is not the order of the buttons on screen. A null message for a
                // category leaves its icon as it was.
                for (int i = 0; i < 4; i++)
                {
                    InformationMessage Info = new InformationMessage();
                    ErrorType type = ErrorType.Unknown;
                    if (Info.CreateHealthCheckInfoMessage(mMaintenanceInformation, mCurrentPrinterType, i, ref type) != null)
                    {
                        if (i == 0)
                        {
                            if(type == ErrorType.Information)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if(type == ErrorType.Alert)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if(type == ErrorType.NoError)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if(type == ErrorType.Error)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.ThermalIcon.Source = null;

                        }
                        else if (i == 1)
                        {
                            if (type == ErrorType.Information)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.CutterIcon.Source = null;

                        }
                        else if (i == 2)
                        {
                            if (type == ErrorType.Information)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.SensorIcon.Source = null;

                        }
                        else if (i == 3)
                        {
                            if (type == ErrorType.Information)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.ImminentIcon.Source = null;

                        }
                    }
                }

                // Unlocking comes last, so the buttons and Closing stay blocked until the UI is
                // fully updated.
                this.mIsCommunicating = false;
                this.mBaseWindow.LockCommunicationMode(mIsCommunicating);
                this.ProgressLabel.Content = "";
                this.AppProgressBar.Visibility = Visibility.Hidden;
            }));

        }

        /// <summary>
        /// Only binary export is available once raw data exists from a printer read. It is reshaped
        /// per printer type before writing.
        /// </summary>
        private void ExportAsBin()
        {
            if (mLimitation.RawMaintenanceData == null)
            {
                // No data
                MessageBox.Show(mBaseWindow, "Maintenance Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Binary files (*.bin)|*.bin";
            if (saveFileDialog.ShowDialog() == true)
            {
                byte[] exportdata = this.mLimitation.ModifyBinaryExportData(mCurrentPrinterType, mLimitation.RawMaintenanceData);
                if (exportdata == null)
                {
                    MessageBox.Show(mBaseWindow, "Failed to create saved data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                try
                {
                    // The extension is appended when missing. For example "log" becomes "log.bin"
                    // and "LOG.BIN" is kept as is. The comparison ignores case.
                    if (String.Equals(".bin", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        ZALDEFENFile.WriteBinary(saveFileDialog.FileName, exportdata, false);
                    }
                    else
                    {
                        ZALDEFENFile.WriteBinary(saveFileDialog.FileName + ".bin", exportdata, false);
                    }
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

        }

        /// <summary>
        /// Writes all four categories into one text file. The first is written with Create, which
        /// truncates an existing file, and the others are written with Append, so the order is
        /// fixed at 0..3.
        /// </summary>
        private void ExportAsReadableFile()
        {
            if (mLimitation.RawMaintenanceData == null)
            {
                // No data
                MessageBox.Show(mBaseWindow, "Maintenance Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            InformationMessage mInformationMessage = new InformationMessage();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text Files (*.txt)|*.txt";
            if (saveFileDialog.ShowDialog() == true)
            {
                string name = "";
                if (String.Equals(".txt", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                {
                    name = saveFileDialog.FileName;
                }
                else
                {
                    name = saveFileDialog.FileName + ".txt";
                }
                try
                {

                    // Any exception, including one partway through, shows the same message and can
                    // leave a partially written file.
                    for (int i = 0; i < 4; i++)
                    {
                        var ReadableData = mInformationMessage.CreateHealthCheckInfoMessage(mMaintenanceInformation, mCurrentPrinterType, i);
                        if (ReadableData == null)
                        {
                            if (i == 0) { new System.IO.FileStream(name, System.IO.FileMode.Create).Close(); }
                            continue;
                        }
                        TextRange ReadableDataRange = new TextRange(ReadableData.ContentStart, ReadableData.ContentEnd);
                        System.IO.FileStream fileStream;
                        fileStream = (i == 0) ? new System.IO.FileStream(name, System.IO.FileMode.Create) : new System.IO.FileStream(name, System.IO.FileMode.Append);
                        ReadableDataRange.Save(fileStream, DataFormats.Text);
                        fileStream.Close();
                    }


                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Builds maintenance information from a saved .bin file instead of the printer. The
        /// printer type is taken from the file, not from the current selection.
        /// </summary>
        private void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Binary files (*.bin)|*.bin";
            if (openFileDialog.ShowDialog() == true)
            {
                byte[] importdata = ZALDEFENFile.ReadBinary(openFileDialog.FileName);
                // A null result means the data could not be parsed, and GetLastError may explain
                // why.
                PrinterMaintenanceInformation maintenanceInformation = this.mLimitation.CreateMaintenanceInformationFromLog(importdata);
                if (maintenanceInformation == null)
                {
                    if (mLimitation.GetLastError() == String.Empty)
                    {
                        MessageBox.Show(mBaseWindow, "Fail to create maintenance information.\nPlease make sure the file is not corrupted"
                                , "Import Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                    }
                    else
                    {
                        MessageBox.Show(mBaseWindow, this.mLimitation.GetLastError()
                                  , "Import Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    return;
                }
                // The type is set before rendering, because the message builder depends on it.
                mCurrentPrinterType = maintenanceInformation.Printer;
                mMaintenanceInformation = maintenanceInformation;
                this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation , (int)mHealthCheckType);
                try
                {
                    this.printerIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + this.mLimitation.IconName)); ;
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + this.mLimitation.IconName
                                             , "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Uses the same category-to-icon mapping as Reload: 0 thermal, 1 cutter, 2 sensor,
                // 3 imminent.
                for (int i = 0; i < 4; i++)
                {
                    InformationMessage Info = new InformationMessage();
                    ErrorType type = ErrorType.Unknown;
                    if (Info.CreateHealthCheckInfoMessage(mMaintenanceInformation, mCurrentPrinterType, i, ref type) != null)
                    {
                        if (i == 0)
                        {
                            if (type == ErrorType.Information)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.ThermalIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.ThermalIcon.Source = null;

                        }
                        else if (i == 1)
                        {
                            if (type == ErrorType.Information)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.CutterIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.CutterIcon.Source = null;

                        }
                        else if (i == 2)
                        {
                            if (type == ErrorType.Information)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.SensorIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.SensorIcon.Source = null;

                        }
                        else if (i == 3)
                        {
                            if (type == ErrorType.Information)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Info.png"));
                            else if (type == ErrorType.Alert)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Alert.png"));
                            else if (type == ErrorType.NoError)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Check.png"));
                            else if (type == ErrorType.Error)
                                this.ImminentIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Error.png"));
                            else
                                this.ImminentIcon.Source = null;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights the chosen category button and resets the other three to the inactive system
        /// brush. A button outside the four changes nothing.
        /// </summary>
        private void DisableButton(Button ButtonName)
        {
            BrushConverter converter = new BrushConverter();
            
            if (ButtonName.Equals(this.ThermalHeadButton))
            {
                this.ThermalHeadButton.Background = (Brush)converter.ConvertFrom("#FFFFC6B6");
                this.CutterButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.SensorsButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.ImminentButton.Background = SystemColors.InactiveSelectionHighlightBrush;

            }
            else if (ButtonName.Equals(this.CutterButton))
            {
                this.CutterButton.Background = (Brush)converter.ConvertFrom("#FFFFC6B6");
                this.ThermalHeadButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.SensorsButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.ImminentButton.Background = SystemColors.InactiveSelectionHighlightBrush;
            }
            else if (ButtonName.Equals(this.SensorsButton))
            {
                this.SensorsButton.Background = (Brush)converter.ConvertFrom("#FFFFC6B6");
                this.ThermalHeadButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.CutterButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.ImminentButton.Background = SystemColors.InactiveSelectionHighlightBrush;
            }
            else if (ButtonName.Equals(this.ImminentButton))
            {
                this.ImminentButton.Background = (Brush)converter.ConvertFrom("#FFFFC6B6");
                this.ThermalHeadButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.CutterButton.Background = SystemColors.InactiveSelectionHighlightBrush;
                this.SensorsButton.Background = SystemColors.InactiveSelectionHighlightBrush;
            }

        }

        /// <summary>
        /// Shows a placeholder, opens the setting dialog modally (mode 1), then starts the first
        /// read. The lock is set on the UI thread before the worker starts, so clicks made in
        /// between are ignored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FlowDocument viewer = new FlowDocument();

            Paragraph p = new Paragraph();
            p.Inlines.Add("No Data");
            viewer.Blocks.Add(p);

            HealthPredictionTextBox.Document = viewer;
            this.DisableButton(ImminentButton);
            TitleLabel.Content = "Analyze Printer Condition Based on Error Occurrences";
            // ShowDialog blocks here, so communication starts only after the dialog is closed.
            SettingWindow window = new SettingWindow(1);
            window.Owner = mBaseWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();

            // Lock client
            mIsCommunicating = true;
            mBaseWindow.LockCommunicationMode(mIsCommunicating);
            Thread mThread = new System.Threading.Thread(this.Reload);
            mThread.Start();
        }

        private void Button_Click_Event(object sender, RoutedEventArgs e)
        {
            // Every button is ignored while a read is in progress, including Back. This keeps the
            // control from closing under the worker thread.
            if (mIsCommunicating == false)
            {
                // Back to MainMenu
                if ((sender as Button).Equals(this.backButton))
                {
                    // The handlers are detached before closing, so the base window no longer calls
                    // into this control after it has been removed.
                    mBaseWindow.OnPrinterListSelectionChanged -= this.ParentWindow_OnPrinterListSelectionChanged;
                    mBaseWindow.Closing -= this.ParentWindow_OnClosing;
                    mBaseWindow.CloseUserControl(this);
                }

                if ((sender as Button).Equals(this.menuButton))
                {
                    // Left click opens the button's context menu directly, as a right click would.
                    this.contextMenu.StaysOpen = true;
                    this.contextMenu.IsOpen = true;
                }

                if ((sender as Button).Equals(this.ThermalHeadButton))
                {
                    mHealthCheckType = HealthCheckType.ThermalHead;
                    this.DisableButton((sender as Button));
                    this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation, (int)mHealthCheckType);
                    this.TitleLabel.Content = "Thermal Head Health Prediction";

                }
                if ((sender as Button).Equals(this.SensorsButton))
                {
                    mHealthCheckType = HealthCheckType.Sensors;
                    this.DisableButton((sender as Button));
                    this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation, (int)mHealthCheckType);
                    this.TitleLabel.Content = "Sensor Health Analysis";

                }
                if ((sender as Button).Equals(this.CutterButton))
                {
                    mHealthCheckType = HealthCheckType.Cutter;
                    this.DisableButton((sender as Button));
                    this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation, (int)mHealthCheckType);
                    this.TitleLabel.Content = "Cutter Health Prediction";

                }
                if ((sender as Button).Equals(this.ImminentButton))
                {
                    mHealthCheckType = HealthCheckType.Imminent;
                    this.DisableButton((sender as Button));
                    this.UpdateHealthPredictionInformationOnGUI(mMaintenanceInformation, (int)mHealthCheckType);
                    this.TitleLabel.Content = "Analyze Printer Condition Based on Error Occurrences";

                }
            }

        }

        private void Menu_Click_Event(object sender, RoutedEventArgs e)
        {
            // Menu actions are ignored during communication, so import, export and reload never
            // overlap with a read.
            if (mIsCommunicating == false)
            {

                if ((sender as MenuItem).Equals(this.ReloadButtonMenu))
                {
                    //Lock client
                    mIsCommunicating = true;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    Thread mThread = new Thread(this.Reload);
                    mThread.Start();
                }
                if ((sender as MenuItem).Equals(this.ExportButtonMenu))
                {
                    this.ExportAsBin();
                }
                if ((sender as MenuItem).Equals(this.ExportReadableFileButtonMenu))
                {
                    this.ExportAsReadableFile();
                }
                if ((sender as MenuItem).Equals(this.ImportButtonMenu))
                {
                    this.Import();

                }
                if ((sender as MenuItem).Equals(this.SettingButtonMenu))
                {
                    // Settings mode 0 is used from the menu. Afterwards the current category is
                    // rebuilt without the ref overload, so the document updates but the colours
                    // and icons keep their previous status.
                    SettingWindow window = new SettingWindow(0);
                    window.Owner = mBaseWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.ShowDialog();

                    InformationMessage printheadmsg = new InformationMessage();
                    var  printheadhealthcheckdata = printheadmsg.CreateHealthCheckInfoMessage(mMaintenanceInformation, mCurrentPrinterType, (int)mHealthCheckType);

                    if (printheadhealthcheckdata == null) { return; }

                   HealthPredictionTextBox.Document = printheadhealthcheckdata;
                }
                if ((sender as MenuItem).Equals(this.ExportXMLButtonMenu))
                {
                    ConsoleParameterWindow consoleParameterWindow = new ConsoleParameterWindow(SubApplication.HealthAnalysis);
                    consoleParameterWindow.Owner = mBaseWindow;
                    consoleParameterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    consoleParameterWindow.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Enforces a single selection. The event for a printer being deselected is ignored.
        /// Selecting a printer clears all the others, and a reload starts only if none is already
        /// running.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            BaseWindow window = Application.Current.MainWindow as BaseWindow;
            if (!window.AllPrinterList[Index].IsSelected)
            {
                return;
            }
            // The selection is applied even during communication. Only the reload is skipped.
            for (int i = 0; i < window.AllPrinterList.Count; i++)
            {
                window.AllPrinterList[i].IsSelected = false;
            }
            window.AllPrinterList[Index].IsSelected = true;
            window.UpdatePrinterListSelection();
            if (mIsCommunicating == false)
            {
                //Lock client
                mIsCommunicating = true;
                mBaseWindow.LockCommunicationMode(mIsCommunicating);
                Thread mThread = new Thread(this.Reload);
                mThread.Start();
            }
        }

        /// <summary>
        /// Closing the main window is cancelled while a worker read is running, because its queued
        /// callbacks still touch this control.
        /// </summary>
        private void ParentWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (mIsCommunicating)
            {
                e.Cancel = true;
            }
        }
    }
}
