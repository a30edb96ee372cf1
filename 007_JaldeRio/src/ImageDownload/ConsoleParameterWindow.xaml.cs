using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using EvveNex;
using ValviRia;
using Util = BaseWindowSystem.ZALDEFENCommon;
using System.Xml.Linq;

namespace JaldeRio.ImageDownload
{
    public partial class ConsoleParameterWindow : Window
    {
        private ObservableCollection<ImageInformation> mBrowsedImages { get; set; }
        /// <summary>
        /// The order matters, because the export maps index 0 to TRST_P1X and everything else to
        /// TRST_P2X.
        /// </summary>
        private string[] mTargetPrinter = { "TRST-P1X", "TRST-P2X" };


        public ConsoleParameterWindow(ObservableCollection<ImageInformation> BrosedImages)
        {
            this.InitializeComponent();

            this.mBrowsedImages = BrosedImages;

            this.TargetPrinterCB.ItemsSource = mTargetPrinter;
            // The first model is preselected, so the export always has a target unless the
            // selection is cleared.
            this.TargetPrinterCB.SelectedIndex = 0;
            
        }



        /// <summary>   Event handler. Called by PrintDownloadLogoCB for click events. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>   Handles button click operation in each window. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //
            // Immediate
            //
            if ((sender as Button).Equals(BtnOutput))
            {
                //
                // Please select Target Printer
                //
                if (this.TargetPrinterCB.SelectedItem == null)
                    return;


                //
                // Output
                //   Ask filename
                //   Create XDocument through LINQ TO XML
                //
                Microsoft.Win32.SaveFileDialog Sfd = new Microsoft.Win32.SaveFileDialog();
                Sfd.Filter = "XML files (*.xml)|*.xml";
                if (Sfd.ShowDialog() == true)
                {
                    //
                    // Preparation
                    //
                    PrinterType prt = (this.TargetPrinterCB.SelectedItem as string == this.mTargetPrinter[0]
                                            ? PrinterType.Clara : PrinterType.Amy);
                    Stream xStream = null;
                    try
                    {
                        // A missing template resource ends the export silently, with no message.
                        xStream = System.Windows.Application.GetResourceStream(new System.Uri("/ImageDownload/Resource/LogoDownloadCLI.xml",
                                           UriKind.RelativeOrAbsolute)).Stream;
                    }
                    catch
                    {
                        return;
                    }

                    XDocument xDocument = new XDocument();
                    try
                    {
                        xDocument = XDocument.Load(xStream);
                    }
                    catch (Exception)
                    {
                        // A template that cannot be parsed also ends the export silently.
                        return;
                    }

                    try
                    {
                        XElement xAppElement = xDocument.Element("Application");
                        xAppElement.Attribute("model").Value = this.TargetPrinterCB.SelectedItem as string;
                        if (xAppElement == null)
                        {
                            return;
                        }

                        XElement xLogoElement = xAppElement.Element("Logos");
                        if (xLogoElement == null)
                        {
                            return;
                        }

                        // With no browsed images, the template is still saved with an empty Logos
                        // element.
                        foreach (ImageInformation imgInfo in this.mBrowsedImages)
                        {
                            //
                            // width is necessary because images are required to be converted
                            //
                            int xwid = prt == PrinterType.Clara ? 512 : 576;
                            ZALDEFENImageConvertor xConvertor = new ZALDEFENImageConvertor(imgInfo.FilePath, xwid);
                            BitmapSource xBsBmpSrc = xConvertor.GetConvertImage((RegisterColor)(imgInfo.Conversion),
                                                                               imgInfo.DownloadLogoParameters.MonoConvTHValue);

                            // No log is passed here, so this Limitation instance is built with a
                            // null log.
                            Limitation xLimit = new Limitation(null);
                            ParameterOption xParam = new ParameterOption();
                            xParam.DownloadLogoParameters = imgInfo.DownloadLogoParameters;
                            // A fresh ParameterOption carries this image's DownloadLogoParameters
                            // by reference, and the other parameter sets keep their defaults.
                            byte[] xRecvCmds =  xLimit.GetOutputCommand(MethodType.DownloadLogo, prt, xConvertor, xParam);

                            XElement xLogoCommand = new XElement("Logo");
                            // Grayscale and the three dither or diffusion modes get their own
                            // names; Threshold, and any other value, is written as "Mono_T".
                            xLogoCommand.Add(new XAttribute("type", "download"),
                                            new XAttribute("cmd", ByteArrayToString(xRecvCmds)),
                                            new XAttribute("color", (imgInfo.DownloadLogoParameters.Conversion == RegisterColor.Grayscale ? "Gray"
                                                                    : (imgInfo.DownloadLogoParameters.Conversion == RegisterColor.MonochromeClusteredOrderedDither ? "Mono_C"
                                                                    : (imgInfo.DownloadLogoParameters.Conversion == RegisterColor.MonochromeDispersedOrderedDither ? "Mono_D"
                                                                    : (imgInfo.DownloadLogoParameters.Conversion == RegisterColor.MonochromeErrorDiffusion ? "Mono_E" : "Mono_T"))))),
                                            new XAttribute("destination", (imgInfo.DownloadLogoParameters.Memory == MemoryDestination.FlashMemory
                                                                           ? "FlashMemory" : "RAM")),
                                            new XAttribute("key1", imgInfo.DownloadLogoParameters.Key1.ToString()),
                                            new XAttribute("key2", imgInfo.DownloadLogoParameters.Key2.ToString()));
                            xLogoElement.Add(xLogoCommand);

                            // The print element is added right after its download element, so each
                            // image is stored in the script before it is printed.
                            if (this.PrintDownloadLogoCB.IsChecked == true)
                            {
                                XElement xPrintElement = new XElement("Logo");
                                xPrintElement.Add(new XAttribute("type", "print"),
                                            new XAttribute("destination", (imgInfo.DownloadLogoParameters.Memory == MemoryDestination.FlashMemory
                                                                           ? "FlashMemory" : "RAM")),
                                            new XAttribute("key1", imgInfo.DownloadLogoParameters.Key1.ToString()),
                                            new XAttribute("key2", imgInfo.DownloadLogoParameters.Key2.ToString()),
                                            new XAttribute("doubleH", "false"),
                                            new XAttribute("doubleW", "false"));
                                xLogoElement.Add(xPrintElement);
                            }
                        }

                        // The file is written only after every image has converted. Any exception
                        // in the loop shows a warning, and nothing is saved.
                        xDocument.Save(Sfd.FileName);
                    }
                    catch
                    {
                        MessageBox.Show("Invalid operation", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    MessageBox.Show("Export completed", "Successfull", MessageBoxButton.OK, MessageBoxImage.Information);

                }

            }
        }



        /// <summary>   Convert Byte Array to Hexadecimal String. </summary>
        ///
        /// <param name="ba">   The ba to show. </param>
        ///
        /// <returns>   A string. </returns>

        public static string ByteArrayToString(byte[] ba)
        {
            // BitConverter gives uppercase pairs separated by dashes. Removing the dashes turns
            // {0x1B, 0x40} into "1B40".
            return BitConverter.ToString(ba).Replace("-", "");
        }


    }


