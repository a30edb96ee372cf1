/*
 * The main menu that is shown inside the base window. A left click on a feature border swaps the
 * window's content for the firmware or image download control. On load it selects the first
 * printer. It also subscribes to printer selection changes so that at most one printer stays
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeRio;
using BaseWindowSystem.WindowComponents;

namespace JaldeRio
{
    /// <summary>
    /// Interaction logic for MainMenuUserControl.xaml
    /// </summary>
    public partial class MainMenuUserControl : UserControl
    {
        private BaseWindow mBaseWindow;
        public MainMenuUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One handler serves both borders; the sender is compared with each named border, and
        /// other buttons or borders do nothing.
        /// </summary>
        private void Features_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var mParent = Application.Current.MainWindow as BaseWindow;

            if (e.ChangedButton == MouseButton.Left)
            {
                if ((sender as Border).Equals(BorderFirmwareDownload))
                {
                    FirmwareDownload.FWDLUserControl NewUserControl = new FirmwareDownload.FWDLUserControl();
                    mParent.ShowUserControl(NewUserControl);
                }
                else if ((sender as Border).Equals(BorderImageDownload))
                {//Image Download
                    ImageDownload.ImgDLUserControl NewUserControl = new ImageDownload.ImgDLUserControl();
                    mParent.ShowUserControl(NewUserControl);
                }
            }
        }

        /// <summary>
        /// Only a newly selected printer triggers work: every flag is cleared, Index is set again,
        /// and the window refreshes. For example, with printers 0 and 2 selected and Index 2, only
        /// 2 stays selected. A deselection returns without changes.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            var mParent = Application.Current.MainWindow as BaseWindow;

            if (mParent.AllPrinterList[Index].IsSelected == false)
            {
                return;
            }
            for (int i = 0; i < mParent.AllPrinterList.Count; i++)
            {
                mParent.AllPrinterList[i].IsSelected = false;
            }
            mParent.AllPrinterList[Index].IsSelected = true;
            mParent.UpdatePrinterListSelection();
        }

        /// <summary>
        /// The window is looked up here, not in the constructor, because the control is created
        /// before the window that hosts it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mBaseWindow = Application.Current.MainWindow as BaseWindow;

            // An empty list leaves nothing selected.
            if (mBaseWindow.AllPrinterList.Count > 0)
            {
                mBaseWindow.AllPrinterList[0].IsSelected = true;
                mBaseWindow.UpdatePrinterListSelection();
            }
            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;
        }
    }
}
