using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using EvveNex;

namespace CalriTec.Information
{
    /// <summary>
    /// PrinterInformationUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PrinterInformationUserControl : UserControl
    {
        BaseWindow mBaseWindow;
        ZALDEFENLog mLog;
        ValviRia.ZALDEFENInterface mZaldefenIf;
        Limitation mLimitation;
        PrinterMaintenanceInformation mMaintenanceInformation;
        bool mIsCommunicating = false;
        PrinterType mCurrentPrinterType;

        public PrinterInformationUserControl()
        {
            InitializeComponent();

            // Save pointer to the base window
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mLog = mBaseWindow.ZALDEFENLog;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;
            mLimitation = new Limitation(mLog);

            //HookUp the these Event Handlers to the parent window.
            this.mBaseWindow.OnPrinterListSelectionChanged += new PrinterListEventHandler(this.ParentWindow_OnPrinterListSelectionChanged);
            this.mBaseWindow.Closing += new CancelEventHandler(this.ParentWindow_OnClosing);
        }

        /// <summary>
        /// Runs on the worker thread and blocks it until the bar reaches TargetValue. Each pass
        /// queues one increment on the UI thread and then sleeps 10 ms, so going from 0 to 20 takes
        /// at least 20 passes, about 200 ms. The bar only moves upward; a target below the current
        /// value ends the loop on the first UI callback.
        /// </summary>
        void UpdateProgressBar(int TargetValue)
        {
            bool IsCompleted = false;
            // IsCompleted is written by the dispatcher callback and read here on the worker
            // thread. The loop ends only once a queued callback has seen the bar at or above the
            // target, so a busy UI thread delays the exit.
            while (IsCompleted == false)
            {
                // BeginInvoke does not wait, so several increments can be queued before one runs.
                // Each checks the value again before incrementing, so the bar never passes
                // TargetValue.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (AppProgressBar.Value < TargetValue)
                    {
                        AppProgressBar.Value++;
                    }
                    else
                    {
                        IsCompleted = true;
                    }
                }));

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Each document is built and assigned in turn. If the tally document comes back null, the
        /// configuration box has already been updated and the tally box keeps its old content.
        /// </summary>
        void UpdateMaintenanceInformationOnGUI(PrinterMaintenanceInformation MaintenanceInformation)
        {
            InformationMessage message = new InformationMessage();

            FlowDocument PrinterConfigurationFlowDocument = message.CreatePrinterConfigurationMessage(MaintenanceInformation);
            if (PrinterConfigurationFlowDocument == null)
            {
                return;
            }

            PrinterConfigurationTextBox.Document = PrinterConfigurationFlowDocument;

            FlowDocument TallyInformationFlowDocument = message.CreateTallyInformationMessage(MaintenanceInformation);
            if (TallyInformationFlowDocument == null)
            {
                return;
            }

            TallyTextBox.Document = TallyInformationFlowDocument;
        }

