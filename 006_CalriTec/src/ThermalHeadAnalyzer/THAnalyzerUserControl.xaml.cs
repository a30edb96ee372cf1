using BaseWindowSystem.WindowComponents;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvveNex;

namespace CalriTec.ThermalHeadAnalyzer
{
    public partial class THAnalyzerUserControl : UserControl
    {
        /// <summary>
        /// Brush in the analyzer's colour, shared through a static property so other screens can
        /// use the same colour.
        /// </summary>
        public static SolidColorBrush THAnalyzerColor { get; } = new SolidColorBrush(System.Windows.Media.Color.FromRgb(77, 83, 222));

        #region Private Parameters

        private BaseWindow mBaseWindow;
        private ZALDEFENLog mLog;
        private ValviRia.ZALDEFENInterface mZaldefenIf;
        private Limitation mLimitation;
        private ThermalHeadData mThermalHeadData;
        private bool mIsCommunicating;
        private BaseWindowSystem.PrinterType mCurrentPrinterType;

        #endregion Private Parameters

        /// <summary>
        /// Assumes the application's main window is a BaseWindow, because its log, printer
        /// interface and events are used straight away. The two handlers hooked here are removed
        /// again when Back is pressed.
        /// </summary>
        public THAnalyzerUserControl()
        {
            InitializeComponent();

            mBaseWindow = System.Windows.Application.Current.MainWindow as BaseWindow;
            mLog = mBaseWindow.ZALDEFENLog;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;
            mLimitation = new Limitation(mLog);
            mBaseWindow.OnPrinterListSelectionChanged += new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
            mBaseWindow.Closing += new CancelEventHandler(ParentWindow_OnClosing);
        }