    /// <summary>   Options For Command Control. </summary>

    public class ParameterOption
    {
        //
        // Supportable for all Commands
        //
        public MethodType Method { get; set; } 
        public MemoryDestination Destination { get; set;  }

        //
        // Each Command
        //
        public DownloadLogoParameter DownloadLogoParameters { get; set; }
        public PrintDownloadedLogoParameter PrintDownloadedLogoParameters { get; set; }
        public DeleteDownloadedLogoParameter DeleteDownloadedLogoParameters { get; set; }
        public WatermarkSettingParameter WatermarkSettingParameters { get; set; }
        public PrintImageBufferParameter PrintImageBufferParameters { get; set; }
        public TopLogoSettingParameter TopLogoSettingParameters { get; set; }
        public BottomLogoSettingParameter BottomLogoSettingParameters { get; set; }

        public uint Key1 { get; set; }
        public uint Key2 { get; set; }
        public bool IsDoubleWidth { get; set; }
        public bool IsDoubleHeight { get; set; }
        public bool IsWatermarkEnable { get; set; }
        public uint WatermarkOffset { get; set; }
        public PrintAlignment WatermarkAlignment { get; set; }
        public bool IsOutputFile { get; set; }
        public string FilePath { get; set; }
        public ValviRia.FileFormat FileType { get; set; }
        public bool IsTestPrintIssued { get; set; }
        public RegisterColor Color { get; set; }


