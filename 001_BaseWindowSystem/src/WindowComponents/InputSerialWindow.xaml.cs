using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using ZALDEFENCommon = BaseWindowSystem.ZALDEFENCommon;
using ValviRia;
using EvveNex;

namespace BaseWindowSystem.WindowComponents
{
    /// <summary>
    /// Interaction logic for InputSerialWindow.xaml
    /// </summary>
    public partial class InputSerialWindow : Window
    {
        //フィールド
        private ZALDEFENLog mLog;
        /// <summary>
        /// Set to null when the window closes without Add, so a closed, cancelled dialog keeps no
        /// reference to the interface.
        /// </summary>
        private ZALDEFENInterface mZaldefenIf;
        private int mId;
        /// <summary>
        /// Stays null when the window is opened for editing as well, so Add builds a new
        /// PrinterInformation from mId rather than updating the one passed in.
        /// </summary>
        private PrinterInformation mPrtInfo;
        private bool mIsAddClicked;

        /// <summary>
        /// Each setting keeps a button list and a value list that must stay index-aligned: button i
        /// selects value i, so adding a choice means adding to both lists in the same position.
        /// </summary>
        private BaudRate mSelectedBaudRateVal;
        private List<Button> mBaudRateBtnList;
        private List<BaudRate> mBaudRateValList;

        private DataBits mSelectedDataBitVal;
        private List<Button> mDataBitBtnList;
        private List<DataBits> mDataBitValList;

        private Parity mSelectedParityVal;
        private List<Button> mParityBtnList;
        private List<Parity> mParityValList;

        private StopBits mSelectedStopBitVal;
        private List<Button> mStopBitBtnList;
        private List<StopBits> mStopBitValList;

        private Handshake mSelectedFlowControlVal;
        private List<Button> mFlowControlBtnList;
        private List<Handshake> mFlowControlValList;

        //プロパティ
        public PrinterInformation PrinterInformation
        {
            get
            {
                return mPrtInfo;
            }
        }

