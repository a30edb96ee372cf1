using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using EvveNex;
using ValviRia;

using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;

namespace JaldeRio.FirmwareDownload
{
    /// <summary>
    /// FWDLUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FWDLUserControl : UserControl
    {
        public static SolidColorBrush FirmwareDownloadColor { get; } = new SolidColorBrush(Color.FromRgb(233, 139, 042));

        private BaseWindow mBaseWindow;
        private ZALDEFENLog mLog;
        private ZALDEFENInterface mZaldefenIf;

        private Limitation mLimitation;

        private bool mIsCommunicating;

        public ObservableCollection<FirmwareInformation> AllFileInfoList { get; set; }

        bool mIsForceIPLDownloadEnabled;

        /// <summary>
        /// These shared images are reused for the check state of the force IPL button.
        /// </summary>
        private static BitmapImage mCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/Checked.png"));
        private static BitmapImage mUnCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/UnChecked.png"));

        public FWDLUserControl()
        {
            InitializeComponent();

            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mLog = mBaseWindow.ZALDEFENLog;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;

            mLimitation = new Limitation(mLog);

            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;
            mBaseWindow.Closing += ParentWindow_OnClosing;

            AllFileInfoList = new ObservableCollection<FirmwareInformation>();

        }

        //Call from Buttons_Click
        private void Download(bool IsForceIPLDownloadEnabled, bool IsConfirmed = false)
        {

            bool IsOnline = false;

            // While a download runs, a second start is ignored.
            if (mIsCommunicating)
            {
                return;
            }

            if (AllFileInfoList.Count == 0)
            {
                MessageBox.Show(mBaseWindow, "There is no download file", "Download Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The first call only asks for confirmation. A Yes re-enters with IsConfirmed true,
            // and that call does the work.
            if (!IsConfirmed)
            {
                if (MessageBox.Show(mBaseWindow, "Are you sure start the download?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Download(IsForceIPLDownloadEnabled, true);
                }
                return;
            }


            mLog.Trace((uint)FuncNo.Download, Sign.ExtFuncStart, "Start Download");

            var printerList = mBaseWindow.GetSelectedPrinterList();

            int totalCount = 0;

            // Calc Total Download Count
            foreach (var fileInfo in AllFileInfoList)
            {
                foreach (var printerInfo in printerList)
                {
                    // Online mode is queried only when force IPL download is off. With force IPL
                    // on, IsOnline stays false for every file and printer.
                    if (!IsForceIPLDownloadEnabled)
                    {
                        IsOnline = mLimitation.IsOnlineMode(printerInfo, mZaldefenIf);
                    }

                    // Each supported file/printer pair adds one step to the total bar. Example: 3
                    // files, 1 printer and 2 supported files give totalCount = 2.
                    totalCount += mLimitation.IsSupport(IsOnline, fileInfo, printerInfo) ? 1 : 0;
                }

                // Progress marks from the previous run are cleared before the new run starts.
                fileInfo.Progress = CurrentProgress.None;

                // Resetting ItemsSource to null and back makes the grid rebuild its rows, so the
                // changed Progress values are shown.
                DataGridFileList.ItemsSource = null;
                DataGridFileList.ItemsSource = AllFileInfoList;
            }

            // The no-support check comes before the printer-count check, so with several printers
            // selected and nothing supported, only the no-support message appears.
            if (totalCount == 0)
            {
                mLog.Trace((uint)FuncNo.Download, Sign.ExtFuncEnd, "End. No Download");
                MessageBox.Show(mBaseWindow, "No Support File/Printer", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only one printer may be flashed per run.
            if (printerList.Count > 1)
            {
                mLog.Trace((uint)FuncNo.Download, Sign.ExtFuncEnd, "End. More than one printer are selected. No Download");
                MessageBox.Show("More than one printer are selected. Please select only one printer", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            mLog.Trace((uint)FuncNo.Download, Sign.ExtFuncEnd, "Execute Async Method");
            // The work runs off the UI thread, so every control update goes through
            // Dispatcher.Invoke. Invoke is synchronous, so each update finishes before the next
            // download step starts.
            Task.Factory.StartNew(() =>
            {
                int downloadProgCount = 0;          // Download Progression Counter

                try
                {
                    // <Prologue>
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Display Wait Mode
                        LockCommunicationMode(true);
                    }));
                    mLog.Trace((uint)FuncNo.Download, Sign.Other, "Start Async Mode. TotalCount=" + totalCount);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Display Progress Bars
                        ProgBarOneDownload.Visibility = System.Windows.Visibility.Visible;
                        ProgBarTotalDownload.Visibility = System.Windows.Visibility.Visible;

                        // Initialize
                        ProgBarOneDownload.Value = 0.0;
                        ProgBarTotalDownload.Value = 0.0;

                        // Set Total Bar MaxValue
                        ProgBarTotalDownload.Maximum = totalCount;
                    }));

                    // Download Firmware
                    foreach (var fileInfo in AllFileInfoList)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            fileInfo.Progress = CurrentProgress.OnGoing;
                            DataGridFileList.ItemsSource = null;
                            DataGridFileList.ItemsSource = AllFileInfoList;
                        }));



                        foreach (var printerInfo in printerList)
                        {
                            // IsOnline still holds the value from the last printer checked in the
                            // counting loop. When force IPL is on it is never assigned and stays
                            // false. The same value has to reach IsSupport here as in the count,
                            // or the total bar maximum will not match the number of increments.
                            if (mLimitation.IsSupport(IsOnline, fileInfo, printerInfo))
                            {
                                // oneTimeCount is the number of DownloadProcedure calls for this
                                // pair, and each call advances the per-file bar by one.
                                int oneTimeCount = mLimitation.GetOneTimeCount(IsOnline, fileInfo, printerInfo);

                                mLog.Verbose((uint)FuncNo.Download, Sign.Other, string.Format("Start Download={0}, OneTimeCount={1}", fileInfo.Name, oneTimeCount));

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Initialize OneDownload Progress Bar
                                    ProgBarOneDownload.Value = 0.0;
                                    ProgBarOneDownload.Maximum = oneTimeCount;
                                }));

                                // x is passed through as the step index, counting 0 up to
                                // oneTimeCount - 1.
                                for (int x = 0; x < oneTimeCount; x++)
                                {
                                    mLimitation.DownloadProcedure(IsOnline, fileInfo, printerInfo, mZaldefenIf, x);

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // OneDownload Progress Bar ++
                                        ProgBarOneDownload.Value += 1;
                                    }));
                                }
                                mLog.Verbose((uint)FuncNo.Download, Sign.Other, "End Download");

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Total Download Progress Bar ++
                                    ProgBarTotalDownload.Value += 1;
                                }));
                            }
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            fileInfo.Progress = CurrentProgress.Finished;
                            DataGridFileList.ItemsSource = null;
                            DataGridFileList.ItemsSource = AllFileInfoList;
                        }));
                        downloadProgCount++;
                    }   // foreach (AllFileInfoList)
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Display Finish Msg
                        MessageBox.Show(mBaseWindow, "End All Download", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                        ProgBarOneDownload.Visibility = System.Windows.Visibility.Hidden;
                        ProgBarTotalDownload.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
                catch (Exception err)
                {
                    // <Error>

                    mLog.CrtErr((uint)FuncNo.Download, Sign.SignCrtError, string.Format("Exception: {0}(0x{1:X8})", err.Message, err.HResult));
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // downloadProgCount is raised only after a file finishes, so it equals the
                        // index of the file being downloaded when the exception was thrown.
                        // Example: a failure on the third file leaves the count at 2, so the row
                        // at index 2 is marked Error.
                        AllFileInfoList[downloadProgCount].Progress = CurrentProgress.Error;
                        DataGridFileList.ItemsSource = null;
                        DataGridFileList.ItemsSource = AllFileInfoList;
                        // Show Error Msg
                        MessageBox.Show(mBaseWindow, err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);

                        ProgBarOneDownload.Visibility = System.Windows.Visibility.Hidden;
                        ProgBarTotalDownload.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
                finally
                {
                    // This runs on success and on failure, so the interface is always finalized
                    // before the wait mode is lifted.
                    mZaldefenIf.Fini();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Undisplay Wait Mode
                        LockCommunicationMode(false);
                    }));
                    mLog.Trace((uint)FuncNo.Download, Sign.SignGenError, "End Async Mode.");
                }
            });
        }

        //Call from Buttons_Click
        private void CloseUserComponent()
        {
            if (mIsCommunicating)
            {
                return;
            }
            mBaseWindow.CloseUserControl(this);
        }

        // Return Values are containing full path of all requested files
        private string[] GetBrowsedPaths()
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Open Firmware Files",
                Filter = "FW Files(*.ipl;*.mfw;*.sfn;*.dfn;*.tbl;*.cfg)|*.ipl;*.mfw;*.sfn;*.dfn;*.tbl;*.cfg",
                Multiselect = true
            };

            // ShowDialog returns a nullable bool, so Cancel and closing the dialog both return
            // null.
            if (ofd.ShowDialog() == true)
            {
                return ofd.FileNames;
            }
            return null;
        }

        //Datagrid Only Element

        //ウィンドウ表示中にしか呼ばれない。
        private void DataGridFileList_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                if (mIsCommunicating)
                {
                    return;
                }
                // Only the column headed " " (the × column) removes a row. A cell change in any
                // other column is ignored.
                if (!DataGridFileList.CurrentColumn.Header.ToString().Equals(" "))
                {
                    return;
                }

                // If no item is current, or the column is null, the exception is swallowed and the
                // list is left unchanged.
                AllFileInfoList.Remove(DataGridFileList.CurrentItem as FirmwareInformation);

                DataGridFileList.ItemsSource = null;
                DataGridFileList.ItemsSource = AllFileInfoList;
            }
            catch (Exception)
            {

            }

        }

        //0以上のファイルのドロップ時
        private void DataGrid_Drop(object sender, DragEventArgs e)
        {
            if (mIsCommunicating)
            {
                return;
            }

            // For drops that are not files, fileList is null and is still passed on to
            // InspectFirmwareFile.
            var fileList = e.Data.GetData(DataFormats.FileDrop) as string[];


            mLimitation.InspectFirmwareFile(fileList, AllFileInfoList);
            DataGridFileList.ItemsSource = null;
            DataGridFileList.ItemsSource = AllFileInfoList;
        }

        //Call from Download()
        private void LockCommunicationMode(bool IsCommunicating)
        {
            // The flag blocks every handler in this control, and the base window applies its own
            // lock from the same value.
            mIsCommunicating = IsCommunicating;
            mBaseWindow.LockCommunicationMode(IsCommunicating);
        }

        //ボタンクリック時
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating)
            {
                return;
            }

            var button = sender as Button;

            if (button.Equals(BtnClose))
            {
                // The handlers are detached before the control closes, so the main window stops
                // calling into this control.
                mBaseWindow.OnPrinterListSelectionChanged -= ParentWindow_OnPrinterListSelectionChanged;
                mBaseWindow.Closing -= ParentWindow_OnClosing;

                CloseUserComponent();
                return;

            }
            if (button.Equals(BtnBrowse))
            {
                var fileList = GetBrowsedPaths();

                if (fileList == null)
                {
                    return;
                }

                mLimitation.InspectFirmwareFile(fileList, AllFileInfoList);
                DataGridFileList.ItemsSource = null;
                DataGridFileList.ItemsSource = AllFileInfoList;
                return;
            }

            // DowbloadBtn Click
            if (button.Equals(BtnDownload))
            {
                Download(mIsForceIPLDownloadEnabled);
                return;
            }

            // MenuBtn Click
            if (button.Equals(MenuButton))
            {
                // Display PopUp(ContextMenu)
                this.contextMenu.StaysOpen = true;
                this.contextMenu.IsOpen = true;
            }

            return;
        }

        private void Menu_Click_Event(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating)
            {
                return;
            }

            var menu = sender as MenuItem;

            //Export XML
            if (menu.Equals(ExportXMLButtonMenu))
            {


                if (AllFileInfoList == null || AllFileInfoList.Count == 0)
                {
                    MessageBox.Show("Please add FW files to proceed.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                new ConsoleParameterWindow(AllFileInfoList)
                {
                    Owner = mBaseWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();

                return;
            }

            return;
        }

        //Client始動時
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            //「FlashROM FirmwareDownload」押下時のみ実行する
            //public FWDLUserControl()では実行の必要はない

            ProgBarOneDownload.Visibility = System.Windows.Visibility.Hidden;
            ProgBarTotalDownload.Visibility = System.Windows.Visibility.Hidden;

            var printerList = mBaseWindow.GetSelectedPrinterList();

            // With no printer selected, the button keeps its initial state.
            if (printerList.Count == 0)
            {
                return;
            }

            //IPL Download可能であることの検査
            if (printerList[0].Interface != PrinterInterface.USB)
            {
                ImgBrushForceIPLEnable.Source = mUnCheckedImg;
                BtnForceIPLEnable.IsEnabled = false;
                mIsForceIPLDownloadEnabled = false;
                return;
            }

            BtnForceIPLEnable.IsEnabled = true;
        }



        //チェックボタンクリック時
        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating)
            {
                return;
            }

            if ((sender as Button).Equals(BtnForceIPLEnable))
            {

                // This toggles only the flag and its picture. Download reads the flag when the
                // Download button is clicked.
                mIsForceIPLDownloadEnabled = !mIsForceIPLDownloadEnabled;


                //ONOFF画像取得
                ImgBrushForceIPLEnable.Source = mIsForceIPLDownloadEnabled ? mCheckedImg : mUnCheckedImg;
                return;
            }
            return;
        }

        //プリンター変更時
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            BaseWindow baseWindow = Application.Current.MainWindow as BaseWindow;

            // Events for a printer that was just deselected are ignored. Only a new selection is
            // processed.
            if (!baseWindow.AllPrinterList[Index].IsSelected)
            {
                return;
            }

            // All printers are cleared first, then only the chosen one is set again, which keeps
            // the selection to a single printer.
            for (int i = 0; i < baseWindow.AllPrinterList.Count; i++)
            {
                baseWindow.AllPrinterList[i].IsSelected = false;
            }

            // Switching to a non-USB printer also turns the force IPL option off. Without this, a
            // choice made for a USB printer would carry over.
            if (baseWindow.AllPrinterList[Index].Interface != PrinterInterface.USB)
            {
                ImgBrushForceIPLEnable.Source = mUnCheckedImg;
                BtnForceIPLEnable.IsEnabled = false;
                mIsForceIPLDownloadEnabled = false;
            }
            else
            {
                BtnForceIPLEnable.IsEnabled = true;
            }

            baseWindow.AllPrinterList[Index].IsSelected = true;

            baseWindow.UpdatePrinterListSelection();
        }

        //他画面を開いている時に、親画面は閉じることが可能
        //FWDLUserControlが開く時に、指定ボタンを押して閉じる
        private void ParentWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While communicating, the main window is kept open so the download is not cut off.
            if (mIsCommunicating)
            {
                e.Cancel = true;
                return;
            }
            return;
        }
    }
}