        public ParameterOption()
        {
            this.DownloadLogoParameters = new DownloadLogoParameter();
            this.PrintDownloadedLogoParameters = new PrintDownloadedLogoParameter();
            this.DeleteDownloadedLogoParameters = new DeleteDownloadedLogoParameter();
            this.WatermarkSettingParameters = new WatermarkSettingParameter();
            this.PrintImageBufferParameters = new PrintImageBufferParameter();
            this.TopLogoSettingParameters = new TopLogoSettingParameter();
            this.BottomLogoSettingParameters = new BottomLogoSettingParameter();
        }
    }


    /// <summary>   Download Logo parameter. </summary>

    public class DownloadLogoParameter
    {
        public MemoryDestination Memory { get; set; }
        public uint Key1 { get; set; } //!< For Registration Key 1
        public uint Key2 { get; set; } //!< For Registration Key 2
        public RegisterColor Conversion { get; set; } //!< For Registration Kind
        /// <summary>
        /// The default is 0x80, and the stated range is 0x60 to 0xE0.
        /// </summary>
        public byte MonoConvTHValue { get; set; } //!< For Single Color Conversion Threshold Value 60H to E0H and 80H(128)=default
        public byte[] DownloadCommand { get; set; }  //!< For Command

        public DownloadLogoParameter()
        {
            // Both keys default to 0x20, the lowest value in the 20H to 7FH range used by the logo
            // commands.
            this.Key1 = 0x20;
            this.Key2 = 0x20;
            this.MonoConvTHValue = 0x80;
        }
    }
    /// <summary>   Delete Downloaded Logo Parameter. </summary>

    public class DeleteDownloadedLogoParameter
    {
        public MemoryDestination Memory { get; set; }
        public uint Key1 { get; set; }
        public uint Key2 { get; set; }

        public DeleteDownloadedLogoParameter()
        {
            this.Key1 = 0x20;
            this.Key2 = 0x20;
        }
    }

    /// <summary>   Top Logo Setting Parameter (FS  q). </summary>

    public class TopLogoSettingParameter
    {
        public bool IsEnable { get; set; } //!< n1=1 : Enable, n1=0 : Disable(Default)
        public PrintAlignment Alignment { get; set; } //!< n2=0 : Left(Default), n2=1 : Center, n2=2 : Right
        public uint Key1 { get; set; } //!< n3 : 20H or higher and 7FH or lower(Default = 20H)
        public uint Key2 { get; set; } //!< n4 : 20H or higher and 7FH or lower(Default = 20H)
        public uint RemovedLinesNumber { get; set; } //!< n5 : 0 to 64(Default = 0)
        public bool IsPrintAtClearBuffer { get; set; } //!<   n6
        public bool IsPrintAtCoverClose { get; set; } //!<   n7
        public bool IsPrintAtFeedButtonPressed { get; set; } //!<   n8
        public bool IsPrintAtPaperFeed { get; set; } //!<   n9
        public bool IsPrintAtPowerOn { get; set; } //!<   n10

        public TopLogoSettingParameter()
        {
            this.Key1 = 0x20;
            this.Key2 = 0x20;
            // By default, the top logo prints on paper feed, cover close and buffer clear.
            this.IsPrintAtPaperFeed = true;
            this.IsPrintAtCoverClose = true;
            this.IsPrintAtClearBuffer = true;
        }
    }
    /// <summary>   Bottom Logo Setting Parameter (FS  u). </summary>

    public class BottomLogoSettingParameter
    {
        public bool IsEnable { get; set; } //!< n1=1 : Enable, n1=0 : Disable(Default)
        public PrintAlignment Alignment { get; set; } //!< n2=0 : Left(Default), n2=1 : Center, n2=2 : Right
        public uint Key1 { get; set; } //!< n3 : 20H or higher and 7FH or lower(Default = 20H)
        public uint Key2 { get; set; } //!< n4 : 20H or higher and 7FH or lower(Default = 20H)

        public BottomLogoSettingParameter()
        {
            this.Key1 = 0x20;
            this.Key2 = 0x20;
        }
    }

    /// <summary>   Print Downloaded Logo Parameter. </summary>

    public class PrintDownloadedLogoParameter
    {
        public MemoryDestination Memory { get; set; }
        public uint Key1 { get; set; }
        public uint Key2 { get; set; }
        public bool IsDoubleWidth { get; set; }
        public bool IsDoubleHeight { get; set; }