        /// <summary>
        /// Runs on a background thread started by the caller, which has already set
        /// mIsCommunicating and locked communication mode. Every exit path must clear the flag and
        /// unlock through the dispatcher; otherwise the Back button, the menu and window closing
        /// stay blocked.
        /// </summary>
        void Reload()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.AppProgressBar.Value = 0;
                this.AppProgressBar.Visibility = Visibility.Visible;
            }));

            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();
            // Only one printer can be read at a time. The multi-printer case shows an error and
            // stops before any communication.
            if (PrinterList.Count > 1)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    mIsCommunicating = false;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    AppProgressBar.Value = 100;
                    AppProgressBar.Visibility = Visibility.Hidden;
                    MessageBox.Show(mBaseWindow, "More than one printer are selected. Please select only one printer", "Connection Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }));

                return;
            }
            else if (PrinterList.Count == 0)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    AppProgressBar.Visibility = Visibility.Hidden;
                    MessageBox.Show(mBaseWindow, "There is no printer selected", "No Printer Selected", MessageBoxButton.OK, MessageBoxImage.Information);
                    mIsCommunicating = false;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    // Passing null here assumes CreatePrinterConfigurationMessage returns null for
                    // missing data, so the early return leaves both boxes unchanged.
                    UpdateMaintenanceInformationOnGUI(null);
                }));

                return;
            }

            UpdateProgressBar(20);

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ProgressLabel.Content = "Communicating with printer...";
            }));

            // Replaced before the loop, so even a failed read drops the data that was shown
            // before.
            mMaintenanceInformation = new PrinterMaintenanceInformation();

            // The list holds exactly one printer at this point, so the loop runs once and its
            // result becomes the current data.
            foreach (var PrinterInfo in PrinterList)
            {
                PrinterMaintenanceInformation MaintenanceInformation = mLimitation.CreateMaintenanceInformation(PrinterInfo, mZaldefenIf);
                if (MaintenanceInformation == null)
                {
                    UpdateProgressBar(100);

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // An empty last error means the read failed without a reason being
                        // recorded, so a general message is shown instead.
                        if (mLimitation.GetLastError() == string.Empty)
                        {
                            MessageBox.Show(mBaseWindow, "Fail to create maintenance information.\nPlease make sure correct printer is selected", "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        AppProgressBar.Visibility = Visibility.Hidden;
                        mIsCommunicating = false;
                        mBaseWindow.LockCommunicationMode(mIsCommunicating);
                        ProgressLabel.Content = "";
                    }));

                    return;
                }
                else
                {
                    mMaintenanceInformation = MaintenanceInformation;
                }
            }

            UpdateProgressBar(100);

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The type is recorded on the UI thread together with the display. ExportAsBin
                // later uses it, so it always matches the data that was last loaded.
                mCurrentPrinterType = PrinterList[0].Type;
                UpdateMaintenanceInformationOnGUI(mMaintenanceInformation);

                try
                {
                    // The icon name comes from the last CreateMaintenanceInformation call. A name
                    // with no matching resource shows an error but does not stop the screen.
                    printerIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.IconName));
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + mLimitation.IconName, "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                mIsCommunicating = false;
                mBaseWindow.LockCommunicationMode(mIsCommunicating);
                ProgressLabel.Content = "";
                AppProgressBar.Visibility = Visibility.Hidden;
            }));
        }

        void ExportAsBin()
        {
            // RawMaintenanceData is checked rather than mMaintenanceInformation, so export depends
            // on what mLimitation last read or imported.
            if (mLimitation.RawMaintenanceData == null)
            {
                MessageBox.Show(mBaseWindow, "Maintenance Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Binary files (*.bin)|*.bin";
            if (sfd.ShowDialog() == true)
            {
                // The data is converted for the printer type loaded last, whether it came from a
                // live read or from an import.
                byte[] ModifiedBinary = mLimitation.ModifyBinaryExportData(mCurrentPrinterType, mLimitation.RawMaintenanceData);
                if (ModifiedBinary == null)
                {
                    MessageBox.Show(mBaseWindow, "Failed to create saved data", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    //ファイル拡張子の確認
                    if (string.Equals(".bin", System.IO.Path.GetExtension(sfd.FileName), StringComparison.OrdinalIgnoreCase))
                    {
                        //現在の拡張子がbinのとき
                        ZALDEFENFile.WriteBinary(sfd.FileName, ModifiedBinary, false);
                    }
                    else
                    {
                        //現在の拡張子がbin以外のとき
                        ZALDEFENFile.WriteBinary(sfd.FileName + ".bin", ModifiedBinary, false);
                    }
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        void ExportAsReadableFile()
        {
            if (mLimitation.RawMaintenanceData == null)
            {
                MessageBox.Show(mBaseWindow, "Maintenance Data is empty", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Text Files (*.txt)|*.txt";
            if (sfd.ShowDialog() == true)
            {
                //ファイル拡張子の確認
                string FileName = "";
                if (string.Equals(".txt", System.IO.Path.GetExtension(sfd.FileName), StringComparison.OrdinalIgnoreCase))
                {
                    //現在の拡張子がtxtのとき
                    FileName = sfd.FileName;
                }
                else
                {
                    //現在の拡張子がtxt以外のとき
                    FileName = sfd.FileName + ".txt";
                }

                try
                {
                    //Save First Text Box
                    TextRange textRange = new TextRange(PrinterConfigurationTextBox.Document.ContentStart, PrinterConfigurationTextBox.Document.ContentEnd);
                    // The first write uses FileMode.Create, which empties any existing file. The
                    // second write appends, so the tally text follows the configuration text in
                    // one file. An exception between them leaves only the first part on disk, and
                    // the stream is not closed.
                    FileStream stream = new FileStream(FileName, FileMode.Create);
                    textRange.Save(stream, DataFormats.Text);
                    stream.Close();

                    //Save Second Text Box
                    textRange = new TextRange(TallyTextBox.Document.ContentStart, TallyTextBox.Document.ContentEnd);
                    stream = new FileStream(FileName, FileMode.Append);
                    textRange.Save(stream, DataFormats.Text);
                    stream.Close();
                }
                catch
                {
                    MessageBox.Show(mBaseWindow, "Export error. Please make sure the file is not opened.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        void Import()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Binary files (*.bin)|*.bin";
            if (ofd.ShowDialog() == true)
            {
                // Import runs on the UI thread without setting mIsCommunicating, because it only
                // reads a local file and makes no printer connection.
                byte[] Data = ZALDEFENFile.ReadBinary(ofd.FileName);
                PrinterMaintenanceInformation MaintenanceInformation = mLimitation.CreateMaintenanceInformationFromLog(Data);
                if (MaintenanceInformation == null)
                {
                    if (mLimitation.GetLastError() == string.Empty)
                    {
                        MessageBox.Show(mBaseWindow, "Fail to create maintenance information.\nPlease make sure the file is not corrupted", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show(mBaseWindow, mLimitation.GetLastError(), "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // The printer type is taken from the log itself, not from the current
                    // selection, so a later export matches the imported data.
                    mCurrentPrinterType = MaintenanceInformation.Printer;
                    mMaintenanceInformation = MaintenanceInformation;
                    UpdateMaintenanceInformationOnGUI(mMaintenanceInformation);

                    try
                    {
                        printerIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/" + mLimitation.IconName));
                    }
                    catch
                    {
                        MessageBox.Show(mBaseWindow, "Could not find printer icon :pack://application:,,,/Pictures/" + mLimitation.IconName, "Internal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        #region // Event //
        private void Button_Click_Event(object sender, RoutedEventArgs e)
        {
            // While a read is running, Back and Menu do nothing, so the control cannot close or
            // start a second operation in the middle of a read.
            if (mIsCommunicating == false)
            {
                if ((sender as System.Windows.Controls.Button).Equals(backButton))
                {
                        //Unhook the Event Handlers
                    this.mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(this.ParentWindow_OnPrinterListSelectionChanged);
                    this.mBaseWindow.Closing -= new CancelEventHandler(this.ParentWindow_OnClosing);

                        // Return to the main settings page.
                    this.mBaseWindow.CloseUserControl(this);
                }

                if ((sender as System.Windows.Controls.Button).Equals(menuButton))
                {
                    contextMenu.StaysOpen = true;
                    contextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// For an Ethernet printer, sign-in must succeed before any data is read. The loop repeats
        /// only after a wrong password. Cancelling the dialog, a missing MAC address, or no TCP
        /// response all close the control.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();
            if ((PrinterList.Count > 0) && (PrinterList[0].Interface == PrinterInterface.Ethernet))
            {
                bool IsConnect = false;
                while (IsConnect == false)
                {
                    string Mac = mLimitation.GetEthernetMacAddress(PrinterList[0], mZaldefenIf);
                    if (Mac == "")
                    {
                        MessageBox.Show(mBaseWindow, "Unable to retrieve MAC Address information from the printer", "Communication Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(this.ParentWindow_OnPrinterListSelectionChanged);
                        this.mBaseWindow.Closing -= new CancelEventHandler(this.ParentWindow_OnClosing);
                        this.mBaseWindow.CloseUserControl(this);
                        return;
                    }

                    SignInInformation signInInfo = null;
                    SignInWindow windowSignIn = new SignInWindow(Mac);
                    windowSignIn.Owner = this.mBaseWindow;
                    windowSignIn.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The dialog reports its result through this callback. If it closes without
                    // raising it, signInInfo stays null, which counts as a cancel.
                    windowSignIn.SignInInfo += (SignInInformation value) =>
                    {
                        signInInfo = value;
                    };

                    windowSignIn.ShowDialog();
                    if (signInInfo == null)
                    {
                        this.mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(this.ParentWindow_OnPrinterListSelectionChanged);
                        this.mBaseWindow.Closing -= new CancelEventHandler(this.ParentWindow_OnClosing);
                        this.mBaseWindow.CloseUserControl(this);
                        return;
                    }
                    // HTTP Basic authentication against the printer's IP address is checked first,
                    // with a timeout of 100000. TCP authentication is tried only after it
                    // succeeds.
                    if (!mZaldefenIf.ConfirmHttpBasicAuthentication("http://" + PrinterList[0].EthernetInterface.EthernetInformation.IPAddress, signInInfo.UserName, signInInfo.Password, 100000))
                    {
                        MessageBox.Show(mBaseWindow, "Incorrect user name or password", "Sign In Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // A return value of zero or less means there was no response, which closes
                        // the control. A positive value with IsConnect still false means the
                        // printer rejected the credentials, and the loop asks again.
                        int ret = mLimitation.TCPAuthentification(PrinterList[0], mZaldefenIf, signInInfo.UserName, signInInfo.Password, ref IsConnect);
                        if (ret <= 0)
                        {
                            MessageBox.Show(mBaseWindow, "TCP authentification failed. Unable to retrieve any response from the printer.", "Sign In Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            this.mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(this.ParentWindow_OnPrinterListSelectionChanged);
                            this.mBaseWindow.Closing -= new CancelEventHandler(this.ParentWindow_OnClosing);
                            this.mBaseWindow.CloseUserControl(this);
                            return;
                        }
                        else if (IsConnect == false)
                        {
                            MessageBox.Show(mBaseWindow, "Sign in failed. \nPlease make sure that the password has been set and the input username and password are both correct.", "Sign In Failed", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }

            // Placeholder text stays until the background read fills both boxes.
            FlowDocument flowDoc = new FlowDocument();
            Paragraph para = new Paragraph();
            para.Inlines.Add("No Data");
            flowDoc.Blocks.Add(para);
            PrinterConfigurationTextBox.Document = flowDoc;

            flowDoc = new FlowDocument();
            para = new Paragraph();
            para.Inlines.Add("No Data");
            flowDoc.Blocks.Add(para);
            TallyTextBox.Document = flowDoc;

            // The flag is set before the thread starts, so clicks, selection changes and window
            // closing are blocked from the very first moment.
            mIsCommunicating = true;
            mBaseWindow.LockCommunicationMode(mIsCommunicating);
            Thread communicate = new Thread(Reload);
            communicate.Start();
        }

        private void Menu_Click_Event(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating == false)
            {
                if ((sender as System.Windows.Controls.MenuItem).Equals(ReloadButtonMenu))
                {
                    mIsCommunicating = true;
                    mBaseWindow.LockCommunicationMode(mIsCommunicating);
                    Thread communicate = new Thread(Reload);
                    communicate.Start();
                }

                if ((sender as System.Windows.Controls.MenuItem).Equals(ExportButtonMenu))
                {
                    ExportAsBin();
                }

                if ((sender as System.Windows.Controls.MenuItem).Equals(ExportReadableFileButtonMenu))
                {
                    ExportAsReadableFile();
                }

                if ((sender as System.Windows.Controls.MenuItem).Equals(ImportButtonMenu))
                {
                    Import();
                }

                if ((sender as System.Windows.Controls.MenuItem).Equals(ExportXMLButtonMenu))
                {
                    // Opens as a modal window and does not use the data loaded on this screen.
                    ConsoleParameterWindow windowConsoleParameter = new ConsoleParameterWindow(SubApplication.Information);
                    windowConsoleParameter.Owner = mBaseWindow;
                    windowConsoleParameter.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    windowConsoleParameter.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The selection is forced to a single printer. Deselect events are ignored, and selecting
        /// one printer clears all the others before a reload. No reload starts while one is
        /// running, but the selection still changes.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            BaseWindow parentWindow = Application.Current.MainWindow as BaseWindow;
            if (parentWindow.AllPrinterList[Index].IsSelected == false)
            {
                return;
            }

            for (int i = 0; i < parentWindow.AllPrinterList.Count; i++)
            {
                parentWindow.AllPrinterList[i].IsSelected = false;
            }

            parentWindow.AllPrinterList[Index].IsSelected = true;
            parentWindow.UpdatePrinterListSelection();

            if (mIsCommunicating == false)
            {
                mIsCommunicating = true;
                mBaseWindow.LockCommunicationMode(mIsCommunicating);
                Thread communicate = new Thread(Reload);
                communicate.Start();
            }
        }
        #endregion // Event //

        /// <summary>
        /// Cancelling the close keeps the worker thread from calling Dispatcher.BeginInvoke on a
        /// window that has already closed.
        /// </summary>
        private void ParentWindow_OnClosing(object sender, CancelEventArgs e)
        {
                //Do not close while data acquisition is in progress
            if (this.mIsCommunicating == true)
            {
                e.Cancel = true;
            }
        }
    }
}
