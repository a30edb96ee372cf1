using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using SoldaTix.PrinterConfiguration;
using ValviRia;
using EvveNex;
using System.Threading.Tasks;


namespace SoldaTix.SerialSetup
{
    /// <summary>
    /// Interaction logic for SerialSetupUserControl.xaml
    /// </summary>
    public partial class SerialSetupUserControl : UserControl
    {
        /// <summary>
        /// Tint for this screen, a light red (255, 153, 153).
        /// </summary>
        public static SolidColorBrush SerialSetupColor { get; } = new SolidColorBrush(Color.FromRgb(255, 128 + 25, 128 + 25));
        /// <summary>
        /// Each setting is kept as one string "name;address;current;default;new;type", built in
        /// ReadXmlFile; index 2 holds the value read from the printer and index 4 the value the
        /// user wants to write.
        /// </summary>
        private PrinterConfigurationInformation mSerialInformation = new PrinterConfigurationInformation();
        private string[] mSplitTemp;
        private BaseWindow mBaseWindow;
        private SerialSetupLimitation mSerialLimitation = new SerialSetupLimitation();
        private bool mIsImportedXmlFile
        {
            get;
            set;
        }
        private bool mTransferError
        {
            get;
            set;
        }
        private string mBaseSetCommand
        {
            get;
            set;
        }
        private string mBaseGetCommand
        {
            get;
            set;
        }
        private string mPrinterModel
        {
            get;
            set;
        }
        private bool mIsModified
        {
            get;
            set;
        }
        private SolidColorBrush mImageColor = new SolidColorBrush(Color.FromRgb(93, 190, 211));
        private Dictionary<string, string> mTranslate
        {
            get;
            set;
        }
        private static string gUndefinedSetting { get; } = "Unknown";
        private static string gCategory = "RS232C";
        /// <summary>
        /// Its ImportXmlLatch, while set, stops GetPrinterData from overwriting the new values with
        /// printer data, so imported values survive a read.
        /// </summary>
        CommonFunction mCommonFunction = new CommonFunction();