        public PrintDownloadedLogoParameter()
        {
            this.Key1 = 0x20;
            this.Key2 = 0x20;
        }
    }

    /// <summary>   Print Image Buffer Parameter. </summary>
    ///
    /// <seealso cref="JaldeRio.ImageDownload.ParameterOption"/>

    public class PrintImageBufferParameter
    {
        public bool IsDoubleWidth { get; set; }
        public bool IsDoubleHeight { get; set; }
    }
    /// <summary>   Watermark Setting Parameter. </summary>

    public class WatermarkSettingParameter
    {
        public bool IsEnable { get; set; } //!< n1=1 : Enable, n1=0 : Disable(Default)
        public uint Key1 { get; set; } //!< n2 : 20H or higher and 7FH or lower(Default = 20H)
        public uint Key2 { get; set; } //!< n3 : 20H or higher and 7FH or lower(Default = 20H)
        public PrintAlignment Alignment { get; set; } //!< n4=0 : Left(Default), n4=1 : Center, n4=2 : Right
        public uint Offset { get; set; } //!< n5=0 : Continuous, n5=1 : Fixed(Default)/<Longer distance from logo = 2~5 n5=6 : Shorte distance

        public bool IsDoubleWidth { get; set; }
        public bool IsDoubleHeight { get; set; }

        public WatermarkSettingParameter()
        {
            this.Key1 = 0x20;
            this.Key2 = 0x20;
            // The default offset of 1 selects the fixed position.
            this.Offset = 0x01;
        }
    }

    public class ImageInformation
    {
        public CurrentProgress Progress { get; set; }
 
        public string Name
        {
            get
            {
                // Only a path containing a dot is shortened to its file name; any other value is
                // shown as is.
                if (this.FilePath.Contains("."))
                    return Path.GetFileName(this.FilePath);
                else
                    return this.FilePath;
            }
        }
        public BitmapSource OriginalImage { get; set; }
        public BitmapSource ConvertedImage { get; set; }
        public string FilePath { get; set; }     // image path
        public int Size { get; set; }         // image size(FULL)
        public int Width { get; set; }           // image width
        public int Height { get; set; }          // image height
        public string Color { get; set; }        // image kind
        public List<string> MemoryDestinationList { get; set; }      // Flash or ...
        public List<string> ConversionList { get; set; }      // Monochrome, ...
        public string Memory { get; set; }
        public int Destination { get; set; }
        public int Conversion { get; set; }           // conversion kind
        public int KeyCode1 { get; set; }        // Key1
        public int KeyCode2 { get; set; }        // Key2
        public ZALDEFENImageConvertor ImageConvertor { get; set; }

        // Command Options
        public DownloadLogoParameter DownloadLogoParameters { get; set; }
        public PrintDownloadedLogoParameter PrintDownloadedLogoParameters { get; set; }
        public DeleteDownloadedLogoParameter DeleteDownloadedLogoParameters { get; set; }
        public WatermarkSettingParameter WatermarkSettingParameters { get; set; }
        public PrintImageBufferParameter PrintImageBufferParameters { get; set; }
        public TopLogoSettingParameter TopLogoSettingParameters { get; set; }
        public string IsTopLogoEnabled
        {
            get 
            {
                // "NA" marks images that were browsed from disk rather than read back from the
                // printer.
                if (this.IsFromPrinter == false) return "NA";

                if (TopLogoSettingParameters.IsEnable)
                    return "Yes";
                else
                    return "No";
            }
        }
        public BottomLogoSettingParameter BottomLogoSettingParameters { get; set; }
        public string IsBottomLogoEnabled
        {
            get
            {
                // "NA" marks images that were browsed from disk rather than read back from the
                // printer.
                if (this.IsFromPrinter == false) return "NA";

                if (BottomLogoSettingParameters.IsEnable)
                    return "Yes";
                else
                    return "No";
            }
        }

        public bool IsFromPrinter { get; set; } 
        
        /// <summary>   Initializes a new instance of the ImageInformation class. </summary>
        ///
        /// <param name="FilePath">     Full pathname of the file. </param>
        /// <param name="Size">         The size. </param>
        /// <param name="Width">        The width. </param>
        /// <param name="Height">       The height. </param>
        /// <param name="Color">        The color. </param>
        /// <param name="Conversion">   The conversion. </param>