        //メソッド
        public InputSerialWindow(ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf, PrinterInformation PrtInfo, int Id = -1)
        {
            InitializeComponent();

            mLog = Log;
            mZaldefenIf = ZaldefenIf;
            // When editing an existing serial printer its own Id is kept; otherwise the caller's
            // Id is used, which defaults to -1.
            mId = ((PrtInfo == null) || (PrtInfo.SerialInterface == null)) ? Id : PrtInfo.Id;
            CmbBoxComPortNumber.ItemsSource = ZaldefenIf.GetExistingSerialPortList();
            // Selects the first port so Add works without a choice; with no ports the index stays
            // -1 and the Add check rejects it.
            CmbBoxComPortNumber.SelectedIndex = 0;

            //初期化（選択系ボタンリスト）
            mSelectedBaudRateVal = BaudRate.B115200;
            mBaudRateBtnList = new List<Button>() { BtnBaudRate115200, BtnBaudRate57600, BtnBaudRate38400, BtnBaudRate19200, BtnBaudRate9600 };
            mBaudRateValList = new List<BaudRate>() { BaudRate.B115200, BaudRate.B57600, BaudRate.B38400, BaudRate.B19200, BaudRate.B9600 };

            mSelectedDataBitVal = DataBits.Bit8;
            mDataBitBtnList = new List<Button>() { BtnDataBit8bit, BtnDataBit7bit };
            mDataBitValList = new List<DataBits>() { DataBits.Bit8, DataBits.Bit7 };

            mSelectedParityVal = Parity.None;
            mParityBtnList = new List<Button>() { BtnParityNone, BtnParityOdd, BtnParityEven };
            mParityValList = new List<Parity>() { Parity.None, Parity.Odd, Parity.Even };

            mSelectedStopBitVal = StopBits.One;
            mStopBitBtnList = new List<Button>() { BtnStopBit1bit, BtnStopBit2bit };
            mStopBitValList = new List<StopBits>() { StopBits.One, StopBits.Two };

            // READY/BUSY is mapped to Handshake.RequestToSend, so that is the default flow control
            // for a new printer.
            mSelectedFlowControlVal = Handshake.RequestToSend;
            mFlowControlBtnList = new List<Button>() { BtnFlowReady, BtnFlowXOn, BtnFlowNone };
            mFlowControlValList = new List<Handshake>() { Handshake.RequestToSend, Handshake.XOnXOff, Handshake.None };

            if ((PrtInfo != null) && (PrtInfo.SerialInterface != null))
            {
                // If the stored port is no longer in the list, SelectedValue finds no match and
                // the combo box is left with no selection, so Add asks for a port.
                CmbBoxComPortNumber.SelectedValue = PrtInfo.SerialInterface.PortNumber;

                for (int i = 0; i < mBaudRateValList.Count; i++)
                {
                    mBaudRateBtnList[i].Foreground =
                        (mBaudRateValList[i] == PrtInfo.SerialInterface.BaudRate) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mBaudRateBtnList[i].Background =
                        (mBaudRateValList[i] == PrtInfo.SerialInterface.BaudRate) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    // The stored value is taken even if no button matches it, leaving every button
                    // unhighlighted while that value is still saved on Add.
                    mSelectedBaudRateVal = PrtInfo.SerialInterface.BaudRate;
                }

                for (int i = 0; i < mDataBitValList.Count; i++)
                {
                    mDataBitBtnList[i].Foreground =
                        (mDataBitValList[i] == PrtInfo.SerialInterface.DataBits) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mDataBitBtnList[i].Background =
                        (mDataBitValList[i] == PrtInfo.SerialInterface.DataBits) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedDataBitVal = PrtInfo.SerialInterface.DataBits;
                }

                for (int i = 0; i < mParityValList.Count; i++)
                {
                    mParityBtnList[i].Foreground =
                        (mParityValList[i] == PrtInfo.SerialInterface.Parity) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mParityBtnList[i].Background =
                        (mParityValList[i] == PrtInfo.SerialInterface.Parity) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedParityVal = PrtInfo.SerialInterface.Parity;
                }

                for (int i = 0; i < mStopBitValList.Count; i++)
                {
                    mStopBitBtnList[i].Foreground =
                        (mStopBitValList[i] == PrtInfo.SerialInterface.StopBits) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mStopBitBtnList[i].Background =
                        (mStopBitValList[i] == PrtInfo.SerialInterface.StopBits) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedStopBitVal = PrtInfo.SerialInterface.StopBits;
                }

                for (int i = 0; i < mFlowControlValList.Count; i++)
                {
                    mFlowControlBtnList[i].Foreground =
                        (mFlowControlValList[i] == PrtInfo.SerialInterface.FlowControl) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mFlowControlBtnList[i].Background =
                        (mFlowControlValList[i] == PrtInfo.SerialInterface.FlowControl) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedFlowControlVal = PrtInfo.SerialInterface.FlowControl;
                }

                //編集用ウィンドウへ変更
                this.Title = "Edit Serial Printer";
                BtnAddPrinter.Content = "Edit";
            }
        }

        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            // Records whether Add was pressed before closing, because Window_Closed reads
            // mIsAddClicked to decide whether to drop the interface reference.
            if (!((mIsAddClicked = (sender as Button).Equals(BtnAddPrinter))))
            {
                Close();
                return;
            }