        public SerialSetupUserControl()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;
            InitializeComponent();
            ReadTranslateXml();
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mIsImportedXmlFile = false;
            #region Link to Event Listener
            mBaseWindow.OnPrinterListSelectionChanged += new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
            #endregion
            SetProgressBarVisibility(false);
            // The embedded XML that is loaded next depends on the model picked here or from the
            // selected printer.
            LoadComboBoxPrinterModel();
            ComboboxPrinter.SelectedItem = MainMenuUserControl.gPrinterModel;
            ReadXmlFile(GetEmbeddedXmlPath(GetAndStorePrinterModel()), gCategory);
            // Index 3 of gSubAppModified belongs to this screen; settings imported for all screens
            // are applied only on the first visit, before the flag is set in the else branch.
            if (MainMenuUserControl.gIsImportedAllSettings && MainMenuUserControl.gCategoryList.Contains("RS232C;") && !MainMenuUserControl.gSubAppModified[3])
            {
                mCommonFunction.ImportXmlLatch = true;
                ImportSettingXmlFile(MainMenuUserControl.gImportedAllSettingsPath);
                CheckTemporarySettingFile();
                IsNoPrinterSelected();
                StartGetPrinterDataThread(false);
            }
            else
            {
                CheckTemporarySettingFile();
                if (!IsNoPrinterSelected() && !CommonFunction.IsUnknownPrinterDetected(mBaseWindow, true))
                {
                    GetParameter();
                    StartGetPrinterDataThread(false);
                }
                MainMenuUserControl.gSubAppModified[3] = true;
            }
            Mouse.OverrideCursor = null;
            Thread.Sleep(1000);
            // Snapshot of the command string on entry; BackMainPage compares against it to decide
            // whether to flag this screen as modified.
            PrinterSettings.InitialSetting = ComposeSettingCommand();
        }
        /// <summary>
        /// Offers to restore settings left in the temporary file by an earlier visit; if declined,
        /// the file is deleted so it is not offered again.
        /// </summary>
        private void CheckTemporarySettingFile()
        {
            if (AppConfig.LoadPrevSettingsConfirmation(AppConfig.TempSerialSettingXml))
            {
                ImportSettingXmlFile(AppConfig.TempSerialSettingXml);
                mCommonFunction.ImportXmlLatch = true; ;
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempSerialSettingXml);
            }
        }
        /// <summary>
        /// Writes a PrinterConfiguration element holding name and new value for each setting, then
        /// wraps it inside the Application root of the embedded ConfigurationCLI.xml and saves over
        /// the same file. ImportSettingXmlFile expects this Application/PrinterConfiguration
        /// layout.
        /// </summary>
        private bool ExportSettingsXmlFile(string FileName)
        {
            try
            {
                XmlTextWriter textWritter = new XmlTextWriter(FileName, null);
                //Format the Xml
                textWritter.Formatting = Formatting.Indented;
                textWritter.Indentation = 4;
                //initialize first node of the xml
                textWritter.WriteStartDocument();
                //First node of the xml file
                textWritter.WriteStartElement("PrinterConfiguration");
                textWritter.WriteStartAttribute("model");
                textWritter.WriteValue(ComboboxPrinter.Text);
                foreach (var Category in mSerialInformation.Category)
                {
                    textWritter.WriteStartElement("Category");
                    textWritter.WriteStartAttribute("name");
                    textWritter.WriteValue(Category);
                    foreach (var Settings in mSerialInformation.Setting[Category])
                    {
                        textWritter.WriteStartElement("Setting");
                        // Only index 0 (name) and index 4 (new value) are written; the
                        // upper-casing of the other fields affects only this local array.
                        mSplitTemp = Settings.Split(';');
                        mSplitTemp[1] = mSplitTemp[1].ToUpper();
                        mSplitTemp[2] = mSplitTemp[2].ToUpper();
                        mSplitTemp[3] = mSplitTemp[3].ToUpper();
                        mSplitTemp[4] = mSplitTemp[4].ToUpper();
                        textWritter.WriteStartAttribute("name");
                        textWritter.WriteValue(mSplitTemp[0]);
                        textWritter.WriteStartAttribute("value");
                        textWritter.WriteValue(mSplitTemp[4]);
                        textWritter.WriteEndElement();
                    }
                    textWritter.WriteEndElement();
                }
                //write the end document and documnet
                textWritter.WriteEndDocument();
                //then simply close the file
                textWritter.Close();
                try
                {
                    Stream st = System.Windows.Application.GetResourceStream(new Uri("/Resource/ConfigurationCLI.xml", UriKind.RelativeOrAbsolute)).Stream;
                    XDocument xDoc1 = new XDocument();
                    xDoc1 = XDocument.Load(st);
                    var xRoot1 = xDoc1.Element("Application");
                    xRoot1.Attribute("model").Value = ComboboxPrinter.Text;
                    XDocument parentDocument = new XDocument();
                    // The file written above is read back so its root can be moved under the
                    // template root.
                    parentDocument = XDocument.Load(FileName);
                    XElement parentInnerXml = parentDocument.Element("PrinterConfiguration");
                    xRoot1.Add(parentInnerXml);
                    xDoc1.Save(FileName);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// With allowToOverwriteData set, a user who declines overwriting keeps the current values:
        /// the list is redrawn from the printer and the controls unlocked without starting the
        /// read.
        /// </summary>
        private void StartGetPrinterDataThread(bool allowToOverwriteData)
        {
            if (!CommonFunction.IsNoPrinterSelected(mBaseWindow, false))
            {
                if (allowToOverwriteData)
                {
                    if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                    {
                        UpdateParameterList(true);
                        SetProgressBarVisibility(false);
                        mBaseWindow.LockCommunicationMode(false);
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        return;
                    }
                }
            }
            SerialProgressBarText.Text = "Getting printer data ...";
            SetProgressBarVisibility(true);
            // GetParameter sleeps for a second and then marshals its work onto the UI thread, so
            // this thread only delays the read.
            Thread getParameterThread = new Thread(new ThreadStart(GetParameter));
            getParameterThread.Start();
        }
        /// <summary>
        /// Copies this screen's name and new value pairs into the shared store used by "export all
        /// settings", replacing any earlier RS232C entries.
        /// </summary>
        private void StoreSettingsForExportAllSettings()
        {
            MainMenuUserControl.SetSubAppPrinterModel(MainMenuUserControl.SubApp.SUB_RS232_SETUP, ComboboxPrinter.Text);
            MainMenuUserControl.SetSubAppVisit(MainMenuUserControl.SubApp.SUB_RS232_SETUP, true);
            foreach (var Category in mSerialInformation.Category)
            {
                if (string.Compare(Category, "RS232C", true) == 0)
                {
                    // An RS232C entry that is not yet in the store makes the Setting lookup throw,
                    // which adds it instead.
                    try
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Setting[Category].Clear();
                    }
                    catch
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Category.Add(Category);
                        MainMenuUserControl.gImportedPrinterSettings.Setting.Add(Category, new List<string>());
                    }
                }
                else
                {
                    MainMenuUserControl.gImportedPrinterSettings.Category.Add(Category);
                    MainMenuUserControl.gImportedPrinterSettings.Setting.Add(Category, new List<string>());
                }
            }
            MainMenuUserControl.gImportedPrinterSettings.Item.Clear();
            foreach (var Category in mSerialInformation.Category)
            {
                foreach (var Setting in mSerialInformation.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    MainMenuUserControl.gImportedPrinterSettings.Setting[Category].Add(mSplitTemp[0] + ";" + mSplitTemp[4]);
                }
            }
        }
        /// <summary>
        /// Accepts only a file whose printer model is allowed and matches the selected printer, and
        /// whose RS232C settings are all known to the embedded definition. On any failure a message
        /// is shown, the screen is closed and false is returned.
        /// </summary>
        private bool ImportSettingXmlFile(string filePath)
        {
            PrinterConfigurationInformation printerInformationTemp = new PrinterConfigurationInformation();
            string mSelectedPrinterModel = "";
            mIsImportedXmlFile = true;
            try
            {
                XDocument xDoc = new XDocument();
                try
                {
                    xDoc = XDocument.Load(filePath);
                }
                catch (Exception ex1)
                {
                    MessageBox.Show(ex1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }
                // The expected layout is Application/PrinterConfiguration/Category/Setting with
                // name and value attributes, as written by ExportSettingsXmlFile.
                var xRoot = xDoc.Element("Application").Element("PrinterConfiguration");
                printerInformationTemp.Category.Clear();
                printerInformationTemp.Setting.Clear();
                printerInformationTemp.Item.Clear();
                string mCategoryNameTemp = "";
                string nameTemp = "";
                string addressTemp = "";

                mSelectedPrinterModel = xRoot.Attribute("model").Value.ToString();

                if (!mCommonFunction.IsPrinterModelAllowed(mSelectedPrinterModel))
                {
                    MessageBox.Show("Unknown printer model", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }
                if (!mCommonFunction.IsSelectedPrinterModelSameWithImportedXmlPrinterModel(mBaseWindow, mSelectedPrinterModel))
                {
                    
                    MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }

                //Import active printer from XML file
                foreach (XElement category in xRoot.Elements("Category"))
                {
                    mCategoryNameTemp = category.Attribute("name").Value.ToString();

                    // The category match here is case-sensitive, unlike in ReadXmlFile.
                    if (string.Compare(mCategoryNameTemp, "RS232C", false) == 0)
                    {
                        printerInformationTemp.Category.Add(mCategoryNameTemp);
                        printerInformationTemp.Setting.Add(mCategoryNameTemp, new List<string>());
                        //Import active printer from XML file
                        foreach (XElement element in category.Elements("Setting"))
                        {
                            nameTemp = element.Attribute("name").Value.ToString();
                            addressTemp = element.Attribute("value").Value.ToString();
                            printerInformationTemp.Setting[mCategoryNameTemp].Add(nameTemp + ";" + addressTemp);
                        }
                    }
                }
                // Reloads the embedded definition so imported values are merged onto fresh
                // records.
                ReadXmlFile(GetEmbeddedXmlPath(GetAndStorePrinterModel()), gCategory);
                // A file without an RS232C category fails here or throws, and both paths end as an
                // incorrect format.
                if (printerInformationTemp.Setting[gCategory].Count == 0)
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }
                ComboboxPrinter.Text = mSelectedPrinterModel;
                var SettingTemp = "";
                //To ensure the matching between old and new XML file
                bool MatchingNameIndicator = true;
                // For each imported setting the first record whose string contains the imported
                // name is used; both the current and the new value take the imported value.
                foreach (var tempSetting in printerInformationTemp.Setting[gCategory])
                {
                    string[] printerSplit = tempSetting.Split(';');
                    foreach (var Category in mSerialInformation.Category)
                    {
                        if (string.Compare(Category, gCategory) == 0)
                        {
                            MatchingNameIndicator = true;
                            foreach (var Setting in mSerialInformation.Setting[Category])
                            {
                                if (Setting.Contains(printerSplit[0]))
                                {
                                    mSplitTemp = Setting.Split(';');
                                    mSplitTemp[4] = printerSplit[1];
                                    mSplitTemp[2] = printerSplit[1];
                                    // Records are joined with '*' and split again below, so values
                                    // must not contain '*'. The order of the imported file decides
                                    // the order of the records.
                                    SettingTemp = SettingTemp + string.Join(";", mSplitTemp) + "*";
                                    MatchingNameIndicator = false;
                                    break;
                                }
                            }
                            if (MatchingNameIndicator)
                            {
                                MessageBox.Show("Uknown setting ->" + printerSplit[0], "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                BackMainPage();
                                return false;
                            }
                        }
                    }
                }

                // Records from the embedded definition that the file does not name are dropped
                // from the list.
                mSerialInformation.Setting[gCategory].Clear();
                mSplitTemp = SettingTemp.Split('*');
                foreach (var Setting in mSplitTemp)
                {
                    if (Setting != "")
                    {
                        mSerialInformation.Setting[gCategory].Add(Setting);
                    }
                }
                UpdateParameterList(false);
                // The model stays locked to the imported one until a printer selection re-enables
                // it.
                ComboboxPrinter.IsEnabled = false;
            }
            catch
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                BackMainPage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Closes the screen. Changed values are kept in the temporary file for the next visit;
        /// otherwise that file is removed.
        /// </summary>
        private void BackMainPage()
        {
            if (string.Compare(PrinterSettings.InitialSetting, ComposeSettingCommand(), true) != 0)
            {
                MainMenuUserControl.SetModificationIndicator(3);
            }
            if (mIsModified)
            {
                ExportSettingsXmlFile(AppConfig.TempSerialSettingXml);
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempSerialSettingXml);
            }
            // The handler is unsubscribed so a closed screen no longer reacts to printer
            // selection.
            mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.CloseUserControl(this);
        }

        /// <summary>
        /// Shows the choice dialog for one setting and writes the chosen value into index 4 of its
        /// record. ItemIndex is the row position, which equals the record position because
        /// UpdateParameterList numbers rows in list order.
        /// </summary>
        private void StoreModifiedSetting(string CategoryPage, int ItemIndex)
        {
            string SettingName = mSerialInformation.Setting[CategoryPage].ElementAt<string>(ItemIndex);
            mSplitTemp = SettingName.Split(';');
            string nameTemp = mSplitTemp[0];
            string addressTemp = mSplitTemp[1];
            string currentValueTemp = (mSplitTemp[2]).ToLower();
            string defaultValueTemp = mSplitTemp[3];
            string newValueTemp = mSplitTemp[4];
            string typeValueTemp = mSplitTemp[5];
            string SubListTemp = "";
            //To generate one sub list
            foreach (var Item in mSerialInformation.Item[nameTemp])
            {
                var ItemSplit = Item.Split(';');
                // The dialog receives alternating lines of display name and lower-cased value, for
                // example "115200\n00\n9600\n04"; the trailing newline is cut below.
                SubListTemp = SubListTemp + ItemSplit[1] + "\n" + ItemSplit[0].ToLower() + "\n";
            }
            SubListTemp = SubListTemp.Substring(0, SubListTemp.Length - 1);
            //
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings.Add("name", nameTemp);
            settings.Add("index", addressTemp);
            settings.Add("type", typeValueTemp);
            settings.Add("default", defaultValueTemp);
            settings.Add("subList", SubListTemp);
            settings.Add("current", currentValueTemp);
            settings.Add("new", newValueTemp);
            SubListInputWindow subListInputWindow = new SubListInputWindow(settings, mImageColor, mTranslate);
            subListInputWindow.Owner = mBaseWindow;
            subListInputWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // A cancelled dialog leaves Setting null and the record unchanged.
            subListInputWindow.ShowDialog();
            settings = subListInputWindow.Setting;
            if (settings != null)
            {
                string ValueTemp = settings["current"];
                string selectedValue = settings["new"];
                if (string.Compare(ValueTemp, selectedValue, true) != 0)
                {
                    mSplitTemp[4] = selectedValue;
                }
                else
                {
                    mSplitTemp[4] = ValueTemp;
                }
                var newSetting = string.Join(";", mSplitTemp);
                mSerialInformation.Setting[CategoryPage].Remove(SettingName);
                // Reinserting at the same index keeps the record order, which decides the byte
                // order of the composed command.
                mSerialInformation.Setting[CategoryPage].Insert(Convert.ToInt32(ItemIndex), newSetting);
            }
        }

        private void LoadComboBoxPrinterModel()
        {
            ComboboxPrinter.Items.Add(mSerialInformation.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.CLARA));
            ComboboxPrinter.Items.Add(mSerialInformation.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.AMY));
        }
        /// <summary>
        /// Ethernet transfers get a 5 ms pause after each read; other interfaces get none.
        /// </summary>
        private void AddTransferDelay(PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Interface == PrinterInterface.Ethernet)
            {
                Thread.Sleep(5);
            }
        }
        /// <summary>
        /// A read needs exactly one printer of known type. With more than one selected, the whole
        /// selection is cleared.
        /// </summary>
        private bool GetParamHandling()
        {
            if (IsNoPrinterSelected())
            {
                return false;
            }
            if (GetTotalConnectedPrinter() > 1)
            {
                MessageBox.Show("Multiple interfaces selection are detected.\r\nApplication ignore the data from the printer.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
                {
                    mBaseWindow.AllPrinterList[i].IsSelected = false;
                }
                mBaseWindow.UpdatePrinterListSelection();
                return false;
            }
            if (GetTotalConnectedPrinter() == 1 && IsUnknownPrinterDetected())
            {
                return false;
            }
            return true;
        }
        private int GetTotalConnectedPrinter()
        {
            var zaldefenIf = mBaseWindow.ZALDEFENInterface;
            return mBaseWindow.GetSelectedPrinterList().Count<PrinterInformation>();
        }
        private bool IsUnknownPrinterDetected()
        {
            var zaldefenIf = mBaseWindow.ZALDEFENInterface;
            foreach (var printerInfo in mBaseWindow.GetSelectedPrinterList())
            {
                if (printerInfo.Type == PrinterType.UnknownPrinter)
                {
                    MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }
        private bool IsNoPrinterSelected()
        {
            var zaldefenIf = mBaseWindow.ZALDEFENInterface;
            if (mBaseWindow.GetSelectedPrinterList().Count == 0)
            {
                MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Keeps a single printer selected. Selecting one re-reads its settings; when the data came
        /// from an imported file, the printer must match the imported model first.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            if (!mCommonFunction.ImportXmlLatch)
            {
                ComboboxPrinter.IsEnabled = true;
            }
            // Deselect events only re-enable the model box.
            if (!mBaseWindow.AllPrinterList[Index].IsSelected)
            {
                return;
            }
            for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
            {
                mBaseWindow.AllPrinterList[i].IsSelected = false;
            }
            mBaseWindow.AllPrinterList[Index].IsSelected = true;
            mBaseWindow.UpdatePrinterListSelection();

            ValviRia.ZALDEFENInterface zaldefenIf = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
           
            if (printerList.Count<PrinterInformation>() == 1)
            {
                // Without authentication the screen closes instead of talking to the printer.
                if (!MainMenuUserControl.gIsPassAuthentication)
                {
                    BackMainPage();
                    return;
                }
                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;
                mBaseWindow.LockCommunicationMode(true);
                foreach (PrinterInformation printerInfo in printerList)
                {
                    if (printerInfo.Type == PrinterType.UnknownPrinter)
                    {
                        MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        mBaseWindow.LockCommunicationMode(false);
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        ComboboxPrinter.IsEnabled = true;
                        return;
                    }
                    if (mIsImportedXmlFile)
                    {
                        if (!mCommonFunction.IsImportedXmlPrinterModelPrinterModelSameWithSelectedPrinter(mBaseWindow, ComboboxPrinter.Text))
                        {
                            
                            MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            BackMainPage();
                            return;
                        }
                        // The model check runs only for the first printer chosen after an import.
                        mIsImportedXmlFile = false;
                    }
                }
                StartGetPrinterDataThread(true);
            }
            else
            {
                ComboboxPrinter.IsEnabled = true;
            }
        }

        /// <summary>
        /// Re-reads the printer and compares the command built from the values read with what was
        /// sent, ignoring case; a failed read or a transfer error counts as a mismatch.
        /// </summary>
        private bool IsSettingSame(string ModifiedSetting)
        {
            List<PrinterInformation> readPrinterList = mBaseWindow.GetSelectedPrinterList();
            if (readPrinterList.Count != 1 || !GetPrinterData(readPrinterList[0], mBaseWindow.ZALDEFENInterface))
            {
                return false;
            }
            if (mTransferError)
            {
                return false;
            }
            string Settings = mBaseSetCommand;
            foreach (var Setting in mSerialInformation.Setting[gCategory])
            {
                string[] readSplit = Setting.Split(';');
                Settings = Settings + readSplit[1] + readSplit[2];
            }
            Settings = Settings + "FF" + "1DFF";
            return string.Compare(ModifiedSetting, Settings, true) == 0 ? true : false;
        }
        /// <summary>
        /// Sends the raw command to every selected printer, stopping at the first model mismatch,
        /// failed initialisation or exception. All printers must share the same spec first.
        /// </summary>
        private bool SendData(ref Byte[] Command, Int32 CommandLength)
        {
            ZALDEFENInterface zaldefenIf = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();

            if (!mSerialLimitation.AreSamePrintersSpec(mBaseWindow))
            {
                MessageBox.Show("Multiple printers have different spec", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            foreach (PrinterInformation printerInfo in printerList)
            {
                try
                {
                    if (mSerialInformation.GetPrinterModel(printerInfo).CompareTo(ComboboxPrinter.Text) != 0)
                    {
                        MessageBox.Show("Printer model is not match", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    if (printerInfo.InitAsXXXX(zaldefenIf) != 0)
                    {
                        zaldefenIf.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    zaldefenIf.OpenPort(200);
                    zaldefenIf.SendPort(Command, (UInt32)CommandLength, 1000);
                    zaldefenIf.ClosePort();
                    zaldefenIf.Fini();

                    // Gap between printers before the next port is opened.
                    Thread.Sleep(300);
                }
                catch
                {
                    if (printerList.Count > 0)
                    {
                        MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    zaldefenIf.Fini();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Counts settings whose new value differs from the value read from the printer; each one
        /// adds a step to the progress bar.
        /// </summary>
        private int GetTotalModifiedItem()
        {
            int TotalModified = 0;
            foreach (var Setting in mSerialInformation.Setting[gCategory])
            {
                mSplitTemp = Setting.Split(';');
                if (string.Compare(mSplitTemp[2], mSplitTemp[4], true) != 0)
                {
                    TotalModified++;
                }
            }
            return TotalModified;
        }
        /// <summary>
        /// Builds the set command as hex text: base set command, then address and new value for
        /// each setting in list order, then "FF" and "1DFF". Example: setCmd "AABB" with settings
        /// (01, 00) and (02, 03) gives "AABB01000203FF1DFF". The records are also rewritten in
        /// place.
        /// </summary>
        private string ComposeSettingCommand()
        {
            int TotalModified = 0;
            // Room for 100 settings in the category.
            string[] SettingsTemp = new string[100];
            string SetCommand = mBaseSetCommand;
            foreach (var Settings in mSerialInformation.Setting[gCategory])
            {
                mSplitTemp = Settings.Split(';');
                SetCommand = SetCommand + mSplitTemp[1];
                SetCommand = SetCommand + mSplitTemp[4];
                SettingsTemp[TotalModified] = string.Join(";", mSplitTemp);
                TotalModified++;
            }
            SetCommand = SetCommand + "FF";
            SetCommand = SetCommand + "1DFF";
            //Update the mSerialInformation.Setting with new value
            mSerialInformation.Setting[gCategory].Clear();
            for (int i = 0; i < TotalModified; i++)
            {
                mSerialInformation.Setting[gCategory].Add(SettingsTemp[i]);
            }
            return SetCommand;
        }
        /// <summary>
        /// Sends the composed command, then waits for the printer to apply it and checks the result
        /// by reading it back.
        /// </summary>
        private void SendSetting()
        {
            #region Transfer data to Printer
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.LockCommunicationMode(true);
            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
            string modifiedSetting = "";

            modifiedSetting = ComposeSettingCommand();
            //Convert string to be Byte
            int cmdLength = 0;
            // Each pair of hex characters becomes one byte, so the command must have an even
            // length; "AABB01000203FF1DFF" gives 9 bytes.
            Byte[] cmdByteArr = new Byte[modifiedSetting.Length / 2];
            for (int idx = 0; idx < modifiedSetting.Length; idx = idx + 2)
            {
                cmdByteArr[cmdLength] = Byte.Parse(modifiedSetting.Substring(idx, 2), System.Globalization.NumberStyles.HexNumber);
                cmdLength++;
            }
            int TotalModified = 0;
            TotalModified = GetTotalModifiedItem();
            if (SendData(ref cmdByteArr, cmdLength))
            {
                #region Progress Bar Initialization
                StkPnlListView.IsEnabled = false;
                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;
                SerialProgressBarText.Text = "Please wait while the printer is configuring...";
                SetProgressBarVisibility(true);

                // The wait runs off the UI thread; progress updates and the read-back are
                // marshalled back through the Dispatcher.
                Task.Factory.StartNew(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        SerialProgressBar.Minimum = 0;
                        // One tick per 20 fixed steps plus one per changed setting.
                        SerialProgressBar.Maximum = 20 + TotalModified;
                        SerialProgressBar.Value = 0;
                    });
                    List<PrinterInformation> printerList2 = mBaseWindow.GetSelectedPrinterList();
                    // On Ethernet, after 5 s, waiting continues, at most one second per progress
                    // step, while the printer still answers ping, that is, until it goes away to
                    // apply the settings.
                    if (printerList2[0].Interface == PrinterInterface.Ethernet)
                    {
                        Thread.Sleep(5000);
                        CommonFunction.WaitWhilePingAnswered(printerList2[0].EthernetInterface.EthernetInformation.IPAddress, 20 + TotalModified);
                    }
                    // A serial tick takes about 770 ms (400 + 370), other non-Ethernet ticks 400
                    // ms; an Ethernet tick takes 1100 ms while the printer does not answer ping
                    // and 100 ms once it does.
                    for (int sec = 0; sec < 20 + TotalModified; sec++)
                    {
                        if (printerList2[0].Interface == PrinterInterface.Ethernet)
                        {
                            if(!CommonFunction.PingHost(printerList2[0].EthernetInterface.EthernetInformation.IPAddress))
                            {
                                Thread.Sleep(1100);
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                        else
                        {
                            Thread.Sleep(400);
                        }
                        if(printerList2[0].Interface == PrinterInterface.Serial)
                        {
                            
                            Thread.Sleep(370);
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            SerialProgressBar.Value = SerialProgressBar.Value + 1;
                        });
                        // When DHCP needs waiting for, each tick adds a second while the printer
                        // does not answer ping.
                        if (CommonFunction.NeedWaitDhcpConnection && !CommonFunction.PingHost(printerList2[0].EthernetInterface.EthernetInformation.IPAddress))
                        {
                            Thread.Sleep(1000);
                        }

                    }
                
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    var zaldefenIf = mBaseWindow.ZALDEFENInterface;
                    printerList = mBaseWindow.GetSelectedPrinterList();
                    if (printerList.Count<PrinterInformation>() == 1)
                    {
                        if (printerList[0].Interface == PrinterInterface.Ethernet)
                        {
                            // Ethernet connections are authenticated again before the read-back.
                            CommonFunction.TcpAuthentication(mBaseWindow, MainMenuUserControl.gEthernetPassword);
                        }
                        foreach (PrinterInformation printerInfo in printerList)
                        {
                            // For a serial printer, the local port settings are changed to the
                            // values just written so the read-back can reach the printer at its
                            // new settings.
                            if (printerInfo.Interface == PrinterInterface.Serial)
                            {
                                foreach (var Category in mSerialInformation.Category)
                                {
                                    foreach (var Settings in mSerialInformation.Setting[Category])
                                    {
                                        mSplitTemp = Settings.Split(';');
                                        switch (mSplitTemp[0].ToLower())
                                        {
                                            case "baudrate":
                                                switch (mSplitTemp[4].ToLower())
                                                {
                                                    // Value codes map to port settings: 00 = 115.2K, 01
                                                    // = 57.6K, 02 = 38.4K, 03 = 19.2K, 04 = 9.6K baud.
                                                    // Unlisted codes leave the port as it is.
                                                    case "00":
                                                        printerInfo.SerialInterface.BaudRate = BaudRate.B115200;
                                                        break;
                                                    case "01":
                                                        printerInfo.SerialInterface.BaudRate = BaudRate.B57600;
                                                        break;
                                                    case "02":
                                                        printerInfo.SerialInterface.BaudRate = BaudRate.B38400;
                                                        break;
                                                    case "03":
                                                        printerInfo.SerialInterface.BaudRate = BaudRate.B19200;
                                                        break;
                                                    case "04":
                                                        printerInfo.SerialInterface.BaudRate = BaudRate.B9600;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "databit":
                                                switch (mSplitTemp[4].ToLower())
                                                {
                                                    case "00":
                                                        printerInfo.SerialInterface.DataBits = DataBits.Bit8;
                                                        break;
                                                    case "01":
                                                        printerInfo.SerialInterface.DataBits = DataBits.Bit7;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "stopbit":
                                                switch (mSplitTemp[4].ToLower())
                                                {
                                                    case "00":
                                                        printerInfo.SerialInterface.StopBits = System.IO.Ports.StopBits.One;
                                                        break;
                                                    case "01":
                                                        printerInfo.SerialInterface.StopBits = System.IO.Ports.StopBits.Two;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "parity":
                                                switch (mSplitTemp[4].ToLower())
                                                {
                                                    case "00":
                                                        printerInfo.SerialInterface.Parity = System.IO.Ports.Parity.None;
                                                        break;
                                                    case "01":
                                                        printerInfo.SerialInterface.Parity = System.IO.Ports.Parity.Even;
                                                        break;
                                                    case "02":
                                                        printerInfo.SerialInterface.Parity = System.IO.Ports.Parity.Odd;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            case "flowcontrol":
                                                switch (mSplitTemp[4].ToLower())
                                                {
                                                    // Code 00 leaves the current flow control unchanged.
                                                    case "00":
                                                        break;
                                                    case "01":
                                                        printerInfo.SerialInterface.FlowControl = System.IO.Ports.Handshake.RequestToSend;
                                                        break;

                                                    default:
                                                        break;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                printerInfo.UpdatePrinterInformation(zaldefenIf);
                            }
                        }
                        // Success clears the import latch so later reads show printer values
                        // again.
                        if (IsSettingSame(modifiedSetting))
                        {
                            MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                            mCommonFunction.ImportXmlLatch = false;
                            UpdateParameterList(true);
                        }
                        else
                        {
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            UpdateParameterList(false);
                        }
                    }
                    else
                    {
                        // With several printers each is read back and compared; despite its name,
                        // IsEverythingSuccess turns true on the first failure.
                        bool IsEverythingSuccess = false;
                        foreach (PrinterInformation printerInfo in printerList)
                        {
                            if (!GetPrinterData(printerInfo, zaldefenIf))
                            {
                                IsEverythingSuccess = true;
                                break;
                            }
                            var Settings = ComposeSettingCommand();
                            if (string.Compare(modifiedSetting, Settings, true) != 0)
                            {
                                IsEverythingSuccess = true;
                                break;
                            }
                            Thread.Sleep(200);
                        }
                        if (!IsEverythingSuccess)
                        {
                            MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    StkPnlListView.IsEnabled = true;
                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    mBaseWindow.LockCommunicationMode(false);
                    SetProgressBarVisibility(false);
                    mBaseWindow.UpdatePrinterListSelection();
                }));  }
                );
                #endregion
            }
            else
            {
                mBaseWindow.LockCommunicationMode(false);
            }
            #endregion
        }
        /// <summary>
        /// Picks the model from the one selected printer when its type is known, else from the
        /// combo box, with CLARA as the fallback when nothing is selected or the box is empty.
        /// </summary>
        private string GetAndStorePrinterModel()
        {
            mPrinterModel = mSerialInformation.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.CLARA);
            var zaldefenIf = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
            if (printerList.Count == 1)
            {
                mBaseWindow.LockCommunicationMode(true);
                foreach (PrinterInformation printerInfo in printerList)
                {
                    if (printerInfo.Type == PrinterType.UnknownPrinter)
                    {
                        break;
                    }
                    else
                    {
                        mPrinterModel = mSerialInformation.GetPrinterModel(printerInfo);
                    }
                }
                mBaseWindow.LockCommunicationMode(false);
            }
            else
            {
                mPrinterModel = ComboboxPrinter.Text;
                if (string.Compare(mPrinterModel, "", true) == 0)
                {
                    mPrinterModel = mSerialInformation.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.CLARA);
                }
                else
                {
                    mPrinterModel = ComboboxPrinter.Text;
                }
            }
            return mPrinterModel;
        }
        /// <summary>
        /// Reads the selected printer's settings and refreshes the list and controls. The work runs
        /// on the UI thread through the Dispatcher, so it may be started from a worker thread.
        /// </summary>
        private void GetParameter()
        {
            Thread.Sleep(TimeSpan.FromSeconds(1));
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                string passcode = "";

                var zaldefenIf = mBaseWindow.ZALDEFENInterface;
                List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
                mBaseWindow.LockCommunicationMode(true);
                if (printerList.Count == 1)
                {
                    foreach (PrinterInformation printerInfo in printerList)
                    {
                        if (printerInfo.Type == PrinterType.UnknownPrinter)
                        {
                            SetProgressBarVisibility(false);
                            mBaseWindow.LockCommunicationMode(false);
                            ContextMenuAction.IsEnabled = true;
                            BackButton.IsEnabled = true;
                            break;
                        }
                        else
                        {
                            passcode = mSerialInformation.GetPrinterModel(printerInfo);
                            if (GetPrinterData(printerInfo, zaldefenIf))
                            {
                                ComboboxPrinter.IsEnabled = false;
                                CommonFunction.IsNeedTakeCareDhcpModeInRebootCase(mBaseWindow);
                            }
                        }
                    }
                }
                // passcode holds the model name of the printer read; it stays empty when no single
                // known printer was read.
                ComboboxPrinter.SelectedItem = passcode;
                UpdateParameterList(true);
                SetProgressBarVisibility(false);
                mBaseWindow.LockCommunicationMode(false);
                ContextMenuAction.IsEnabled = true;
                BackButton.IsEnabled = true;
            }));
        }
        /// <summary>
        /// Lower-case hex, two characters per byte, for example { 0x0A, 0xFF } gives "0aff".
        /// </summary>
        static string ByteArrayToString(Byte[] DataArray)
        {
            StringBuilder outputString = new StringBuilder(DataArray.Length * 2);
            foreach (Byte data in DataArray)
            {
                outputString.AppendFormat("{0:x2}", data);
            }
            return outputString.ToString();
        }
        /// <summary>
        /// Reads every setting with its own 3-byte command (base get command plus address) and
        /// stores the one-byte reply as two hex characters in index 2, and in index 4 unless the
        /// import latch is set. Returns false on initialisation failure, a -9 result, an exception,
        /// or when any setting returns -6.
        /// </summary>
        private bool GetPrinterData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            string getCommand = "";
            string SettingTemp2 = "";
            int zaldefenIfResult = 0;

            int index = 0;
            string[] settingCollect = new string[100];
            foreach (var Category in mSerialInformation.Category)
            {
                index = 0;
                mTransferError = false;
                foreach (var Settings in mSerialInformation.Setting[Category])
                {
                    mSplitTemp = Settings.Split(';');
                    getCommand = mBaseGetCommand;
                    getCommand += mSplitTemp[1];
                    zaldefenIfResult = PrinterInfo.InitAsXXXX(ZaldefenIf);
                    if (zaldefenIfResult != 0)
                    {
                        ZaldefenIf.Fini();
                        return false;
                    }
                    // The base get command plus address must hold at least 6 hex characters; only
                    // the first 3 bytes are sent.
                    Byte cmd1 = Byte.Parse(getCommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    Byte cmd2 = Byte.Parse(getCommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    Byte cmd3 = Byte.Parse(getCommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    Byte[] respData = new Byte[1];
                    Byte[] cmdBytes = new Byte[] { cmd1, cmd2, cmd3 };
                    try
                    {
                        zaldefenIfResult = ZaldefenIf.Transfer(mSerialInformation.GetTransferType(PrinterInfo), cmdBytes, (UInt32)cmdBytes.Length, ref respData, 200);
                        AddTransferDelay(PrinterInfo);

                        // A -6 result records the setting as unreadable and the loop continues;
                        // the names are reported together at the end.
                        if (zaldefenIfResult == -6)
                        {
                            SettingTemp2 = SettingTemp2 + "- " + mSplitTemp[0];
                            SettingTemp2 += "\r\n";
                        }
                        else
                        {
                            if (zaldefenIfResult == -9)
                            {
                                MessageBox.Show("Transfer failed", "sError", MessageBoxButton.OK, MessageBoxImage.Error);
                                ZaldefenIf.Fini();
                                mTransferError = true;
                                return false;
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Transfer failed", "sError", MessageBoxButton.OK, MessageBoxImage.Error);
                        ZaldefenIf.Fini();
                        return false;
                    }
                    finally
                    {
                        ZaldefenIf.Fini();
                    }
                    mSplitTemp[2] = ByteArrayToString(respData);
                    if (!mCommonFunction.ImportXmlLatch)
                    {
                        mSplitTemp[4] = ByteArrayToString(respData);
                    }
                    settingCollect[index] = string.Join(";", mSplitTemp);
                    index++;
                }
                // Records are replaced in the same order they were read.
                mSerialInformation.Setting[Category].Clear();
                for (int i = 0; i < index; i++)
                {
                    mSerialInformation.Setting[Category].Add(settingCollect[i]);
                }
            }
            if (string.Compare(SettingTemp2, "", true) != 0)
            {
                SettingTemp2 = "Application can't get below setting item:\r\n" + SettingTemp2;
                MessageBox.Show(SettingTemp2, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        //parameter setting list UI update
        private void UpdateParameterList(bool IsNeedGetPrinterData)
        {
            GeneralSettingUserControl GeneralSettingUserControl;
            int SettingCounter = 0;
            bool IsDefaultSetting = false;
            bool NormalColorBool = true;
            StkPnlListView.Children.Clear();
            #region
            if (IsNeedGetPrinterData)
            {
                ValviRia.ZALDEFENInterface zaldefenIf = mBaseWindow.ZALDEFENInterface;
                List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
                if (printerList.Count<PrinterInformation>() == 1 && !IsUnknownPrinterDetected())
                {
                    mBaseWindow.LockCommunicationMode(true);
                    foreach (PrinterInformation printerInfo in printerList)
                    {
                        GetPrinterData(printerInfo, zaldefenIf);
                    }
                    mBaseWindow.LockCommunicationMode(false);
                }
            }
            #endregion
            mIsModified = false;
            IsDefaultSetting = false;
            //collect all information from embedded xml
            foreach (var Category in mSerialInformation.Category)
            {
                string nameTemp = "";
                string defaultValueTemp = "";
                string currentValueTemp = "";
                string newValueTemp = "";
                foreach (var settings in mSerialInformation.Setting[Category])
                {
                    mSplitTemp = settings.Split(';');
                    nameTemp = mSplitTemp[0];
                    string addressTemp = (mSplitTemp[1]);
                    defaultValueTemp = (mSplitTemp[2]);
                    string oldValueTemp2 = (mSplitTemp[2]);
                    newValueTemp = mSplitTemp[4];
                    if (string.Compare(defaultValueTemp, newValueTemp, true) == 0)
                    {
                        IsDefaultSetting = false;
                    }
                    else
                    {
                        mIsModified = true;
                        IsDefaultSetting = true;
                        defaultValueTemp = newValueTemp;
                    }
                    currentValueTemp = gUndefinedSetting;
                    // Items are stored as "value;name"; the element after a matching value is its
                    // display name. Without a match the row shows "Unknown".
                    foreach (var item in mSerialInformation.Item[nameTemp])
                    {
                        mSplitTemp = item.Split(';');
                        for (int i = 0; i < mSplitTemp.Length; i++)
                        {
                            if (string.Compare(mSplitTemp[i], defaultValueTemp, true) == 0)
                            {
                                i++;
                                currentValueTemp = mSplitTemp[i];
                                break;
                            }
                        }
                    }
                    // The row key is its position in the list, used back in StoreModifiedSetting
                    // as the record index.
                    GeneralSettingUserControl = new GeneralSettingUserControl((SettingCounter).ToString(),
                    ZALDEFENCommon.Msg(nameTemp, mTranslate),
                    ZALDEFENCommon.Msg(currentValueTemp, mTranslate),
                    NormalColorBool,
                    IsDefaultSetting);
                    GeneralSettingUserControl.SettingClicked += new GeneralSettingUserControl.SettingClickEventHandler(GeneralSettingUserControl_SettingClicked);
                    StkPnlListView.Children.Add(GeneralSettingUserControl);
                    SettingCounter++;
                }
            }
            if (StkPnlListView.Children.Count > 0)
            {
                #region
                MenuItemGetParameter.IsEnabled = true; ;
                MenuItemSetParameter.IsEnabled = true;
                MenuSetToDefault.IsEnabled = true;
                #endregion
            }
        }
        private void GeneralSettingUserControl_SettingClicked(ClickSettingArgs e)
        {

            StoreModifiedSetting(gCategory, Convert.ToInt32(e.ItemKey));
            UpdateParameterList(false);
        }
        /// <summary>
        /// The embedded translation file is copied to a temporary file, loaded from there, and the
        /// temporary file is deleted afterwards.
        /// </summary>
        private void ReadTranslateXml()
        {
            string mFilePath = PrinterConfigurationInformation.BaseXmlLink + "PrinterConfig_Translate.xml";
            Assembly asm = Assembly.GetExecutingAssembly();
            XmlDocument tempDoc = new XmlDocument();
            tempDoc.Load(asm.GetManifestResourceStream(mFilePath));
            tempDoc.Save(PrinterConfigurationInformation.TempXml);
            if (!ZALDEFENFile.IsExist(PrinterConfigurationInformation.TempXml))
            {
                MessageBox.Show("No Translate File", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            XDocument xDoc = new XDocument();
            try
            {
                xDoc = XDocument.Load(PrinterConfigurationInformation.TempXml);
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            mTranslate = ZALDEFENCommon.ParseTranslateXML(xDoc.Element("Translate"));
            System.IO.File.Delete(PrinterConfigurationInformation.TempXml);
        }

        /// <summary>
        /// Loads the embedded definition for one model and keeps only the named category, clearing
        /// all previous records. New values start equal to the XML value, so no row counts as
        /// changed right after loading.
        /// </summary>
        private bool ReadXmlFile(string FilePath, string Category)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            XmlDocument tempDoc = new XmlDocument();
            tempDoc.Load(asm.GetManifestResourceStream(FilePath));
            tempDoc.Save(PrinterConfigurationInformation.TempXml);
            try
            {
                XDocument xDoc = new XDocument();
                try
                {
                    xDoc = XDocument.Load(PrinterConfigurationInformation.TempXml);
                }
                catch (Exception ex1)
                {
                    MessageBox.Show(ex1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                var xRoot = xDoc.Element("PrinterConfiguration");
                mSerialInformation.Category.Clear();
                mSerialInformation.Setting.Clear();
                mSerialInformation.Item.Clear();
                //local temporary variable
                string categoryTemp = "";
                string nameTemp = "";
                string addressTemp = "";
                string valueTemp = "";
                string defaultTemp = "";
                string defaultValue2 = "";
                string typeTemp = "";
                string valueTemp2 = "";
                string nameTemp2 = "";
                // The root must carry getCmd and setCmd; their hex text starts every read and
                // write command.
                mBaseGetCommand = xRoot.Attribute("getCmd").Value.ToString();
                mBaseSetCommand = xRoot.Attribute("setCmd").Value.ToString();
                foreach (var categories in xRoot.Elements("Category"))
                {
                    categoryTemp = categories.Attribute("name").Value.ToString();
                    if (string.Compare(Category, categoryTemp, true) == 0)
                    {
                        mSerialInformation.Category.Add(categoryTemp);
                        mSerialInformation.Setting.Add(categoryTemp, new List<string>());
                        foreach (var Settings in categories.Elements("Setting"))
                        {
                            nameTemp = Settings.Attribute("name").Value.ToString();
                            addressTemp = Settings.Attribute("address").Value.ToString();
                            valueTemp = Settings.Attribute("value").Value.ToString();
                            defaultTemp = Settings.Attribute("default").Value.ToString();
                            typeTemp = Settings.Attribute("type").Value.ToString();
                            defaultValue2 = valueTemp;
                            mSerialInformation.Setting[categoryTemp].Add(nameTemp + ";" + addressTemp + ";" + valueTemp + ";" + defaultTemp + ";" + defaultValue2 + ";" + typeTemp);
                            // Item lists are keyed by setting name only, so a name repeated in the
                            // category makes Add throw, which ends as an incorrect format.
                            mSerialInformation.Item.Add(nameTemp, new List<string>());
                            foreach (var item in Settings.Elements("Item"))
                            {
                                valueTemp2 = item.Attribute("value").Value.ToString();
                                nameTemp2 = item.Attribute("name").Value.ToString();
                                mSerialInformation.Item[(nameTemp)].Add(valueTemp2 + ";" + nameTemp2);
                            }
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps a model name to its embedded definition; unlisted names give an empty path.
        /// </summary>
        private string GetEmbeddedXmlPath(string PrinterModel)
        {
            string FilePath = "";
            switch (PrinterModel)
            {
                case "TRST-AXX":
                    FilePath = mSerialInformation.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.GENT);
                    break;
                case "TRST-P1X":
                    FilePath = mSerialInformation.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.CLARA);
                    break;
                case "TRST-P2X":
                    FilePath = mSerialInformation.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.AMY);
                    break;
                case "LOP-3X":
                    FilePath = mSerialInformation.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.VEGAS);
                    break;
                case "KOP-3X":
                    FilePath = mSerialInformation.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.PONY);
                    break;
                default:
                    break;
            }
            return FilePath;
        }
        /// <summary>
        /// Stores the values for "export all settings" before asking, so they are kept even when
        /// the user stays on the page.
        /// </summary>
        private void BackImgClicked(object sender, MouseButtonEventArgs e)
        {
            StoreSettingsForExportAllSettings();
            if (mIsModified)
            {
                if (MessageBox.Show("There is modified printer settings.\r\nDo you want to close this page?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            BackMainPage();
        }
        private void SetProgressBarVisibility(bool IsVisible)
        {
            if (IsVisible)
            {
                SerialProgressBar.Visibility = Visibility.Visible;
                SerialProgressBarText.Visibility = Visibility.Visible;
            }
            else
            {
                SerialProgressBar.Visibility = Visibility.Hidden;
                SerialProgressBarText.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Opens the image's context menu on a left click as well.
        /// </summary>
        private void ContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ContextMenu contextMenu = ((sender as Image).ContextMenu);
                contextMenu.PlacementTarget = (sender as Image);
                contextMenu.IsOpen = true;
            }
        }
        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Name.Equals("MenuItemGetParameter"))
            {
                if (!GetParamHandling())
                {
                    return;
                }
                StartGetPrinterDataThread(true);
            }
            else if ((sender as MenuItem).Name.Equals("MenuItemSetParameter"))
            {
                if (IsNoPrinterSelected())
                {
                    return;
                }
                if (IsUnknownPrinterDetected())
                {
                    return;
                }
                SendSetting();
            }
            else if ((sender as MenuItem).Name.Equals("MenuImportFromFile"))
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "XML (*.xml)|*.xml";
                if (dialog.ShowDialog() == true)
                {
                    if (ImportSettingXmlFile(dialog.FileName))
                    {
                        mCommonFunction.ImportXmlLatch = true;
                        MessageBox.Show("Settings Imported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportToFile"))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "XML (*.xml)|*.xml";
                if (saveFileDialog.ShowDialog() == true)
                {
                    if (ExportSettingsXmlFile(saveFileDialog.FileName))
                    {
                        MessageBox.Show("Settings Exported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Settings Exported Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportAsBinaryFile"))
            {
                SaveFileDialog SaveDialog = new SaveFileDialog();
                SaveDialog.Filter = "bin (*.bin)|*.bin";
                if (SaveDialog.ShowDialog() == true)
                {
                    try
                    {
                        string Command = "";
                        Command = ComposeSettingCommand();
                        int i = 0;
                        Byte[] Bytecommand = new Byte[Command.Length / 2];
                        for (int idx = 0; idx < Command.Length; idx = idx + 2)
                        {
                            Bytecommand[i] = Byte.Parse(Command.Substring(idx, 2), System.Globalization.NumberStyles.HexNumber);
                            i++;
                        }
                        // The binary file holds the same bytes that SendSetting sends.
                        ZALDEFENFile.WriteBinary(SaveDialog.FileName, Bytecommand, false);
                        MessageBox.Show("Settings Saved Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch
                    {
                        MessageBox.Show("Settings Saved Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportAsTextFile"))
            {
                SaveFileDialog SaveDialog = new SaveFileDialog();
                SaveDialog.Filter = "txt (*.txt)|*.txt";
                if (SaveDialog.ShowDialog() == true)
                {
                    try
                    {
                        string Command = "";
                        Command = ComposeSettingCommand();
                        string Command2 = "";
                        // Writes each byte as "0x" plus two hex characters, separated by spaces,
                        // for example "0xAA 0xBB 0xFF".
                        for (int i = 0; i < Command.Length; i = i + 2)
                        {
                            if (i < Command.Length - 2)
                            {
                                Command2 = Command2 + "0x" + Command.Substring(i, 2) + " ";
                            }
                            else
                            {
                                Command2 = Command2 + "0x" + Command.Substring(i, 2);
                            }
                        }
                        ZALDEFENFile.WriteString(SaveDialog.FileName, Command2, false);
                        MessageBox.Show("Settings Saved Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch
                    {
                        MessageBox.Show("Settings Saved Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuSetToDefault"))
            {
                // Declining the overwrite prompt leaves the values as they are.
                if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                {
                    return;
                }
                int TotalAfterModify = 0;
                // Room for 50 settings in the category.
                string[] SettingsTamp = new string[50];
                foreach (var Settings in mSerialInformation.Setting[gCategory])
                {
                    mSplitTemp = Settings.Split(';');
                    // The default from the embedded XML becomes the new value; nothing is sent
                    // until Set Parameter.
                    mSplitTemp[4] = mSplitTemp[3];
                    SettingsTamp[TotalAfterModify] = string.Join(";", mSplitTemp);
                    TotalAfterModify++;
                }
                mSerialInformation.Setting[gCategory].Clear();
                for (int i = 0; i < TotalAfterModify; i++)
                {
                    mSerialInformation.Setting[gCategory].Add(SettingsTamp[i]);
                }
                UpdateParameterList(false);
                MainMenuUserControl.SetModificationIndicator(3);
            }
        }

        /// <summary>
        /// Changing the model reloads its embedded definition, dropping any unsent edits.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReadXmlFile(GetEmbeddedXmlPath(GetAndStorePrinterModel()), gCategory))
            {
                UpdateParameterList(false);
                ScrollViewerList.ScrollToTop();
            }
        }
    }
}