        public ImageInformation(string FilePath, int Size, int Width, int Height, string Color, RegisterColor Conversion)
        {
            this.Progress = CurrentProgress.None;
            // Index 0 is Flash, which matches Destination 0.
            this.MemoryDestinationList = new List<string>() { "Flash", "RAM" };
            this.ConversionList = new List<string>() { "Grayscale", "Dispersed Ordered Dither", "Clustered Ordered Dither", "Error Diffusion", "Threshold" };
            this.ImageConvertor = null;
            this.OriginalImage = null;
            this.ConvertedImage = null;

            this.KeyCode1 = 0x20;
            this.KeyCode2 = 0x20;
            //
            // common
            //
            this.FilePath = FilePath;
            this.Size = Size;
            this.Width = Width;
            this.Height = Height;
            this.Color = Color;
            this.Destination = 0;
            // Destination was just set to 0, so Memory is always "Flash" here.
            this.Memory = (this.Destination == 0 ? MemoryDestinationList[0] : MemoryDestinationList[1]);
            this.Destination = 0x00; //!< Default:00 Flash
            this.Conversion = (int)Conversion;

            // 
            // Each command
            //
            this.DownloadLogoParameters = new DownloadLogoParameter();
            this.PrintDownloadedLogoParameters = new PrintDownloadedLogoParameter();
            this.DeleteDownloadedLogoParameters = new DeleteDownloadedLogoParameter();
            this.WatermarkSettingParameters = new WatermarkSettingParameter();
            this.PrintImageBufferParameters = new PrintImageBufferParameter();
            this.TopLogoSettingParameters = new TopLogoSettingParameter();
            this.BottomLogoSettingParameters = new BottomLogoSettingParameter();

        }
    }




    /// <summary>   Limitation. </summary>

    class Limitation
    {
        public int MaxWidth { get; } = 576;
        /// <summary>
        /// 0x40000 is 262144 bytes, the largest converted image accepted when browsing.
        /// </summary>
        public int MaxSize { get; } = 0x40000;
        /// <summary>
        /// Extensions are stored lowercase to match the lowercased lookup.
        /// </summary>
        private static List<string> gExtensionList = new List<string>() { ".bmp", ".jpg", ".jpeg", ".tif", ".tiff", ".png" };

        private ZALDEFENLog mLog;
        private Printer.ClaraLimitation mLimitation_Clara;
        private Printer.AmyLimitation mLimitation_Amy;
        private Printer.VegasLimitation mLimitation_Vegas;

        /// <summary>   Initializes a new instance of the Limitation class. </summary>
        ///
        /// <param name="Log">  The log. </param>

        public Limitation(ZALDEFENLog Log)
        {
            this.mLog = Log;

            this.mLimitation_Clara = new Printer.ClaraLimitation(Log);
            this.mLimitation_Amy = new Printer.AmyLimitation(Log);
            this.mLimitation_Vegas = new Printer.VegasLimitation(Log);
        }

        /// <summary>   Query if this object is supported. </summary>
        ///
        /// <param name="Method">           The method. </param>
        /// <param name="PrinterInfo">      Information describing the printer. </param>
        /// <param name="ZaldefenImgConv">       The image convertor. </param>
        /// <param name="Option">           Options for the command. </param>
        ///
        /// <returns>   true if supported, false if not. </returns>

        public bool IsSupport(MethodType Method, PrinterInformation PrinterInfo, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return this.mLimitation_Clara.IsSupport(Method, ZaldefenImgConv, Option);
            else if (PrinterInfo.Type == PrinterType.Amy)
                return this.mLimitation_Amy.IsSupport(Method, ZaldefenImgConv, Option);
            else if (PrinterInfo.Type == PrinterType.Vegas)
                return this.mLimitation_Vegas.IsSupport(Method, ZaldefenImgConv, Option);
            // An unknown printer type is reported as unsupported.
            return false;
        }

        /// <summary>   Query if this object is executable. </summary>
        ///
        /// <param name="PrinterInfo">   Information describing the printer. </param>
        ///
        /// <returns>   true if executable, false if not. </returns>