            if (CmbBoxComPortNumber.SelectedIndex < 0)
            {
                MessageBox.Show("Please select the Serial Port", "Serial Port Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            bool IsVCOMPort = false;
            // A port counts as virtual only when the VCOM service is running and the chosen port
            // equals one of the two assigned ports, compared ignoring case.
            if (ZALDEFENInterface.IsRunningVCOMService())
            {
                string AssignedStatusPort = ZALDEFENInterface.GetAssignedVCOMPort(2214, 40960);
                string AssignedSerialPort = ZALDEFENInterface.GetAssignedVCOMPort(2214, 40961);

                if ((CmbBoxComPortNumber.SelectedValue as string).Equals(AssignedStatusPort, System.StringComparison.InvariantCultureIgnoreCase)
                    || (CmbBoxComPortNumber.SelectedValue as string).Equals(AssignedSerialPort, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    IsVCOMPort = true;
                }
            }

            SerialInterfaceInformation Info
                = new SerialInterfaceInformation(CmbBoxComPortNumber.SelectedValue as string, mSelectedBaudRateVal,
                mSelectedDataBitVal, mSelectedParityVal, mSelectedStopBitVal, mSelectedFlowControlVal, IsVCOMPort);

            // Only non-null if Add ran before; then the existing object is updated in place and
            // re-registered rather than replaced.
            if (mPrtInfo != null)
            {
                mPrtInfo.IsSelected = true;
                mPrtInfo.SerialInterface = Info;
                mPrtInfo.UpdatePrinterInformation(mZaldefenIf);
            }
            else
            {
                mPrtInfo = new PrinterInformation(Info, mId, mZaldefenIf);
            }
            Close();
        }

        /// <summary>
        /// The Tag of the pressed button picks which group is updated; within that group only the
        /// pressed button is highlighted and its value stored, and the other groups are left
        /// unchanged.
        /// </summary>
        private void RadioButtons_Click(object sender, RoutedEventArgs e)
        {
            string ButtonTag = (sender as Button).Tag.ToString();
            if (ButtonTag.Equals("BaudRate"))
            {
                for (int i = 0; i < mBaudRateBtnList.Count; i++)
                {
                    mBaudRateBtnList[i].Foreground = (sender as Button).Equals(mBaudRateBtnList[i]) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mBaudRateBtnList[i].Background = (sender as Button).Equals(mBaudRateBtnList[i]) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedBaudRateVal = (sender as Button).Equals(mBaudRateBtnList[i]) ? mBaudRateValList[i] : mSelectedBaudRateVal;
                }
            }

            if (ButtonTag.Equals("DataBit"))
            {
                for (int i = 0; i < mDataBitBtnList.Count; i++)
                {
                    mDataBitBtnList[i].Foreground = (sender as Button).Equals(mDataBitBtnList[i]) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mDataBitBtnList[i].Background = (sender as Button).Equals(mDataBitBtnList[i]) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedDataBitVal = (sender as Button).Equals(mDataBitBtnList[i]) ? mDataBitValList[i] : mSelectedDataBitVal;
                }
            }

            if (ButtonTag.Equals("Parity"))
            {
                for (int i = 0; i < mParityBtnList.Count; i++)
                {
                    mParityBtnList[i].Foreground = (sender as Button).Equals(mParityBtnList[i]) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mParityBtnList[i].Background = (sender as Button).Equals(mParityBtnList[i]) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedParityVal = (sender as Button).Equals(mParityBtnList[i]) ? mParityValList[i] : mSelectedParityVal;
                }
            }

            if (ButtonTag.Equals("StopBit"))
            {
                for (int i = 0; i < mStopBitBtnList.Count; i++)
                {
                    mStopBitBtnList[i].Foreground = (sender as Button).Equals(mStopBitBtnList[i]) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mStopBitBtnList[i].Background = (sender as Button).Equals(mStopBitBtnList[i]) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedStopBitVal = (sender as Button).Equals(mStopBitBtnList[i]) ? mStopBitValList[i] : mSelectedStopBitVal;
                }
            }

            if (ButtonTag.Equals("FlowControl"))
            {
                for (int i = 0; i < mFlowControlBtnList.Count; i++)
                {
                    mFlowControlBtnList[i].Foreground = (sender as Button).Equals(mFlowControlBtnList[i]) ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
                    mFlowControlBtnList[i].Background = (sender as Button).Equals(mFlowControlBtnList[i]) ? ZALDEFENCommon.BaseWindowBlue : ZALDEFENCommon.WhiteBrush;
                    mSelectedFlowControlVal = (sender as Button).Equals(mFlowControlBtnList[i]) ? mFlowControlValList[i] : mSelectedFlowControlVal;
                }
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            mZaldefenIf = mIsAddClicked ? mZaldefenIf : null;
        }
    }
}