        /// <summary>
        /// Blocks the calling thread until the bar reaches TargetValue. It posts one step to the UI
        /// thread every 10 ms, so going from 0 to 20 takes at least about 200 ms. It must run off
        /// the UI thread: the loop sleeps while waiting for work queued to that same dispatcher.
        /// The loop ends once the UI thread sees the bar at or past the target, so a target at or
        /// below the current value finishes after one post.
        /// </summary>
        private void UpdateProgressBar(int TargetValue)
        {
            bool IsCompleted = false;
            while (IsCompleted == false)
            {
                Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    if (AppProgressBar.Value < TargetValue)
                    {
                        AppProgressBar.Value++;
                    }
                    else
                    {
                        // Written on the UI thread and read by the waiting worker loop through the
                        // shared closure variable.
                        IsCompleted = true;
                    }
                }));
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs on a worker thread started by Window_Loaded, the Reload menu item or a printer
        /// selection change. Every control access is therefore sent through the Dispatcher.
        /// mIsCommunicating is only cleared inside those queued actions, so the screen stays locked
        /// until the last UI update has run.
        /// </summary>
        private void Reload()
        {
            var selectedPrinterList = mBaseWindow.GetSelectedPrinterList();

            // Exactly one printer must be selected. Both early exits release the communication
            // lock that the caller took before starting this thread.
            if (selectedPrinterList.Count > 1)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    mIsCommunicating = false;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    System.Windows.MessageBox.Show(mBaseWindow, "More than one printer are selected. Please select only one printer", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                }));

                return;
            }
            else if (selectedPrinterList.Count == 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    System.Windows.MessageBox.Show(mBaseWindow, "There is no printer selected", "No Printer Selected", MessageBoxButton.OK, MessageBoxImage.Information);
                    mIsCommunicating = false;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                }));

                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                AppProgressBar.Value = 0;
                AppProgressBar.Visibility = Visibility.Visible;
                ProgressLabel.Content = "Communicating with printer...";
            }));

            UpdateProgressBar(20);

            // The count checks above leave exactly one printer, so this loop body runs once. That
            // is why selectedPrinterList[0] below refers to the same printer as prtInfo.
            foreach (var prtInfo in selectedPrinterList)
            {
                var data = mLimitation.GetThermalHeadDotInformation(prtInfo, mZaldefenIf);
                // A null result means the read or conversion failed. If the Limitation object
                // recorded no error text, a generic message is shown instead. The bar is still run
                // to 100 before it is hidden.
                if (data == null)
                {
                    UpdateProgressBar(100);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (mLimitation.GetLastError() == string.Empty)
                        {
                            System.Windows.MessageBox.Show(mBaseWindow, "Fail to convert thermal head dots information.\nPlease make sure correct printer is selected", "Load Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Load Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        AppProgressBar.Visibility = Visibility.Hidden;
                        mIsCommunicating = false;
                        mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        ProgressLabel.Content = "";
                    }));

                    return;
                }

                UpdateProgressBar(60);
                // Assigned before the graph action is queued, because that action reads the field
                // when it runs on the UI thread.
                mThermalHeadData = data;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Axis range is the wider of the allowed limits and the measured extremes,
                    // with a 100 margin on each side. The lower margin is dropped when it would go
                    // below zero. Example: MinResistance 500 and ActualMinResistance 620 give a
                    // lower bound of 400. MaxResistance 900 and ActualMaxResistance 950 give an
                    // upper bound of 1050. A lower value of 60 stays at 60.
                    int minResToDisplay = 0, maxResToDisplay = 0;
                    if (mThermalHeadData.MinResistance < mThermalHeadData.ActualMinResistance)
                    {
                        if (mThermalHeadData.MinResistance - 100 >= 0)
                        {
                            minResToDisplay = mThermalHeadData.MinResistance - 100;
                        }
                        else
                        {
                            minResToDisplay = mThermalHeadData.MinResistance;
                        }
                    }
                    else
                    {
                        if (mThermalHeadData.ActualMinResistance - 100 >= 0)
                        {
                            minResToDisplay = mThermalHeadData.ActualMinResistance - 100;
                        }
                        else
                        {
                            minResToDisplay = mThermalHeadData.ActualMinResistance;
                        }
                    }

                    if (mThermalHeadData.MaxResistance > mThermalHeadData.ActualMaxResistance)
                    {
                        maxResToDisplay = mThermalHeadData.MaxResistance + 100;
                    }
                    else
                    {
                        maxResToDisplay = mThermalHeadData.ActualMaxResistance + 100;
                    }

                    ThermalHeadGraphUserControl graphUC = new ThermalHeadGraphUserControl(mThermalHeadData.DotResistances, minResToDisplay, maxResToDisplay, mThermalHeadData.MinResistance, mThermalHeadData.MaxResistance);
                    // Replaces the previous graph rather than stacking a new one on each reload.
                    this.GridGraph.Children.Clear();
                    this.GridGraph.Children.Add(graphUC);
                }));

                UpdateProgressBar(100);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Remembered so that a later binary export prepares the data for this
                    // printer's type.
                    mCurrentPrinterType = selectedPrinterList[0].Type;
                    MaxResistanceLabel.Content = ": " + mThermalHeadData.ActualMaxResistance.ToString();
                    MinResistanceLabel.Content = ": " + mThermalHeadData.ActualMinResistance.ToString();
                    DotFailureLabel.Content = ": " + mThermalHeadData.DotFailures.ToString() + " dot(s)";
                    OkPercentageLabel.Content = ": " + mThermalHeadData.Percentage.ToString() + "%";

                    // A missing icon resource is reported but does not stop the rest of the screen
                    // from updating.
                    try
                    {
                        BitmapImage iconImage = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.GetIconName(prtInfo.Type)));
                        printerIcon.Source = iconImage;
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + mLimitation.GetIconName(prtInfo.Type), "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    AppProgressBar.Visibility = Visibility.Hidden;
                    mIsCommunicating = false;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    ProgressLabel.Content = "";
                }));
            }
        }

        /// <summary>
        /// Exports the raw bytes of the current reading after Limitation has adjusted them for the
        /// printer type. That type comes either from the last reload or from the last imported
        /// file.
        /// </summary>
        private void ExportAsBin()
        {
            if (mThermalHeadData == null)
            {
                System.Windows.MessageBox.Show(mBaseWindow, "No Data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Binary files (*.bin)|*.bin";

            if (saveFileDialog.ShowDialog() == true)
            {
                var dataToSave = mLimitation.ModifyBinaryExportData(mCurrentPrinterType, mThermalHeadData.RawData);
                if (dataToSave == null)
                {
                    System.Windows.MessageBox.Show(mBaseWindow, "Failed to create saved data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    // Adds the .bin extension only when the chosen name does not already end with
                    // it, ignoring case.
                    if (String.Equals(".bin", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        EvveNex.ZALDEFENFile.WriteBinary(saveFileDialog.FileName, dataToSave, false);
                    }
                    else
                    {
                        EvveNex.ZALDEFENFile.WriteBinary(saveFileDialog.FileName + ".bin", dataToSave, false);
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void ExportAsCSV()
        {
            if (mThermalHeadData == null)
            {
                System.Windows.MessageBox.Show(mBaseWindow, "No Data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Comma-Separated Values File (*.csv)|*.csv";

            if (saveFileDialog.ShowDialog() == true)
            {
                // Writes a header row, then one "index,resistance" row per dot, with indexes
                // counted from 0 in DotResistances order.
                var csv = new StringBuilder();
                int index = 0;
                csv.AppendLine(string.Format("{0},{1}", "Dot Index", "Resistance Value"));
                foreach (var dotResistance in mThermalHeadData.DotResistances)
                {
                    var i = index.ToString();
                    var r = dotResistance.ToString();
                    var line = string.Format("{0},{1}", i, r);
                    csv.AppendLine(line);
                    index++;
                }

                try
                {
                    // Adds the .csv extension only when the chosen name does not already end with
                    // it, ignoring case.
                    if (String.Equals(".csv", System.IO.Path.GetExtension(saveFileDialog.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        File.WriteAllText(saveFileDialog.FileName, csv.ToString());
                    }
                    else
                    {
                        File.WriteAllText(saveFileDialog.FileName + ".csv", csv.ToString());
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread without the progress bar or the communication lock. The printer
        /// type is not taken from the current selection; it is deduced from the file contents.
        /// </summary>
        private void ImportFromBin()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Binary files (*.bin)|*.bin";
            if (openFileDialog.ShowDialog() == true)
            {
                byte[] dataLoadedFromBin = ZALDEFENFile.ReadBinary(openFileDialog.FileName);
                ThermalHeadData dataFromBin = new ThermalHeadData();
                BaseWindowSystem.PrinterType deducedPrinterType = default(BaseWindowSystem.PrinterType);
                dataFromBin = mLimitation.GetThermalHeadDotInformationFromBinFile(dataLoadedFromBin, ref deducedPrinterType);

                // On failure the previously shown reading and printer type are left unchanged.
                if (dataFromBin == null)
                {
                    if (mLimitation.GetLastError() == string.Empty)
                    {
                        System.Windows.MessageBox.Show(mBaseWindow, "Fail to analyze dot resistances data.\nPlease make sure the file is not corrupted", "Import Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Import Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    return;
                }

                mThermalHeadData = dataFromBin;

                // Uses the same axis-range rule as Reload: the wider of the limits and measured
                // extremes, with a 100 margin and no negative lower bound.
                int minResToDisplay = 0, maxResToDisplay = 0;
                if (mThermalHeadData.MinResistance < mThermalHeadData.ActualMinResistance)
                {
                    if (mThermalHeadData.MinResistance - 100 >= 0)
                    {
                        minResToDisplay = mThermalHeadData.MinResistance - 100;
                    }
                    else
                    {
                        minResToDisplay = mThermalHeadData.MinResistance;
                    }
                }
                else
                {
                    if (mThermalHeadData.ActualMinResistance - 100 >= 0)
                    {
                        minResToDisplay = mThermalHeadData.ActualMinResistance - 100;
                    }
                    else
                    {
                        minResToDisplay = mThermalHeadData.ActualMinResistance;
                    }
                }

                if (mThermalHeadData.MaxResistance > mThermalHeadData.ActualMaxResistance)
                {
                    maxResToDisplay = mThermalHeadData.MaxResistance + 100;
                }
                else
                {
                    maxResToDisplay = mThermalHeadData.ActualMaxResistance + 100;
                }

                ThermalHeadGraphUserControl graphUC = new ThermalHeadGraphUserControl(mThermalHeadData.DotResistances, minResToDisplay, maxResToDisplay, mThermalHeadData.MinResistance, mThermalHeadData.MaxResistance);
                this.GridGraph.Children.Clear();
                this.GridGraph.Children.Add(graphUC);
                MaxResistanceLabel.Content = ": " + mThermalHeadData.ActualMaxResistance.ToString();
                MinResistanceLabel.Content = ": " + mThermalHeadData.ActualMinResistance.ToString();
                DotFailureLabel.Content = ": " + mThermalHeadData.DotFailures.ToString() + " dot(s)";
                OkPercentageLabel.Content = ": " + mThermalHeadData.Percentage.ToString() + "%";

                try
                {
                    BitmapImage iconImage = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.GetIconName(deducedPrinterType)));
                    printerIcon.Source = iconImage;
                }
                catch
                {
                    System.Windows.MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + mLimitation.GetIconName(deducedPrinterType), "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // Later binary exports use the type deduced from this file, not the type of the
                // selected printer.
                mCurrentPrinterType = deducedPrinterType;
            }
        }

        /// <summary>
        /// Renders the control through a VisualBrush into a DrawingVisual, so the image starts at
        /// the origin wherever the control sits in its parent. At 96 DPI the pixel size equals
        /// ActualWidth and ActualHeight in device-independent units, truncated to whole pixels. An
        /// existing file is overwritten.
        /// </summary>
        private void SaveControlImage(FrameworkElement control, string filename)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(control);
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(control);
                dc.DrawRectangle(vb, null, new Rect(bounds.Size));
            }

            int width = (int)control.ActualWidth;
            int height = (int)control.ActualHeight;
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);

            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(bitmap));

            using (Stream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                pngImage.Save(fileStream);
            }
        }

        /// <summary>
        /// The lock is set on the UI thread before the worker starts. This means clicks and window
        /// closing are already refused while the first read is in progress.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mIsCommunicating = true;
            mBaseWindow.LockCommunicationMode(mIsCommunicating);
            var thr = new Thread(Reload);
            thr.Start();
        }

        private void Button_Click_Event(object sender, RoutedEventArgs e)
        {
            // Every button is ignored while a printer read is in progress.
            if (mIsCommunicating == false)
            {
                if ((sender as Button).Equals(backButton))
                {
                    // Removing a newly created delegate works because delegates compare equal by
                    // target and method. This keeps the closed screen from reacting to the parent
                    // window's events.
                    mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
                    mBaseWindow.Closing -= new CancelEventHandler(ParentWindow_OnClosing);
                    mBaseWindow.CloseUserControl(this);
                }

                if ((sender as Button).Equals(menuButton))
                {
                    // Opens the menu on a normal left click, not only on right click.
                    contextMenu.StaysOpen = true;
                    contextMenu.IsOpen = true;
                }
            }
        }

        private void Menu_Click_Event(object sender, RoutedEventArgs e)
        {
            // Menu actions are ignored while a read is in progress. This keeps an import or export
            // from overlapping with a worker that is replacing mThermalHeadData.
            if (mIsCommunicating == false)
            {
                if ((sender as MenuItem).Equals(ReloadButtonMenu))
                {
                    mIsCommunicating = true;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    var thr = new Thread(Reload);
                    thr.Start();
                }
                if ((sender as MenuItem).Equals(ExportBinButtonMenu))
                {
                    ExportAsBin();
                }
                if ((sender as MenuItem).Equals(ExportCSVButtonMenu))
                {
                    ExportAsCSV();
                }
                if ((sender as MenuItem).Equals(ImportButtonMenu))
                {
                    ImportFromBin();
                }
                if ((sender as MenuItem).Equals(ExportXMLButtonMenu))
                {

                    var UC = new ConsoleParameterWindow(SubApplication.ThermalHeadAnalyzer)
                    {
                        Owner = mBaseWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };
                    UC.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Keeps the printer list to a single selection. Events for a printer being deselected are
        /// ignored. Selecting one printer clears all the others and starts a reload, unless a
        /// reload is already running.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            BaseWindow baseWindow = System.Windows.Application.Current.MainWindow as BaseWindow;

            if (!(baseWindow.AllPrinterList[Index].IsSelected == true))
            {
                return;
            }

            for (int i = 0; i < baseWindow.AllPrinterList.Count; i++)
            {
                baseWindow.AllPrinterList[i].IsSelected = false;
            }

            baseWindow.AllPrinterList[Index].IsSelected = true;
            baseWindow.UpdatePrinterListSelection();
            if (mIsCommunicating == false)
            {
                mIsCommunicating = true;
                mBaseWindow.LockCommunicationMode(mIsCommunicating);
                var thr = new Thread(Reload);
                thr.Start();
            }
        }

        private void ParentWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Keeps the main window open while a worker thread is still talking to the printer.
            if (mIsCommunicating == true)
            {
                e.Cancel = true;
            }
        }
    }
}