        public bool IsExecutable(PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return this.mLimitation_Clara.IsExecutable();
            else if (PrinterInfo.Type == PrinterType.Amy)
                return this.mLimitation_Amy.IsExecutable();
            else if (PrinterInfo.Type == PrinterType.Vegas)
                return this.mLimitation_Vegas.IsExecutable();
            // An unknown printer type is reported as not executable.
            return false;
        }


        /// <summary>   Gets an output command. </summary>
        ///
        /// <param name="Method">           The method. </param>
        /// <param name="TotalType">        The printers type. </param>
        /// <param name="ZaldefenImgConv">       The image convertor. </param>
        /// <param name="Option">           Options for the command. </param>
        ///
        /// <returns>   The output command. </returns>

        public byte[] GetOutputCommand(MethodType Method, TotalPrintersType TotalType, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            // Any value other than ClaraOnly or VegasOnly falls through to the Amy rules.
            if (TotalType == TotalPrintersType.Clara)
                return this.mLimitation_Clara.GetOutputCommand(Method, ZaldefenImgConv, Option);
            else if (TotalType == TotalPrintersType.Vegas)
                return this.mLimitation_Vegas.GetOutputCommand(Method, ZaldefenImgConv, Option);
            // Default:AmyOnly
            return this.mLimitation_Amy.GetOutputCommand(Method, ZaldefenImgConv, Option);
        }

        public byte[] GetOutputCommand(MethodType Method, PrinterType PrtType, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            if (PrtType == PrinterType.Clara)
                return this.mLimitation_Clara.GetOutputCommand(Method, ZaldefenImgConv, Option);
            else if (PrtType == PrinterType.Amy)
                return this.mLimitation_Amy.GetOutputCommand(Method, ZaldefenImgConv, Option);
            else if (PrtType == PrinterType.Vegas)
                return this.mLimitation_Vegas.GetOutputCommand(Method, ZaldefenImgConv, Option);
            // An unknown printer type returns null rather than a command.
            return null;
        }


        /// <summary>   Gets the predicted sending count. </summary>
        ///
        /// <returns>   The predicted sending count. </returns>

        public int GetPredictedSendingCount(PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return this.mLimitation_Clara.GetPredictedSendingCount();
            else if (PrinterInfo.Type == PrinterType.Amy)
                return this.mLimitation_Amy.GetPredictedSendingCount();
            else if (PrinterInfo.Type == PrinterType.Vegas)
                return this.mLimitation_Vegas.GetOneTimeCount();
            // An unknown printer type predicts 0 sends.
            return 0;
        }
        public int GetPredictedSendingCount(PrinterInformation PrinterInfo, byte[] Commands)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return this.mLimitation_Clara.GetPredictedSendingCount(Commands);
            else if (PrinterInfo.Type == PrinterType.Amy)
                return this.mLimitation_Amy.GetPredictedSendingCount(Commands);
            else if (PrinterInfo.Type == PrinterType.Vegas)
                return this.mLimitation_Vegas.GetPredictedSendingCount(Commands);
            // An unknown printer type predicts 0 sends.
            return 0;
        }

        public int SendPrintData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Data)
        {
            int xRet = 0;
            //
            // Open
            //
            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);

