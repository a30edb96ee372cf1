using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using EvveNex;
using Microsoft.Win32;
using ValviRia;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// Image download screen: the image list (browsed files and the logos read back from the
    /// printer), logo download, print and delete, the logo and watermark settings and Export XML
    /// </summary>
    public partial class ImgDLUserControl : UserControl
    {
        private BaseWindow mBaseWindow;
        private ZALDEFENInterface mZaldefenIf;
        private ZALDEFENLog mLog;
        private Limitation mLimitation;
        private ObservableCollection<ImageInformation> mImages = new ObservableCollection<ImageInformation>();

        public ImgDLUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fields are filled on Loaded. A handler running before it would find them null.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mZaldefenIf = mBaseWindow.ZALDEFENInterface;
            mLog = mBaseWindow.ZALDEFENLog;
            mLimitation = new Limitation(mLog);
            DataGridImageList.ItemsSource = mImages;
        }

        private PrinterInformation SelectedPrinter()
        {
            // Exactly one selected printer is required. None or several shows a message and gives
            // null.
            List<PrinterInformation> printers = mBaseWindow.GetSelectedPrinterList();
            if (printers.Count != 1)
            {
                MessageBox.Show(mBaseWindow, "Please select one printer", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            return printers[0];
        }

        private void Refresh()
        {
            // Resetting ItemsSource makes the grid rebuild rows whose properties changed in place.
            DataGridImageList.ItemsSource = null;
            DataGridImageList.ItemsSource = mImages;
        }

        /// <summary>
        /// Builds the method's command for the printer and sends it step by step
        /// </summary>
        private bool Send(PrinterInformation Printer, MethodType Method, ZALDEFENImageConvertor Convertor, ParameterOption Option)
        {
            // Both checks run before anything is sent, and either one failing shows the same
            // message.
            if (!mLimitation.IsSupport(Method, Printer, Convertor, Option) || !mLimitation.IsExecutable(Printer))
            {
                MessageBox.Show(mBaseWindow, "Not supported by this printer", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            int count = mLimitation.GetPredictedSendingCount(Printer);
            // The bar counts completed steps, reaching Maximum only when the last step returns.
            ProgBarSend.Maximum = count;
            try
            {
                for (int step = 0; step < count; step++)
                {
                    // A throw in any step skips the rest, calls Fini and returns false.
                    mLimitation.SendProcedure(Printer, mZaldefenIf, step);
                    ProgBarSend.Value = step + 1;
                }
            }
            catch (Exception ex)
            {
                mZaldefenIf.Fini();
                MessageBox.Show(mBaseWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The logos stored in the printer, with their top and bottom logo settings, in place of
        /// those read before, and the memory left
        /// </summary>
        private void ReadFromPrinter(PrinterInformation Printer)
        {
            // Logos read earlier are removed first so a second read does not list them twice.
            // Browsed images stay. ToList takes a copy because the collection changes inside the
            // loop.
            foreach (ImageInformation image in mImages.Where(i => i.IsFromPrinter).ToList())
                mImages.Remove(image);
            mLimitation.RetrieveDownloadedImageList(Printer, mZaldefenIf, mImages);
            MemoryText.Text = string.Format("Memory left: Flash {0} / {1} bytes, RAM {2} bytes",
                mLimitation.RetrieveRemainingMemorySize(Printer, mZaldefenIf, MemoryDestination.FlashMemory),
                mLimitation.RetrieveMemoryCapacity(Printer, mZaldefenIf),
                mLimitation.RetrieveRemainingMemorySize(Printer, mZaldefenIf, MemoryDestination.RAM));
        }

        private ParameterOption OptionOf(ImageInformation Image)
        {
            ParameterOption option = new ParameterOption();
            option.DownloadLogoParameters = Image.DownloadLogoParameters;
            // Print and delete address the logo by the same memory and key codes it was downloaded
            // with.
            option.PrintDownloadedLogoParameters.Memory = option.DeleteDownloadedLogoParameters.Memory = Image.DownloadLogoParameters.Memory;
            option.PrintDownloadedLogoParameters.Key1 = option.DeleteDownloadedLogoParameters.Key1 = Image.DownloadLogoParameters.Key1;
            option.PrintDownloadedLogoParameters.Key2 = option.DeleteDownloadedLogoParameters.Key2 = Image.DownloadLogoParameters.Key2;
            return option;
        }

        /// <summary>
        /// Key codes, destination and conversion of a browsed image through AddImageWindow
        /// </summary>
        /// <returns>true when the window was left with OK</returns>
        private bool EditImage(ImageInformation Image, bool IsAddMode)
        {
            // The key pairs of every other image, browsed or read back, go to the window as
            // occupied.
            List<int[]> occupied = mImages.Where(i => i != Image).Select(i => new[] { i.KeyCode1, i.KeyCode2 }).ToList();
            AddImageWindow window = new AddImageWindow(Image.DownloadLogoParameters, Image.FilePath, occupied, IsAddMode, mBaseWindow.GetSelectedPrinterList().FirstOrDefault(), mZaldefenIf, mLog);
            window.Owner = mBaseWindow;
            window.ShowDialog();
            if (window.Result != MessageBoxResult.OK)
                return false;

            Image.DownloadLogoParameters = window.LogoParameter;
            Image.KeyCode1 = (int)window.LogoParameter.Key1;
            Image.KeyCode2 = (int)window.LogoParameter.Key2;
            Image.Destination = (int)window.LogoParameter.Memory;
            // Destinations above 1 share the second list entry: 0 selects entry 0, while 1 and 3
            // both select entry 1.
            Image.Memory = Image.MemoryDestinationList[Math.Min(Image.Destination, 1)];
            Image.Conversion = (int)window.LogoParameter.Conversion;
            // The preview is converted again with the settings just chosen.
            Image.ConvertedImage = Image.ImageConvertor.GetConvertImage(window.LogoParameter.Conversion, window.LogoParameter.MonoConvTHValue);
            return true;
        }

        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            // The selection may be null, and every branch that reads it checks first.
            ImageInformation selected = DataGridImageList.SelectedItem as ImageInformation;
            PrinterInformation printer;

            if (sender == BtnClose)
            {
                mBaseWindow.CloseUserControl(this);
            }
            else if (sender == MenuButton)
            {
                MenuButton.ContextMenu.IsOpen = true;
            }
            else if (sender == BtnAdd)
            {
                OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "Image files|*.bmp;*.jpg;*.jpeg;*.tif;*.tiff;*.png" };
                if (dialog.ShowDialog() == true)
                {
                    // Images that InspectBrowsedImageFile appends start at index first. Each goes
                    // through the window and is dropped if cancelled. ToList takes a copy because
                    // removal changes the collection.
                    int first = mImages.Count;
                    mLimitation.InspectBrowsedImageFile(dialog.FileNames, mImages);
                    foreach (ImageInformation image in mImages.Skip(first).ToList())
                    {
                        if (!EditImage(image, true))
                            mImages.Remove(image);
                    }
                }
            }
            else if (sender == BtnEdit && selected != null && !selected.IsFromPrinter)
            {
                EditImage(selected, false);
            }
            else if (sender == BtnRemove && selected != null)
            {
                mImages.Remove(selected);
            }
            else if (sender == BtnRead && (printer = SelectedPrinter()) != null)
            {
                ReadFromPrinter(printer);
            }
            else if (sender == BtnDownload && (printer = SelectedPrinter()) != null)
            {
                // Every browsed image is converted again and sent in turn. A failure marks only
                // that image Error, and the loop goes on.
                foreach (ImageInformation image in mImages.Where(i => !i.IsFromPrinter))
                {
                    image.ImageConvertor.GetConvertImage(image.DownloadLogoParameters.Conversion, image.DownloadLogoParameters.MonoConvTHValue);
                    image.Progress = Send(printer, MethodType.DownloadLogo, image.ImageConvertor, OptionOf(image)) ? CurrentProgress.Finished : CurrentProgress.Error;
                }
            }
            else if (sender == BtnPrint && selected != null && (printer = SelectedPrinter()) != null)
            {
                // Logos already in the printer are printed by key codes. Browsed images are
                // converted and sent as an image to print.
                if (selected.IsFromPrinter)
                    Send(printer, MethodType.PrintLogo, null, OptionOf(selected));
                else
                {
                    selected.ImageConvertor.GetConvertImage(selected.DownloadLogoParameters.Conversion, selected.DownloadLogoParameters.MonoConvTHValue);
                    Send(printer, MethodType.PrintImage, selected.ImageConvertor, OptionOf(selected));
                }
            }
            else if (sender == BtnDelete && selected != null && selected.IsFromPrinter && (printer = SelectedPrinter()) != null)
            {
                // The row is removed only when the delete was sent without error.
                if (Send(printer, MethodType.DeleteLogo, null, OptionOf(selected)))
                    mImages.Remove(selected);
            }
            else if ((sender == SetTopLogoMenu || sender == SetBottomLogoMenu || sender == SetWatermarkMenu) && (selected == null || !selected.IsFromPrinter))
            {
                MessageBox.Show(mBaseWindow, "Please select a logo read from the printer", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (sender == SetTopLogoMenu && (printer = SelectedPrinter()) != null)
            {
                // the dialog edits the selected logo's own setting, which then names that logo
                TopLogoSettingParameter parameter = selected.TopLogoSettingParameters;
                parameter.Key1 = (uint)selected.KeyCode1;
                parameter.Key2 = (uint)selected.KeyCode2;
                SetTopLogoWindow window = new SetTopLogoWindow(parameter) { Owner = mBaseWindow };
                window.ShowDialog();
                if (window.Result == MessageBoxResult.OK)
                {
                    // Choosing OK always enables the setting, whatever the dialog left in
                    // IsEnable. A successful send is followed by a fresh read so the grid shows
                    // the new settings.
                    parameter.IsEnable = true;
                    if (Send(printer, MethodType.TopLogoSetting, null, new ParameterOption { TopLogoSettingParameters = parameter }))
                        ReadFromPrinter(printer);
                }
            }
            else if (sender == SetBottomLogoMenu && (printer = SelectedPrinter()) != null)
            {
                BottomLogoSettingParameter parameter = selected.BottomLogoSettingParameters;
                parameter.Key1 = (uint)selected.KeyCode1;
                parameter.Key2 = (uint)selected.KeyCode2;
                SetBottomLogoWindow window = new SetBottomLogoWindow(parameter) { Owner = mBaseWindow };
                window.ShowDialog();
                if (window.Result == MessageBoxResult.OK)
                {
                    parameter.IsEnable = true;
                    if (Send(printer, MethodType.BottomLogoSetting, null, new ParameterOption { BottomLogoSettingParameters = parameter }))
                        ReadFromPrinter(printer);
                }
            }
            else if (sender == SetWatermarkMenu && (printer = SelectedPrinter()) != null)
            {
                WatermarkSettingParameter parameter = selected.WatermarkSettingParameters;
                parameter.Key1 = (uint)selected.KeyCode1;
                parameter.Key2 = (uint)selected.KeyCode2;
                SetWatermarkWindow window = new SetWatermarkWindow(parameter) { Owner = mBaseWindow };
                window.ShowDialog();
                if (window.Result == MessageBoxResult.OK)
                {
                    parameter.IsEnable = true;
                    // The list is not read again after this send, so the grid keeps the settings
                    // read before.
                    Send(printer, MethodType.WatermarkOption, null, new ParameterOption { WatermarkSettingParameters = parameter });
                }
            }
            else if (sender == ExportXMLMenu)
            {
                // only browsed images have a file to convert for the job
                new ConsoleParameterWindow(new ObservableCollection<ImageInformation>(mImages.Where(i => !i.IsFromPrinter))) { Owner = mBaseWindow }.ShowDialog();
            }
            // Every click ends with a grid rebuild, including clicks that changed nothing.
            Refresh();
        }
    }
}
