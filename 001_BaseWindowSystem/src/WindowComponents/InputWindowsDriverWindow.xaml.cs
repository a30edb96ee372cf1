using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using ZALDEFENCommon = BaseWindowSystem.ZALDEFENCommon;
using ValviRia;
using EvveNex;

namespace BaseWindowSystem.WindowComponents
{
    /// <summary>
    /// Interaction logic for InputWindowsDriverWindow.xaml
    /// </summary>
    public partial class InputWindowsDriverWindow : Window
    {
        //メンバ変数
        private ZALDEFENLog mLog;
        private ZALDEFENInterface mZaldefenIf;
        private int mId;
        private PrinterInformation mPrtInfo;
        private bool mIsAddClicked;

        //プロパティ
        public PrinterInformation PrinterInformation
        {
            get
            {
                return mPrtInfo;
            }
        }

        //メソッド
        public InputWindowsDriverWindow(ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf, PrinterInformation PrtInfo, int Id = -1)
        {
            InitializeComponent();

            mLog = Log;
            mZaldefenIf = ZaldefenIf;
            // Keeps the existing Id only when editing a Windows driver printer; otherwise the
            // caller's Id, default -1, is used.
            mId = ((PrtInfo == null) || (PrtInfo.WindowsDriverInterface == null)) ? Id : PrtInfo.Id;
            CmbBoxPrinterName.ItemsSource = ZaldefenIf.GetInstalledPrinterNameList();
            // Preselects the first installed printer; with none installed the index stays -1 and
            // Add shows an error instead.
            CmbBoxPrinterName.SelectedIndex = 0;

            if ((PrtInfo != null) && (PrtInfo.WindowsDriverInterface != null))
            {
                // A stored printer name that is no longer installed matches nothing and leaves the
                // combo box with no selection.
                CmbBoxPrinterName.SelectedValue = PrtInfo.WindowsDriverInterface.PrinterName;

                //編集用ウィンドウへ変更
                BtnAddPrinter.Content = "Use the Printer";
            }
        }

        /// <summary>
        /// ボタン押下時に配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            if (!((mIsAddClicked = (sender as Button).Equals(BtnAddPrinter))))
            {
                Close();
                return;
            }

            if (CmbBoxPrinterName.SelectedIndex < 0)
            {
                MessageBox.Show("Please select the Printer Name", "Windows Driver Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            WindowsDriverInformation Info = new WindowsDriverInformation(CmbBoxPrinterName.SelectedValue as string);

            // Non-null only after an earlier Add, in which case the same object is updated and
            // refreshed instead of being recreated.
            if (mPrtInfo != null)
            {
                mPrtInfo.IsSelected = true;
                mPrtInfo.WindowsDriverInterface = Info;
                mPrtInfo.UpdatePrinterInformation(mZaldefenIf);
            }
            else
            {
                mPrtInfo = new PrinterInformation(Info, mId, mZaldefenIf);
            }
            Close();
        }

        /// <summary>
        /// Closeイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Drops the interface reference unless the window was closed through the Add button.
            mZaldefenIf = mIsAddClicked ? mZaldefenIf : null;
        }
    }
}