                // If the port does not open within the 1000 timeout, the interface is finalised
                // and 0 is returned.
                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }
            }
            catch
            {
                // An exception while initialising or opening returns 0 without calling Fini.
                return 0;
            }

            int xIndex = 0;
            while (xIndex < Data.Length)
            {
                try
                {
                    byte[] tmpData = new byte[0x400];
                    // Data goes out in chunks of 0x400 (1024) bytes, with the final chunk holding
                    // the rest. For example, 2500 bytes are sent as 1024, 1024 and 452.
                    if (Data.Length >= xIndex + 0x400)
                    {
                        Array.Copy(Data, xIndex, tmpData, 0, 0x400);
                        xIndex += 0x400;
                    }
                    else
                    {
                        tmpData = new byte[Data.Length - xIndex];
                        Array.Copy(Data, xIndex, tmpData, 0, Data.Length - xIndex);
                        xIndex += Data.Length - xIndex;
                    }
                    xRet = ZaldefenIf.SendPort(tmpData, (uint)tmpData.Length, 1000);
                }
                catch
                {
                    // A failed chunk finalises the interface and returns 0, so the printer may
                    // already hold part of the data.
                    ZaldefenIf.Fini();
                    return 0;
                }
            }

            ZaldefenIf.Fini();

            // Only the result of the last SendPort call is returned; the results of earlier chunks
            // are overwritten. When Data is empty nothing is sent and 0 is returned.
            return xRet;
        }

        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step, byte[] Commands)
        {
            // An unknown printer type sends nothing.
            if (PrinterInfo.Type == PrinterType.Clara)
                this.mLimitation_Clara.SendProcedure(PrinterInfo, ZaldefenIf, Step, Commands);
            else if (PrinterInfo.Type == PrinterType.Amy)
                this.mLimitation_Amy.SendProcedure(PrinterInfo, ZaldefenIf, Step, Commands);
            else if (PrinterInfo.Type == PrinterType.Vegas)
                this.mLimitation_Vegas.SendProcedure(PrinterInfo, ZaldefenIf, Step, Commands);
        }
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            // An unknown printer type sends nothing.
            if (PrinterInfo.Type == PrinterType.Clara)
                this.mLimitation_Clara.SendProcedure(PrinterInfo, ZaldefenIf, Step);
            else if (PrinterInfo.Type == PrinterType.Amy)
                this.mLimitation_Amy.SendProcedure(PrinterInfo, ZaldefenIf, Step);
            else if (PrinterInfo.Type == PrinterType.Vegas)
                this.mLimitation_Vegas.SendProcedure(PrinterInfo, ZaldefenIf, Step);
        }

        /// <summary>   Inspect the browsed image file. </summary>
        ///
        /// <param name="FilePathList">         List of paths for files. </param>
        /// <param name="AllFileInfoList">          [out] Information describing the current file list. </param>
        
        public void InspectBrowsedImageFile(string[] FilePathList, ObservableCollection<ImageInformation> AllFileInfoList)
        {
            // 553u tags every log entry written by this inspection.
            mLog.Trace(553u, Sign.ExtFuncStart,
                $"FileCount={FilePathList.Length}, CurrentListCount={AllFileInfoList.Count}");

            foreach (string xFileName in FilePathList)
            {
                try
                {
                    mLog.Verbose(553u, Sign.ExtFuncStart, $"File: {xFileName}");
                    //
                    // Extension check
                    //
                    if (!gExtensionList.Contains(Path.GetExtension(xFileName).ToLower()))
                    {
                        mLog.Warning(553u, Sign.Other, $"Unsupport File Extension: {xFileName}");
                        continue;
                    }


                    //
                    // decide real width
                    //
                    ZALDEFENImageConvertor xConvertor = new ZALDEFENImageConvertor(xFileName, this.MaxWidth);
                    //
                    // return original file
                    //   max width : no limitation
                    //
                    if (Util.IsWithInRange(1, xConvertor.OrigWidth, this.MaxWidth * 2) == false)
                    {
                        mLog.Warning(553u, Sign.Other, $"Unsupport Image Width (Twice Over Size): {xConvertor.OrigWidth}");
                    }
                    // The preview is always grayscale with threshold 128, whatever conversion is
                    // chosen later.
                    BitmapSource xBitmap = xConvertor.GetConvertImage((RegisterColor)System.Enum.ToObject(typeof(RegisterColor), RegisterColor.Grayscale), 128);

                    //
                    // validation
                    //
                    if (Util.IsWithInRange(1, xConvertor.NewSize, this.MaxSize) == false)
                    {
                        //
                        // invalid file : it should check when actural download
                        //
                        mLog.Warning(553u, Sign.Other, $"Unsupport File Size: {xConvertor.NewSize}");
                        continue;
                    }
                    // A width above MaxWidth is only logged, not rejected.
                    if (Util.IsWithInRange(1, xConvertor.OrigWidth, this.MaxWidth) == false)
                    {
                        mLog.Warning(553u, Sign.Other, $"Unsupport Image Width: {xConvertor.OrigWidth}");
                    }

                    // practical width & height
                    int xWidth = (xConvertor.TransformedWidth == 0 ? xConvertor.OrigWidth : xConvertor.TransformedWidth);
                    int xHeight = (xConvertor.TransformedHeight == 0 ? xConvertor.OrigHeight : xConvertor.TransformedHeight);

                    bool isGray = xConvertor.New.Format == System.Windows.Media.PixelFormats.Gray4;
                    // Bytes per row are the width rounded up to whole 8-pixel bytes, times the
                    // height, and four times that for Gray4 output. For example, width 100 and
                    // height 50 give 13 × 50 = 650 bytes mono, or 2600 bytes Gray4.
                    int xSize = ((xWidth + 7) / 8) * xHeight * (isGray ? 4 : 1);
                    string xColor = xConvertor.OrigColor;
                    RegisterColor xConversion = RegisterColor.Grayscale;
                    // Every new entry starts as Grayscale with Flash as its destination.
                    ImageInformation xImageInfo = new ImageInformation(xFileName, xSize, xWidth, xHeight, xColor, xConversion);
                    xImageInfo.OriginalImage = xConvertor.Original;
                    xImageInfo.ConvertedImage = xBitmap;
                    xImageInfo.ImageConvertor = xConvertor;
                    xImageInfo.IsFromPrinter = false;

                    //
                    // add
                    //
                    AllFileInfoList.Add(xImageInfo);
                    mLog.Info(553u, Sign.Other, 
                            $"Add: Name={xImageInfo.Name}, Size={xImageInfo.Size}, Width={xImageInfo.Width}, Height={xImageInfo.Height}, ");
                }
                catch (Exception ex)
                {
                    // An exception is logged for that file only, and the loop moves on to the next
                    // path.
                    mLog.CrtErr(553u, Sign.SignCrtError, $"Exception: {ex.Message}");
                }
                mLog.Verbose(553u, Sign.ExtFuncEnd, "End");
            }

            mLog.Trace(553u, Sign.ExtFuncEnd,
                    $"CurrentListCount={AllFileInfoList.Count}");
        }


        /// <summary>   Retrieve the list of the downloaded image. </summary>
        ///
        /// <param name="PrinterInfo">      Information describing the printer. </param>
        /// <param name="ZaldefenIf">            The zaldefen interface. </param>
        /// <param name="AllFileInfoList">  [in,out] Information describing the all file list. </param>
        ///
        /// <returns>   An int. </returns>

        public int RetrieveDownloadedImageList(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ObservableCollection<ImageInformation> AllFileInfoList)
        {
            int xRet = 0;

            // Only TRST_P1X and TRST_P2X are queried here; any other type returns 0, and the list
            // is left unchanged.
            if (PrinterInfo.Type == PrinterType.Clara)
                xRet = this.mLimitation_Clara.RetrieveDownloadedImageInformation(PrinterInfo, ZaldefenIf, AllFileInfoList);
            else if (PrinterInfo.Type == PrinterType.Amy)
                xRet = this.mLimitation_Amy.RetrieveDownloadedImageInformation(PrinterInfo, ZaldefenIf, AllFileInfoList);

            return xRet;
        }


        /// <summary>   Retrieve Remaining Memory Size. </summary>
        ///
        /// <param name="PrinterInfo">      Information describing the printer. </param>
        /// <param name="ZaldefenIf">            The zaldefen interface. </param>
        /// <param name="Destination">      Destination for the. </param>
        ///
        /// <returns>   An int. </returns>

        public int RetrieveRemainingMemorySize(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, MemoryDestination Destination)
        {
            int xRet = 0;
            
            // Types other than TRST_P1X and TRST_P2X return 0.
            if (PrinterInfo.Type == PrinterType.Clara)
                xRet = this.mLimitation_Clara.RetrieveRemainingMemory(PrinterInfo, ZaldefenIf, Destination);
            else if (PrinterInfo.Type == PrinterType.Amy)
                xRet = this.mLimitation_Amy.RetrieveRemainingMemory(PrinterInfo, ZaldefenIf, Destination);
            return xRet;
        }


        /// <summary>   Retrieve Memory Capacity. </summary>
        ///
        /// <param name="PrinterInfo">  Information describing the printer. </param>
        /// <param name="ZaldefenIf">        The zaldefen interface. </param>
        ///
        /// <returns>   An int. </returns>

        public int RetrieveMemoryCapacity(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            int xRet = 0;

            // Types other than TRST_P1X and TRST_P2X return 0.
            if (PrinterInfo.Type == PrinterType.Clara)
                xRet = this.mLimitation_Clara.RetrieveMemoryCapacity(PrinterInfo, ZaldefenIf);
            else if (PrinterInfo.Type == PrinterType.Amy)
                xRet = this.mLimitation_Amy.RetrieveMemoryCapacity(PrinterInfo, ZaldefenIf);
            return xRet;
        }



    }



}
