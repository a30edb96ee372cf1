using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using EvveNex;
using ValviRia;

namespace SoldaTix.EcoSetting
{
    /// <summary>
    /// Interaction logic for EcoSettingUserControl.xaml
    /// </summary>
    public partial class EcoSettingUserControl : UserControl
    {
        #region Variable declaration

        private bool _isImportedXmlFile
        {
            get;
            set;
        }
        private Dictionary<string, string> _translate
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

        private bool _isModified
        {
            get;
            set;
        }

        private static SolidColorBrush _EcoSettingColor = new SolidColorBrush(Color.FromRgb(239, 223, 40));

        public static SolidColorBrush EcoSettingColor
        {
            get { return EcoSettingUserControl._EcoSettingColor; }
        }

        private static string _UndefinedSetting = "Unknown";

        private static string _gCategory = "Eco";

        private static string gCategory
        {
            get { return EcoSettingUserControl._gCategory; }
        }

        private static string gUndefinedSetting
        {
            get { return EcoSettingUserControl._UndefinedSetting; }
        }

        private SolidColorBrush mImageColor = new SolidColorBrush(Color.FromRgb(93, 190, 211));

        private EcoSettingInformation mEcoSettingInfo = new EcoSettingInformation();

        private CommonFunction mCommonFunction = new CommonFunction();

        private string[] mSplitTemp;

        private BaseWindow mBaseWindow;
        #endregion

        #region Function declaration
        /** 
        * @brief       Constructor
        * @param       -
        */
        public EcoSettingUserControl()
        {
            // The wait cursor stays until all synchronous loading, including the printer read in
            // LoadOnePrinterData, is done.
            Mouse.OverrideCursor = Cursors.AppStarting;

            InitializeComponent();

            mBaseWindow = Application.Current.MainWindow as BaseWindow;

            _isImportedXmlFile = false;

            // Translations are needed before the first UpdateParameterList call, which looks up
            // every label in them.
            ReadTranslateXml();

            SetProgressBarVisibility(false);

            // Filling the combo box and selecting the model fires SelectionChanged, which loads
            // the embedded layout for that model.
            this.FillPrinterComboBox();
            ComboboxPrinter.SelectedItem = MainMenuUserControl.gPrinterModel;

            LoadOnePrinterData();

            // Applies the bulk "import all settings" file only when it lists the Eco category and
            // this page has not been visited yet; gSubAppModified[1] is this page's visit flag,
            // set in the other branch.
            if (MainMenuUserControl.gIsImportedAllSettings && MainMenuUserControl.gCategoryList.Contains("Eco;") && !MainMenuUserControl.gSubAppModified[1])
            {
                // Set before the import so a following printer read keeps the imported values as
                // modified instead of overwriting them.
                mCommonFunction.ImportXmlLatch = true;
                ImportSettingXmlFile(MainMenuUserControl.gImportedAllSettingsPath);
                this.CheckTemporarySettingFile();
                // allowToOverwriteData false skips the overwrite confirmation, since the imported
                // values are meant to stay pending.
                StartGetPrinterDataThread(allowToOverwriteData: false);
            }
            else
            {
                this.CheckTemporarySettingFile();
                if (!IsNoPrinterSelected() && 
                    !CommonFunction.IsUnknownPrinterDetected(mBaseWindow, ShowMessage:false))
                {
                    StartGetPrinterDataThread(allowToOverwriteData: false);
                }
                MainMenuUserControl.gSubAppModified[1] = true;
            }

            mBaseWindow.OnPrinterListSelectionChanged += new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
            Mouse.OverrideCursor = null;

            //Wait printer process finished
            System.Threading.Thread.Sleep(1000);
            // The snapshot used by BackMainPage to decide whether the page changed anything. The
            // one-second sleep blocks the UI thread so the background read started above can
            // finish first.
            PrinterSettings.InitialSetting = this.ComposeSettingCommand();            
        }

        /** 
        * @brief       Event Handle on selecting printer list
        * @param       Index : index of item
        * @return      -
        */
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            // While imported values are latched, the model combo stays locked to the imported
            // model.
            if (!mCommonFunction.ImportXmlLatch)
            {
                ComboboxPrinter.IsEnabled = true;
            }

            // Only a selection event reaches further; deselection just re-enables the combo.
            if (!mBaseWindow.AllPrinterList[Index].IsSelected)
            {
                return;
            }
            
            // Forces a single selection: all entries are cleared, then only the chosen index is
            // set again.
            for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
            {
                mBaseWindow.AllPrinterList[i].IsSelected = false;
            }
            mBaseWindow.AllPrinterList[Index].IsSelected = true;
            mBaseWindow.UpdatePrinterListSelection();

            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;

            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
            if (printerList.Count() == 1)
            {
                // Without authentication the page is closed instead of reading the printer.
                if (!MainMenuUserControl.gIsPassAuthentication)
                {
                    BackMainPage();
                    return;
                }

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
                    else if (_isImportedXmlFile)
                    {
                        // An imported file is only valid for the same model; on a mismatch the
                        // page closes.
                        if (!mCommonFunction.IsImportedXmlPrinterModelPrinterModelSameWithSelectedPrinter(this.mBaseWindow, ComboboxPrinter.Text))
                        {
                            MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            BackMainPage();
                            return;
                        }
                        else
                        {
                            if (mCommonFunction.ImportXmlLatch)
                            {
                                _isImportedXmlFile = true;
                            }
                            else
                            {
                                _isImportedXmlFile = false;
                            }
                        }
                    }
                }
                mBaseWindow.LockCommunicationMode(true);
                StkPnlListView.IsEnabled = false;
                mBaseWindow = Application.Current.MainWindow as BaseWindow;
                mBaseWindow.LockCommunicationMode(true);
                // Reads the newly selected printer, asking first whether pending values may be
                // overwritten.
                StartGetPrinterDataThread(allowToOverwriteData: true);
            }
            else
            {
                ComboboxPrinter.IsEnabled = true;
                _isImportedXmlFile = false;
            }
        }

        /** 
        * @brief       Check for any setting imported previously
        * @param       -         
        */
        private void CheckTemporarySettingFile()
        {
            // Offers to restore pending changes saved by BackMainPage; declining deletes the file
            // so the offer does not come back.
            if (AppConfig.LoadPrevSettingsConfirmation(AppConfig.TempEcoXml))
            {
                ImportSettingXmlFile(AppConfig.TempEcoXml);
                // Latched after the import so the following printer read keeps the restored values
                // as modified.
                mCommonFunction.ImportXmlLatch = true;
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempEcoXml);
            }
        }
            
        /** 
        * @brief               Export XML file
        * @param       fileName : File name
        * @param                The function will export current specifications to the XML file. 
        */
        private bool ExportSettingsXmlFile(string FileName)
        {
            // Writes the current modified values as PrinterConfiguration XML, then wraps that
            // element in the embedded ConfigurationCLI.xml template and saves the result over the
            // same file. A failure in the second step returns false, but the plain file from the
            // first step is already on disk.
            try
            {
                // A null encoding makes the writer use UTF-8.
                XmlTextWriter TextWriter = new XmlTextWriter(FileName, null);

                TextWriter.Formatting = Formatting.Indented;
                TextWriter.Indentation = 4;

                TextWriter.WriteStartDocument();

                TextWriter.WriteStartElement("PrinterConfiguration");
                
                // Writing a second start element closes the open attribute, so no explicit end
                // attribute is needed.
                TextWriter.WriteStartAttribute("model");
                TextWriter.WriteValue(ComboboxPrinter.Text);

                foreach (string category in this.mEcoSettingInfo.Category)
                {
                    TextWriter.WriteStartElement("Category");
                    TextWriter.WriteStartAttribute("name");
                    TextWriter.WriteValue(category);

                    foreach (string setting in this.mEcoSettingInfo.Setting[category])
                    {
                        TextWriter.WriteStartElement("Setting");

                        // Only name (field 0) and modified value (field 4) are written; the
                        // upper-casing of the other fields has no effect on the output, but every
                        // setting needs at least five fields or indexing throws.
                        mSplitTemp = setting.Split(';');

                        mSplitTemp[1] = mSplitTemp[1].ToUpper();
                        mSplitTemp[2] = mSplitTemp[2].ToUpper();
                        mSplitTemp[3] = mSplitTemp[3].ToUpper();
                        mSplitTemp[4] = mSplitTemp[4].ToUpper();

                        TextWriter.WriteStartAttribute("name");
                        TextWriter.WriteValue(mSplitTemp[0]);

                        TextWriter.WriteStartAttribute("value");
                        TextWriter.WriteValue(mSplitTemp[4]);

                        TextWriter.WriteEndElement();
                    }

                    TextWriter.WriteEndElement();
                }

                // WriteEndDocument closes any elements still open, including the root.
                TextWriter.WriteEndDocument();

                TextWriter.Close();

                try
                {
                    Stream templateStream = Application.GetResourceStream(new Uri("/Resource/ConfigurationCLI.xml", UriKind.RelativeOrAbsolute)).Stream;
                    XDocument templateXmlDoc = new XDocument();
                    templateXmlDoc = XDocument.Load(templateStream);
                    XElement xmlRoot = templateXmlDoc.Element("Application");
                    // The root's model attribute is overwritten with the selected model; the
                    // template is expected to contain an Application element with a model
                    // attribute.
                    xmlRoot.Attribute("model").Value = ComboboxPrinter.Text;

                    XDocument printerXmlDoc = new XDocument();
                    printerXmlDoc = XDocument.Load(FileName);
                    XElement xmlElement = printerXmlDoc.Element("PrinterConfiguration");
                    xmlRoot.Add(xmlElement);

                    templateXmlDoc.Save(FileName);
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

        /** 
        * @brief       Start Get Printer Data Thread
        * @param       allowToOverwriteData : Check XML Flag
        * @return      
        */
        private void StartGetPrinterDataThread(bool allowToOverwriteData)
        {
            // Confirmation is asked only when a printer is selected and overwriting is allowed. A
            // "no" undoes the lock and disables nothing further.
            if (!CommonFunction.IsNoPrinterSelected(mBaseWindow, false))
            {
                if (allowToOverwriteData)
                {
                    if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                    {
                        this.SetProgressBarVisibility(false);
                        mBaseWindow.LockCommunicationMode(false);
                        this.StkPnlListView.IsEnabled = true;
                        return;
                    }
                }
            }

            this.EcoProgressBarText.Text = "Getting printer data ...";
            this.SetProgressBarVisibility(true);
            // The worker only sleeps one second and then hands back to the UI thread, where the
            // actual read in LoadOnePrinterData runs.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(GetParameter));
            t.Start();
        }

        /** 
        * @brief       Store settings for exporting all printer settings
        * @param       -
        * @return      -
        */
        private void StoreSettingsForExportAllSettings()
        {
            MainMenuUserControl.SetSubAppPrinterModel(MainMenuUserControl.SubApp.SUB_ECO_SETTING, ComboboxPrinter.Text);
            MainMenuUserControl.SetSubAppVisit(MainMenuUserControl.SubApp.SUB_ECO_SETTING, true);

            // Prepares the shared export store: the Eco list is emptied if present, created if the
            // indexer throws because it is missing; other categories are added unconditionally.
            foreach (string category in mEcoSettingInfo.Category)
            {
                if (string.Compare(category, "Eco", true) == 0)
                {
                    try
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Setting[category].Clear();
                    }
                    catch
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Category.Add(category);
                        MainMenuUserControl.gImportedPrinterSettings.Setting.Add(category, new List<string>());
                    }
                }
                else
                {
                    MainMenuUserControl.gImportedPrinterSettings.Category.Add(category);
                    MainMenuUserControl.gImportedPrinterSettings.Setting.Add(category, new List<string>());
                }
            }

            MainMenuUserControl.gImportedPrinterSettings.Item.Clear();

            foreach (string category in mEcoSettingInfo.Category)
            {
                foreach (string setting in mEcoSettingInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');
                    // The shared store keeps only "name;modified" pairs, the same shape
                    // ImportSettingXmlFile reads from a file.
                    MainMenuUserControl.gImportedPrinterSettings.Setting[category].Add(mSplitTemp[0] + ";" + mSplitTemp[4]);
                }
            }
        }

        /** 
        * @brief       Read XML file and import printer data
        * @param       filePath : file path
        * @param                The function will import XML file that store printer's settings
        */
        private bool ImportSettingXmlFile(string filePath)
        {
            // Loads a settings XML (the exported format, with an Application root around
            // PrinterConfiguration) and applies its Eco values onto the layout of the selected
            // model. Returns false, after a message and a return to the main page, when the file
            // cannot be parsed, the model is not allowed or differs from the connected printer, or
            // the content does not match the expected shape.
            EcoSettingInformation importInfo = new EcoSettingInformation();

            string printerModel = "";

            try
            {
                // The list is cleared before anything is validated, so every failure path leaves
                // an empty list behind.
                StkPnlListView.Children.Clear();

                XDocument xmlDoc;
                try
                {
                    xmlDoc = XDocument.Load(filePath);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.BackMainPage();
                    return false;
                }

                var xmlConfig = xmlDoc.Element("Application").Element("PrinterConfiguration");

                importInfo.Category.Clear();
                importInfo.Setting.Clear();
                importInfo.Item.Clear();

                string category = "";
                string name = "";
                string value = "";
                printerModel = xmlConfig.Attribute("model").Value.ToString();

                if (!mCommonFunction.IsPrinterModelAllowed(printerModel))
                {
                    MessageBox.Show("Unknown printer model", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.BackMainPage();
                    return false;
                }

                if (!mCommonFunction.IsSelectedPrinterModelSameWithImportedXmlPrinterModel(this.mBaseWindow, printerModel))
                {
                    MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.BackMainPage();
                    return false;
                }

                foreach (XElement xmlCategory in xmlConfig.Elements("Category"))
                {
                    category = xmlCategory.Attribute("name").Value.ToString();

                    // Case-sensitive match: only a category named exactly "Eco" is taken; any
                    // other category in the file is ignored.
                    if (string.Compare(category, "Eco", false) == 0)
                    {
                        importInfo.Category.Add(category);
                        importInfo.Setting.Add(category, new List<string>());

                        foreach (XElement xmlSetting in xmlCategory.Elements("Setting"))
                        {
                            name = xmlSetting.Attribute("name").Value.ToString();
                            value = xmlSetting.Attribute("value").Value.ToString();

                            importInfo.Setting[category].Add(name + ";" + value);
                        }
                    }
                }

                // The model from the file drives which embedded layout is loaded next.
                ComboboxPrinter.Text = printerModel;

                // The flag must be false before ReadEmbeddedXmlFile, which returns early without
                // reloading while it is true.
                _isImportedXmlFile = false;

                this.ReadEmbeddedXmlFile();

                string TemporarySetting = "";

                // A file without an Eco category has no entry here and throws, which ends in the
                // format error message.
                foreach (string importedSetting in importInfo.Setting[EcoSettingUserControl.gCategory])
                {
                    string[] setting = importedSetting.Split(';');

                    foreach (string currentCategory in mEcoSettingInfo.Category)
                    {
                        if (string.Compare(currentCategory, EcoSettingUserControl.gCategory) == 0)
                        {
                            foreach (string currentSetting in mEcoSettingInfo.Setting[currentCategory])
                            {
                                // Matching uses Contains, so an imported name also matches any
                                // layout setting whose string contains it; the first hit in layout
                                // order wins.
                                if (currentSetting.Contains(setting[0]))
                                {
                                    mSplitTemp = currentSetting.Split(';');

                                    // The imported value becomes both the current and the modified
                                    // value, so nothing shows as changed until the printer is read
                                    // again with the latch set.
                                    mSplitTemp[4] = setting[1];
                                    mSplitTemp[2] = setting[1];

                                    // Matched settings are collected '*'-separated and re-split
                                    // below; only settings named in the file survive, and they end
                                    // up in the file's order, not the layout's.
                                    TemporarySetting = TemporarySetting + string.Join(";", mSplitTemp) + "*";

                                    break;
                                }
                            }
                        }
                    }
                }

                mEcoSettingInfo.Setting[EcoSettingUserControl.gCategory].Clear();
                mSplitTemp = TemporarySetting.Split('*');
                foreach (string data in mSplitTemp)
                {
                    if (data != "")
                    {
                        mEcoSettingInfo.Setting[EcoSettingUserControl.gCategory].Add(data);
                    }
                }

                this.UpdateParameterList();
                // Set only after a successful import; it makes the next ReadEmbeddedXmlFile keep
                // the imported list instead of reloading the template.
                _isImportedXmlFile = true;
            }
            catch
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                this.BackMainPage();
                return false;
            }

            ComboboxPrinter.IsEnabled = false;

            return true;
        }

        /** 
        * @brief       Return to the main page
        * @param       -
        * @return      -
        */
        private void BackMainPage()
        {
            // Composed command compared with the snapshot taken at construction; any difference
            // marks this sub-application as modified on the main menu.
            if (string.Compare(PrinterSettings.InitialSetting, this.ComposeSettingCommand(), true) != 0)
            {
                MainMenuUserControl.SetModificationIndicator(1);
            }

            // Pending changes are kept in the temporary XML so the page can offer to restore them
            // on its next opening; otherwise the file is removed.
            if (_isModified)
            {
                ExportSettingsXmlFile(AppConfig.TempEcoXml);
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempEcoXml);
            }

            // Detaches the handler before closing, so printer selection changes no longer reach a
            // closed page. Removing works because delegate equality compares the target and
            // method.
            mBaseWindow.OnPrinterListSelectionChanged -= new PrinterListEventHandler(ParentWindow_OnPrinterListSelectionChanged);
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.CloseUserControl(this);
        }

        /** 
        * @brief       Add a short delay after a transfer on the TCP interface
        * @param       PrinterInfo : printer information
        * @return      -
        */
        private void AddTransferDelay(PrinterInformation PrinterInfo)
        {
            // TCP transfers get a 5 ms pause between successive queries; other interfaces continue
            // immediately.
            if (PrinterInfo.Interface == PrinterInterface.Ethernet)
            {
                System.Threading.Thread.Sleep(5);
            }
        }

        /** 
        * @brief       Get total connected printer
        * @param       -
        * @return      number of connected printer
        */
        private int GetTotalConnectedPrinter()
        {
            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;
            return mBaseWindow.GetSelectedPrinterList().Count();
        }

        /** 
        * @brief       Check No printer selected
        * @param       -
        */
        private bool IsNoPrinterSelected()
        {
            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;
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

        /** 
        * @brief       Get printer data
        * @param       -
        * @return      -
        */
        private bool GetParamHandling()
        {
            // Reading is refused when nothing is selected, when more than one printer is selected,
            // or when the one selected printer is of unknown type; each of these shows its own
            // message.
            if (IsNoPrinterSelected())
            {
                return false;
            }
            else if (GetTotalConnectedPrinter() > 1)
            {
                MessageBox.Show("Multiple interfaces selection are detected.\r\nApplication ignore the data from the printer.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (GetTotalConnectedPrinter() == 1 && IsUnknownPrinterDetected())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /** 
        * @brief       Thread to get printer data
        * @param       -
        * @return              
        */
        private void GetParameter()
        {
            // Runs on a worker thread; all UI and printer access is marshalled to the dispatcher
            // after the pause.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsUnknownPrinter())
                {
                    SetProgressBarVisibility(false);
                    mBaseWindow.LockCommunicationMode(false);
                    StkPnlListView.IsEnabled = true;
                    return;
                }

                if (GetTotalSelectedPrinter() == 0)
                {
                    SetProgressBarVisibility(false);
                    mBaseWindow.LockCommunicationMode(false);
                    StkPnlListView.IsEnabled = true;
                    MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                SetProgressBarVisibility(false);
                mBaseWindow.LockCommunicationMode(false);
                StkPnlListView.IsEnabled = true;
                LoadOnePrinterData();
            }));
        }

        /** 
        * @brief       Update the progress bar visibility
        * @param       IsVisible : True/False (Visible/Hidden)
        * @return      
        */
        private void SetProgressBarVisibility(bool IsVisible)
        {
            if (IsVisible)
            {
                this.EcoProgressBar.Visibility = Visibility.Visible;
                this.EcoProgressBarText.Visibility = Visibility.Visible;

                // While the bar is visible, the main window's close button is disabled so the
                // window cannot be closed during communication; hiding the bar enables it again.
                CommonFunction.DisableCloseButton(this.mBaseWindow, false);
            }
            else
            {
                this.EcoProgressBar.Visibility = Visibility.Hidden;
                this.EcoProgressBarText.Visibility = Visibility.Hidden;

                CommonFunction.DisableCloseButton(this.mBaseWindow, true);
            }
        }

        /**
        * @brief       Check unknown printer detected
        * @param       -                
        */
        private bool IsUnknownPrinterDetected()
        {
            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;

            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
            foreach (PrinterInformation printerInfo in printerList)
            {
                if (printerInfo.Type == PrinterType.UnknownPrinter)
                {
                    MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }

        /**
        * @brief       Check unknown printer detected
        * @param       -                
        */
        private bool IsUnknownPrinter()
        {
            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;

            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
            foreach (PrinterInformation printerInfo in printerList)
            {
                if (printerInfo.Type == PrinterType.UnknownPrinter)
                {
                    MessageBox.Show("Unknown printer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }
        /** 
        * @brief       Get translate file
        * @param       none
        * @return      none
        */
        private void ReadTranslateXml()
        {
            // The translate file is copied from the embedded resources to a temporary file,
            // parsed, and the temporary file is deleted again; an error leaves _translate unset.
            string ConfigPath = EcoSettingInformation.BaseXmlLink + "EcoSetting_Translate.xml";

            Assembly _assembly = Assembly.GetExecutingAssembly();
            XmlDocument doc = new XmlDocument();
            doc.Load(_assembly.GetManifestResourceStream(ConfigPath));
            doc.Save(EcoSettingInformation.TempXml);

            if (!ZALDEFENFile.IsExist(EcoSettingInformation.TempXml))
            {
                MessageBox.Show("No Translate File", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            XDocument xmlDoc;
            try
            {
                xmlDoc = XDocument.Load(EcoSettingInformation.TempXml);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _translate = ZALDEFENCommon.ParseTranslateXML(xmlDoc.Element("Translate"));

            System.IO.File.Delete(EcoSettingInformation.TempXml);
        }

        /** 
        * @brief       Get total modified item
        * @param       -
        * @return      number of modified item
        */
        private int GetTotalModifiedItem()
        {
            int totalIteration = 0;

            foreach (string category in this.mEcoSettingInfo.Category)
            {
                foreach (string setting in this.mEcoSettingInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');
                    // Counts settings whose modified value differs from the current one, ignoring
                    // case; this count sizes the progress bar during sending.
                    if (string.Compare(mSplitTemp[2], mSplitTemp[4], true) != 0)
                    {
                        totalIteration++;
                    }
                }
            }

            return totalIteration;
        }

        /** 
        * @brief       Is setting same with current setting?
        * @param       ModifiedSetting : Setting values
        * @return      -
        */
        private bool IsSettingSame(string ModifiedSetting)
        {
            // A failed read counts as "not the same"; a successful read replaces the current
            // values before the comparison.
            bool latch = mCommonFunction.ImportXmlLatch;
            mCommonFunction.ImportXmlLatch = false;
            bool isRead = GetPrinterData();
            mCommonFunction.ImportXmlLatch = latch;
            if (!isRead)
            {
                return false;
            }

            string CurrentSetting = this.ComposeSettingCommand();

            return string.Compare(ModifiedSetting, CurrentSetting, true) == 0;
        }

        /** 
        * @brief       Send data
        * @param       Command
        * @param       CommandLength
        * @return      -
        */
        private bool SendData(ref byte[] Command, int CommandLength)
        {
            // Sends the raw bytes to every selected printer whose model equals the combo box
            // model. Returns false when none matched, and shows a message only when at least one
            // printer was selected.
            bool IsPrinterSame = true;

            ZALDEFENInterface printer = this.mBaseWindow.ZALDEFENInterface;

            foreach (PrinterInformation printerInfo in this.mBaseWindow.GetSelectedPrinterList())
            {
                if (mEcoSettingInfo.GetPrinterModel(printerInfo).CompareTo(ComboboxPrinter.Text) == 0)
                {
                    if (printerInfo.InitAsXXXX(printer) != 0)
                    {
                        printer.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    // Open timeout 200, send timeout 20000, in the units of the interface library.
                    printer.OpenPort(200);
                    printer.SendPort(Command, (uint)CommandLength, 20000);
                    printer.ClosePort();
                    printer.Fini();

                    IsPrinterSame = false;
                }
            }

            if (IsPrinterSame)
            {
                if (GetTotalSelectedPrinter() > 0)
                {
                    MessageBox.Show("Printer model is not match", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }

            return true;
        }

        /** 
        * @brief       Compose setting command
        * @param       -
        * @return      Setting command
        * @
        */
        private string ComposeSettingCommand()
        {
            // Builds the full set command as a hex string: the layout's setCmd, then address plus
            // modified value for every setting in category order, then "FF" and "1DFF". Example:
            // setCmd "AABB" with settings at "05"=01 and "06"=00 gives "AABB05010600FF1DFF". The
            // same string is used to send, to export as binary or text, and to compare before and
            // after, so its layout must stay stable.
            string SettingValues = mBaseSetCommand;

            foreach (string category in mEcoSettingInfo.Category)
            {
                foreach (string setting in mEcoSettingInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');

                    // Field 1 is the address and field 4 the modified value; both are expected to
                    // be two hex digits each so the string splits back into whole bytes.
                    SettingValues += mSplitTemp[1];
                    SettingValues += mSplitTemp[4];
                }
            }

            SettingValues += "FF";
            SettingValues += "1DFF";

            return SettingValues;
        }

        private void SendSetting()
        {
            // Communication stays locked from here until the verification on the dispatcher
            // finishes, or until the send fails in the else branch below.
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.LockCommunicationMode(true);

            string ModifiedSetting = "";

            ModifiedSetting = this.ComposeSettingCommand();

            int totalCommandLength = 0;

            // Two hex characters per byte: an 18-character command becomes 9 bytes. An odd length
            // or a non-hex character makes Byte.Parse throw here, before anything is sent.
            byte[] rawData = new byte[ModifiedSetting.Length / 2];

            for (int i=0; i < ModifiedSetting.Length; i+=2)
            {
                rawData[totalCommandLength] = Byte.Parse(ModifiedSetting.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                totalCommandLength++;
            }

            if (SendData(ref rawData, totalCommandLength))
            {
                StkPnlListView.IsEnabled = false;
                this.ContextMenuAction.IsEnabled = false;
                this.BackButton.IsEnabled = false;

                this.EcoProgressBarText.Text = "Please wait while the printer is configuring ...";
                this.SetProgressBarVisibility(true);

                // The waiting runs off the UI thread so the progress bar can move; every control
                // access inside goes back through the Dispatcher.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        EcoProgressBar.Minimum = 0;
                        // The bar runs 20 fixed steps plus one per modified setting. Example: 3
                        // changed settings give a maximum of 23.
                        EcoProgressBar.Maximum = 20 + GetTotalModifiedItem();
                        EcoProgressBar.Value = 0;
                    }));

                    List<PrinterInformation> printerList = this.mBaseWindow.GetSelectedPrinterList();

                    // On TCP the first 5 seconds allow the printer to take the command, and the
                    // loop then waits, at most one second per progress step, until the printer
                    // stops answering ping, taken as the point where it restarts.
                    if (printerList[0].Interface == PrinterInterface.Ethernet)
                    {
                        System.Threading.Thread.Sleep(5000);

                        CommonFunction.WaitWhilePingAnswered(printerList[0].EthernetInterface.EthernetInformation.IPAddress, 20 + GetTotalModifiedItem());
                    }

                    // The loop bound is evaluated again on every pass; the values do not change
                    // during the wait, so the count matches the bar maximum.
                    for (int iteration = 0; iteration < 20 + GetTotalModifiedItem(); iteration++)
                    {
                        if (printerList[0].Interface == PrinterInterface.Ethernet)
                        {
                            // While the printer is still unreachable each step waits longer (1100
                            // ms) than once it answers again (100 ms); non-TCP interfaces always
                            // wait 700 ms per step.
                            if (!CommonFunction.PingHost(printerList[0].EthernetInterface.EthernetInformation.IPAddress))
                            {
                                System.Threading.Thread.Sleep(1100);
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(700);
                        }

                        this.Dispatcher.Invoke(new Action(() =>
                        {                            
                            EcoProgressBar.Value += 1;
                        }));
                        // In DHCP mode an unreachable printer adds another second per step, giving
                        // it time to obtain an address before the read-back.
                        if (CommonFunction.NeedWaitDhcpConnection)
                        {
                            if (!CommonFunction.PingHost(printerList[0].EthernetInterface.EthernetInformation.IPAddress))
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (GetTotalSelectedPrinter() == 0)
                        {
                            MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                            StkPnlListView.IsEnabled = true;
                            this.ContextMenuAction.IsEnabled = true;
                            this.BackButton.IsEnabled = true;
                            mBaseWindow.LockCommunicationMode(false);
                            this.SetProgressBarVisibility(false);
                            return;
                        }

                        if (this.IsUnknownPrinterDetected())
                        {
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                            StkPnlListView.IsEnabled = true;
                            this.ContextMenuAction.IsEnabled = true;
                            this.BackButton.IsEnabled = true;
                            mBaseWindow.LockCommunicationMode(false);
                            this.SetProgressBarVisibility(false);
                            return;
                        }

                        if (GetTotalSelectedPrinter() == 1)
                        {
                            // With one printer, success means a fresh read composes exactly the
                            // command that was sent (case-insensitive, since the read-back digits
                            // are lowercase). IsSettingSame reads the printer again and so
                            // replaces the current values.
                            if (IsSettingSame(ModifiedSetting))
                            {
                                MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                // Clearing the latch lets later reads overwrite the modified
                                // values again, because they now equal the printer's values.
                                mCommonFunction.ImportXmlLatch = false;
                                ScrollViewerList.ScrollToTop();
                            }
                            else
                            {
                                MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                                foreach (string category in mEcoSettingInfo.Category)
                                {
                                    int settingCount = 0;

                                    string settingAddress = "";

                                    string[] settings = new string[200];
                                    foreach (string setting in mEcoSettingInfo.Setting[category])
                                    {
                                        mSplitTemp = setting.Split(';');

                                        // address plus current value is searched in the sent
                                        // command. When it is not found, the value the printer
                                        // reports differs from what was sent, and the two hex
                                        // digits following the first occurrence of the address in
                                        // the sent command are put back as the modified value, so
                                        // the list shows the rejected change as still pending.
                                        settingAddress = mSplitTemp[1] + mSplitTemp[2];

                                        if (!ModifiedSetting.Contains(settingAddress))
                                        {
                                            settingAddress = ModifiedSetting.Substring(ModifiedSetting.IndexOf(mSplitTemp[1]) + 2, 2);

                                            mSplitTemp[4] = settingAddress;
                                        }

                                        settings[settingCount] = string.Join(";", mSplitTemp);
                                        settingCount++;
                                    }

                                    mEcoSettingInfo.Setting[category].Clear();
                                    for (int i = 0; i < settingCount; i++)
                                    {
                                        mEcoSettingInfo.Setting[category].Add(settings[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With several printers, each printer of the chosen model is read back
                            // in turn and its composed command is compared with the one sent; the
                            // first mismatch, init failure or exception stops the loop and reports
                            // failure.
                            int settingCount = 0;
                            bool IsConfigured = true;

                            string[] settings = new string[50];
                            ModifiedSetting = ComposeSettingCommand();

                            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;
                            List<PrinterInformation> printerList1 = mBaseWindow.GetSelectedPrinterList();

                            int numberOfRetries = 0;
                            bool initStatus = false;

                            foreach (PrinterInformation printerInfo in printerList1)
                            {
                                try
                                {
                                    if (mEcoSettingInfo.GetPrinterModel(printerInfo).CompareTo(ComboboxPrinter.Text) != 0)
                                    {
                                        continue;
                                    }

                                    //Delay to wait printer stable
                                    System.Threading.Thread.Sleep(100);
                                    numberOfRetries = 0;
                                    initStatus = false;

                                    // Initialization gets up to three attempts, 500 ms before each
                                    // and 3 s after each failure, before the printer counts as
                                    // failed.
                                    do
                                    {
                                        System.Threading.Thread.Sleep(500);
                                        if (printerInfo.InitAsXXXX(printer) != 0)
                                        {
                                            printer.Fini();
                                            numberOfRetries++;
                                            System.Threading.Thread.Sleep(3000);
                                        }
                                        else
                                        {
                                            initStatus = true;
                                            break;
                                        }
                                    } while (numberOfRetries < 3);

                                    if (!initStatus)
                                    {
                                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsConfigured = false;
                                        break;
                                    }

                                    foreach (string category in mEcoSettingInfo.Category)
                                    {
                                        settingCount = 0;

                                        foreach (string setting in mEcoSettingInfo.Setting[category])
                                        {
                                            mSplitTemp = setting.Split(';');

                                            string getCommand = mBaseGetCommand + mSplitTemp[1];
                                            byte b1 = Byte.Parse(getCommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                                            byte b2 = Byte.Parse(getCommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                                            byte b3 = Byte.Parse(getCommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                                            byte[] data = new byte[1];
                                            byte[] setterData = new byte[]
                                            {
                                                b1,
                                                b2,
                                                b3,
                                            };

                                            printer.Transfer(mEcoSettingInfo.GetTransferType(printerInfo), setterData, (uint)3, ref data, 200);

                                            // Here both current and modified take the printer's
                                            // value, so after the loop the list reflects the last
                                            // printer checked.
                                            mSplitTemp[2] = ByteArrayToString(data);
                                            mSplitTemp[4] = ByteArrayToString(data);

                                            settings[settingCount] = string.Join(";", mSplitTemp);
                                            settingCount++;
                                        }

                                        mEcoSettingInfo.Setting[category].Clear();
                                        for (int i = 0; i < settingCount; i++)
                                        {
                                            mEcoSettingInfo.Setting[category].Add(settings[i]);
                                        }
                                    }

                                    printer.Fini();

                                    string ConfiguredSetting = this.ComposeSettingCommand();
                                    if (string.Compare(ModifiedSetting, ConfiguredSetting, true) != 0)
                                    {
                                        MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsConfigured = false;
                                        break;
                                    }

                                    System.Threading.Thread.Sleep(100);
                                }
                                catch
                                {
                                    MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    printer.Fini();
                                    IsConfigured = false;
                                    break;
                                }
                            }

                            if (IsConfigured)
                            {
                                MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                ScrollViewerList.ScrollToTop();
                            }
                        }

                        // Runs on every path that reaches the end of this block, so the list is
                        // redrawn from whatever the verification wrote back.
                        this.UpdateParameterList();

                        StkPnlListView.IsEnabled = true;
                        this.ContextMenuAction.IsEnabled = true;
                        this.BackButton.IsEnabled = true;
                        mBaseWindow.LockCommunicationMode(false);
                        this.SetProgressBarVisibility(false);
                    }));
                });
            }
            else
            {
                if (GetTotalSelectedPrinter() == 0)
                {
                    MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                mBaseWindow.LockCommunicationMode(false);
            }
        }

        /**
        * @brief       Load the data of the one selected printer
        * @param       -
        * @return      -
        */
        private void LoadOnePrinterData()
        {
            // The layout and the values are read only for exactly one selected printer. With none,
            // the model can be chosen by hand; with several, the selection is cleared after the
            // message.
            if (GetTotalSelectedPrinter() == 1)
            {
                if (IsUnknownPrinterDetected())
                {
                    mBaseWindow.LockCommunicationMode(false);
                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    return;
                }

                // Selecting the model fires SelectionChanged, which already loads the layout; the
                // explicit ReadEmbeddedXmlFile after it loads it again before the values are read
                // into it.
                ComboboxPrinter.SelectedItem = GetPrinterModel();
                ComboboxPrinter.IsEnabled = false;

                ReadEmbeddedXmlFile();
                GetPrinterData();
                UpdateParameterList();
                ScrollViewerList.ScrollToTop();
            }
            else
            {
                ComboboxPrinter.IsEnabled = true;
            }

            if (GetTotalSelectedPrinter() > 1)
            {
                MessageBox.Show("Multiple interfaces selection are detected.\r\nApplication ignore the data from the printer.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
                {
                    mBaseWindow.AllPrinterList[i].IsSelected = false;
                }
                mBaseWindow.UpdatePrinterListSelection();
            }
        }

        /** 
        * @brief       Convert byte array to string
        * @param       DataArray bytes
        * @return      -
        */  
        private string ByteArrayToString(byte[] DataArray)
        {
            StringBuilder sb = new StringBuilder(DataArray.Length * 2);
            foreach (byte b in DataArray)
            {
                // Lowercase two-digit hex per byte, e.g. 0x0A becomes "0a"; comparisons against
                // these values are therefore case-insensitive.
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /** 
        * @brief       Get printer data
        * @param       -
        * @return      -
        */
        private bool GetPrinterData()
        {
            // Reads from the first selected printer only; the loop stops after that one. The lock
            // is released in finally after every pass.
            bool gettingResult = true;

            mBaseWindow = Application.Current.MainWindow as BaseWindow;

            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();

            mBaseWindow.LockCommunicationMode(true);
            // A single TCP printer is authenticated with the stored password before it is queried.
            if (printerList.Count() == 1 && printerList[0].Interface == BaseWindowSystem.PrinterInterface.Ethernet)
            {
                CommonFunction.TcpAuthentication(mBaseWindow, MainMenuUserControl.gEthernetPassword);
            }

            foreach (PrinterInformation printerInfo in printerList)
            {
                try
                {
                    if (printerInfo.IsSelected)
                    {
                        if (!GetPrinterData(printerInfo, printer))
                        {
                            MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            gettingResult = false;
                        }
                        else
                        {
                            gettingResult = true;
                            CommonFunction.IsNeedTakeCareDhcpModeInRebootCase(mBaseWindow);
                        }
                        break;
                    }
                }
                catch
                {
                    MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    gettingResult = false;
                    continue;
                }
                finally
                {
                    mBaseWindow.LockCommunicationMode(false);
                }
            }

            return gettingResult;
        }

        /** 
        * @brief       Get printer data
        * @param       -
        * @return      -
        */
        private bool GetPrinterData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            // Reads each setting of the loaded layout from one printer, one query per setting, and
            // writes the answer back into the setting strings. The printer is initialized and
            // finished again for every single setting, so a failure partway through leaves the
            // earlier settings updated and the later ones untouched.
            string PrinterCommand = "";
            int SettingCount = 0;

            // Per-category scratch array; SettingCount is reset for every category, so the 100
            // slots bound the settings of one category, not the whole layout.
            string[] Settings = new string[100];
            foreach (string category in mEcoSettingInfo.Category)
            {
                SettingCount = 0;
                foreach (string setting in mEcoSettingInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');

                    // The query is the layout's getCmd followed by the setting's address, read
                    // back as exactly three bytes. Example: getCmd "AABB" plus address "05" gives
                    // "AABB05", which becomes the bytes AA BB 05. Anything that is not six hex
                    // characters in total breaks this step.
                    PrinterCommand = mBaseGetCommand;
                    PrinterCommand += mSplitTemp[1];

                    if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0)
                    {
                        ZaldefenIf.Fini();
                        return false;
                    }

                    byte b1 = Byte.Parse(PrinterCommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    byte b2 = Byte.Parse(PrinterCommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte b3 = Byte.Parse(PrinterCommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                    // The reply buffer holds one byte, so every setting value is a single byte,
                    // rendered as two lowercase hex digits.
                    byte[] data = new byte[1];
                    byte[] setterData = new byte[]
                    {
                        b1, b2, b3,
                    };

                    int CommandResult = ZaldefenIf.Transfer(mEcoSettingInfo.GetTransferType(PrinterInfo), setterData, (uint)3, ref data, 200);
                    AddTransferDelay(PrinterInfo);

                    // -9 from Transfer is treated as a failed read; any other result is accepted
                    // and the reply byte is stored.
                    if (CommandResult == -9)
                    {
                        ZaldefenIf.Fini();
                        return false;
                    }
                    ZaldefenIf.Fini();

                    // The printer's answer always becomes the current value (field 2). The
                    // modified value (field 4) is overwritten only when no imported values are
                    // latched. This keeps an imported or pending change visible as "changed" after
                    // a fresh read.
                    mSplitTemp[2] = ByteArrayToString(data);
                    if (!mCommonFunction.ImportXmlLatch)
                    {
                        mSplitTemp[4] = ByteArrayToString(data);
                    }
                    Settings[SettingCount] = string.Join(";", mSplitTemp);
                    SettingCount++;
                }

                // Rebuilt by clearing and re-adding, so the order of the settings, which is also
                // the order of the composed command and the list item indexes, stays as loaded.
                mEcoSettingInfo.Setting[category].Clear();
                for (int i = 0; i < SettingCount; i++)
                {
                    mEcoSettingInfo.Setting[category].Add(Settings[i]);
                }
            }
            return true;
        }

        /** 
        * @brief       Store modified setting
        * @param       ItemIndex : Item index of the setting
        * @return      -
        */
        private void StoreModifiedSetting(int ItemIndex)
        {
            // The item index is the position shown in the list, which only matches the Eco list
            // while the layout holds a single category, since UpdateParameterList numbers across
            // all categories.
            string CurrentSetting = mEcoSettingInfo.Setting[gCategory].ElementAt(ItemIndex);

            mSplitTemp = CurrentSetting.Split(';');
            string name = mSplitTemp[0];
            string index = mSplitTemp[1];
            string current = mSplitTemp[2].ToLower();
            string defaultValue = mSplitTemp[3];
            string modified = mSplitTemp[4];
            string type = mSplitTemp[5];
            string subList = "";

            // subList alternates display name and lowercase value, one per line, with the trailing
            // newline cut off. Example: items "00;Off" and "01;On" give "Off\n00\nOn\n01". At
            // least one item per setting is expected.
            foreach (string eachItem in mEcoSettingInfo.Item[name])
            {
                string[] item = eachItem.Split(';');
                subList += item[1] + "\n" + item[0].ToLower() + "\n";
            }
            subList = subList.Substring(0, subList.Length - 1);

            Dictionary<string, string> setting = new Dictionary<string, string>();
            setting.Add("name", name);
            setting.Add("index", index);
            setting.Add("type", type);
            setting.Add("default", defaultValue);
            setting.Add("subList", subList);
            setting.Add("current", current);
            setting.Add("new", modified);

            SubListInputWindow updateSetting = new SubListInputWindow(setting, mImageColor, _translate) { Owner = this.mBaseWindow, WindowStartupLocation = WindowStartupLocation.CenterScreen };

            updateSetting.ShowDialog();

            setting = updateSetting.Setting;

            // A null Setting from the dialog means it was cancelled, and the stored setting stays
            // as it was.
            if (setting != null)
            {
                string newCurrent = setting["current"];
                string newModified = setting["new"];

                // When the chosen value equals the current one, the modified value is reset to
                // current, so the item is no longer marked as changed.
                if (string.Compare(newCurrent, newModified, true) != 0)
                {
                    mSplitTemp[4] = newModified;
                }
                else
                {
                    mSplitTemp[4] = newCurrent;
                }

                string NewModifiedSetting = string.Join(";", mSplitTemp);
                mEcoSettingInfo.Setting[gCategory].Remove(CurrentSetting);
                // Removed and re-inserted at the same position to keep the order of the composed
                // command.
                mEcoSettingInfo.Setting[gCategory].Insert(Convert.ToInt32(ItemIndex), NewModifiedSetting);
            }
        }

        /** 
        * @brief       Clear eco preview
        * @param       -
        * @return      -
        */
        private void ClearEcoPreview()
        {
            this.PaperReduction1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction4.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction5.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction6.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction7.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction8.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction9.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction10.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction11.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PaperReduction12.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PowerReduction1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PowerReduction2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
            this.PowerReduction3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("", UriKind.Relative));
        }

        /** 
        * @brief       Update eco preview
        * @param       SettingElement
        * @param       ImageName
        * @return      -
        */
        private void UpdateEcoPreview(string SettingElement, string ImageName)
        {
            if (SettingElement.Contains("RemoveUpperSpace"))
            {
                this.PaperReduction1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("RegisteredLogoRemoval"))
            {
                this.PaperReduction2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("RemoveLowerSpace"))
            {
                this.PaperReduction12.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("LFReduction"))
            {
                this.PaperReduction3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
                this.PaperReduction7.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
                this.PaperReduction9.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/LF100.png", UriKind.Relative));
            }
            else if (SettingElement.Contains("BcdHeightReduction"))
            {
                this.PaperReduction10.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("ForceSingleHighFont"))
            {
                this.PaperReduction11.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("LSReduction"))
            {
                mSplitTemp = ImageName.Split(',');
                this.PaperReduction4.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + mSplitTemp[0], UriKind.Relative));
                this.PaperReduction5.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + mSplitTemp[1], UriKind.Relative));
                this.PaperReduction6.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + mSplitTemp[2], UriKind.Relative));
            }
            else if (SettingElement.Contains("BoldFontRemoval"))
            {
                this.PowerReduction1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("ForceSingleWideFont"))
            {
                this.PowerReduction2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
            else if (SettingElement.Contains("NoWBReversePrint"))
            {
                this.PowerReduction3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Pictures/" + ImageName, UriKind.Relative));
            }
        }

        /** 
        * @brief       Update parameter list
        * @param       -
        * @return      -
        */
        private void UpdateParameterList()
        {
            // Rebuilds the whole list and recomputes _isModified from scratch; any setting whose
            // modified value differs from current, ignoring case, marks the page as modified and
            // is shown with its modified value.
            int ItemIndex = 0;

            StkPnlListView.Children.Clear();
            _isModified = false;

            foreach (string category in mEcoSettingInfo.Category)
            {
                string name = "";
                string current = "";
                string rawCurrent = "";
                string modified = "";
                bool IsChanged = false;

                foreach (string setting in mEcoSettingInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');
                    name = mSplitTemp[0];
                    current = mSplitTemp[2];
                    rawCurrent = mSplitTemp[2];
                    modified = mSplitTemp[4];

                    if (string.Compare(current, modified, true) != 0)
                    {
                        IsChanged = true;
                        _isModified = true;
                        current = modified;
                    }
                    else
                    {
                        IsChanged = false;
                    }

                    string SettingValue = gUndefinedSetting;

                    // Items are "value;name;image". The value is matched against each field, and
                    // the field after the match is shown, which is the display name when the value
                    // field matches. The preview uses the item's image field. A value with no
                    // matching item shows as "Unknown".
                    foreach (string eachItem in mEcoSettingInfo.Item[name])
                    {
                        // mSplitTemp is reused here, so the setting's own fields are no longer
                        // available after this point.
                        mSplitTemp = eachItem.Split(';');

                        for (int Iteration = 0; Iteration < mSplitTemp.Length; Iteration++)
                        {
                            if (string.Compare(mSplitTemp[Iteration], current, true) == 0)
                            {
                                Iteration++;
                                SettingValue = mSplitTemp[Iteration];
                                UpdateEcoPreview(setting, mSplitTemp[2]);
                                break;
                            }
                        }
                    }

                    GeneralSettingUserControl settingUserControl = new GeneralSettingUserControl(ItemIndex.ToString(), ZALDEFENCommon.Msg(name, _translate), ZALDEFENCommon.Msg(SettingValue, _translate), true, IsChanged);
                    settingUserControl.SettingClicked += new GeneralSettingUserControl.SettingClickEventHandler(GeneralSettingUserControl_SettingClicked);

                    StkPnlListView.Children.Add(settingUserControl);

                    ItemIndex++;
                }
            }

            // The Set menu item is only enabled once a list exists; ReadEmbeddedXmlFile disables
            // it before loading.
            if (StkPnlListView.Children.Count > 0)
            {
                MenuItemSetParameter.IsEnabled = true;
            }
        }

        /** 
        * @brief       Setting clicked event
        * @param       e : ClickSettingArgs
        * @return      -
        */
        private void GeneralSettingUserControl_SettingClicked(ClickSettingArgs e)
        {
            StoreModifiedSetting(Convert.ToInt32(e.ItemKey));                        
            UpdateParameterList();
        }

        /** 
        * @brief       Get printer model
        * @param       -
        * @return      Printer model
        */
        private string GetPrinterModel()
        {
            string printerModel = "";
            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;

            foreach (PrinterInformation printerInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    printerModel = mEcoSettingInfo.GetPrinterModel(printerInfo);
                    break;
                }
                catch
                {
                    MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }

            return printerModel;
        }

        /** 
        * @brief       Read embedded XML file
        * @param       -
        * @return      -
        */
        private bool ReadEmbeddedXmlFile()
        {
            // After an import the current list is kept as imported instead of being reloaded from
            // the template.
            if (_isImportedXmlFile)
            {
                return true;
            }

            StkPnlListView.Children.Clear();
            MenuItemSetParameter.IsEnabled = false;

            string PrinterModel = "";
            // The model text may carry a prefix ending in ": "; only the part after the last
            // separator selects the layout. Unknown models return false and leave the list empty.
            string[] splitPrinterModel = ComboboxPrinter.SelectedItem.ToString().Split(new string[] { ": " }, StringSplitOptions.None);

            switch (splitPrinterModel.Last())
            {
                case "TRST-AXX":
                    PrinterModel = mEcoSettingInfo.GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel.GENT);
                    break;
                case "TRST-P1X":
                    PrinterModel = mEcoSettingInfo.GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel.CLARA);
                    break;
                case "TRST-P2X":
                    PrinterModel = mEcoSettingInfo.GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel.AMY);
                    break;
                case "LOP-3X":
                    PrinterModel = mEcoSettingInfo.GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel.VEGAS);
                    break;
                case "KOP-3X":
                    PrinterModel = mEcoSettingInfo.GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel.PONY);
                    break;
                default:
                    break;
            }

            if (PrinterModel.CompareTo("") == 0)
            {
                return false;
            }

            try
            {
                Assembly _assembly = Assembly.GetExecutingAssembly();
                XmlDocument doc = new XmlDocument();
                doc.Load(_assembly.GetManifestResourceStream(PrinterModel));
                doc.Save(EcoSettingInformation.TempXml);

                ReadXmlFile(EcoSettingInformation.TempXml);
                System.IO.File.Delete(EcoSettingInformation.TempXml);
                return true;
            }
            catch
            {
                MessageBox.Show("Fail to load setting file");
                return false;
            }
        }

        /** 
        * @brief       Read XML file to prepare printer layout
        * @param       FilePath : file path for specific printer settings or commands
        * @return      -
        */
        private void ReadXmlFile(string FilePath)
        {
            StkPnlListView.Children.Clear();

            XDocument xmlDoc;

            try
            {
                xmlDoc = XDocument.Load(FilePath);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var xmlConfig = xmlDoc.Element("PrinterConfiguration");

            mEcoSettingInfo.Category.Clear();
            mEcoSettingInfo.Setting.Clear();
            mEcoSettingInfo.Item.Clear();

            string category = "";
            string name = "";
            string address = "";
            string value = "";
            string defaultValue = "";
            string type = "";
            string modified = "";
            string itemValue = "";
            string itemName = "";
            string itemImage = "";

            // getCmd and setCmd on the root are the prefixes of every query and of the composed
            // set command.
            mBaseGetCommand = xmlConfig.Attribute("getCmd").Value.ToString();
            mBaseSetCommand = xmlConfig.Attribute("setCmd").Value.ToString();

            foreach (XElement xmlCategory in xmlConfig.Elements("Category"))
            {
                category = xmlCategory.Attribute("name").Value.ToString();

                mEcoSettingInfo.Category.Add(category);
                mEcoSettingInfo.Setting.Add(category, new List<string>());

                foreach (XElement xmlSetting in xmlCategory.Elements("Setting"))
                {
                    name = xmlSetting.Attribute("name").Value.ToString();
                    address = xmlSetting.Attribute("address").Value.ToString();
                    value = xmlSetting.Attribute("value").Value.ToString();
                    defaultValue = xmlSetting.Attribute("default").Value.ToString();
                    type = xmlSetting.Attribute("type").Value.ToString();
                    modified = value;

                    // Setting strings have six ';'-separated fields: name, address, current,
                    // default, modified, type. At load time, current and modified both hold the
                    // layout's value, so nothing shows as changed.
                    mEcoSettingInfo.Setting[category].Add(name + ";" + address + ";" + value + ";" + defaultValue + ";" + modified + ";" + type);

                    // Items are keyed by setting name; a duplicate name in the layout makes Add
                    // throw.
                    mEcoSettingInfo.Item.Add(name, new List<string>());

                    foreach (XElement xmlItem in xmlSetting.Elements("Item"))
                    {
                        itemValue = xmlItem.Attribute("value").Value.ToString();
                        itemName = xmlItem.Attribute("name").Value.ToString();

                        // itemImage is not reset between items, so an item without an image
                        // attribute inherits the previous item's image.
                        try
                        {
                            itemImage = xmlItem.Attribute("image").Value.ToString();
                        }
                        catch
                        {

                        }

                        mEcoSettingInfo.Item[name].Add(itemValue + ";" + itemName + ";" + itemImage);
                    }
                }
            }
        }

        /** 
        * @brief       Get total printer selected
        * @param       -
        * @return      -
        */
        private int GetTotalSelectedPrinter()
        {
            int printerCount = 0;

            ZALDEFENInterface printer = mBaseWindow.ZALDEFENInterface;
            foreach (PrinterInformation printerInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    printerCount++;
                }
                catch
                {
                    MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }

            return printerCount;
        }

        /** 
        * @brief       Fill printer combo box
        * @param       none
        * @return      none
        */
        private void FillPrinterComboBox()
        {
            ComboboxPrinter.Items.Add(mEcoSettingInfo.GetPrinterModel(EcoSettingInformation.PrinterModel.CLARA));
            ComboboxPrinter.Items.Add(mEcoSettingInfo.GetPrinterModel(EcoSettingInformation.PrinterModel.AMY));
        }
        #endregion

        #region Event handling  

        /** 
        * @brief       Event Handle on clicking back image
        * @param       sender : sender
        * @param       e : event
        * @
        */
        private void BackImgClicked(object sender, MouseButtonEventArgs e)
        {
            StoreSettingsForExportAllSettings();

            if (this._isModified)
            {
                MessageBoxResult result = MessageBox.Show("There is modified printer settings.\r\nDo you want to close this page?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    BackMainPage();
                }
            }
            else
            {
                BackMainPage();
            }
        }

        /** 
        * @brief       Event Handle on clicking button
        * @param       sender : sender
        * @param       e : event
        * @
        */
        private void ContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
             if (e.ChangedButton == MouseButton.Left)
             {
                 ContextMenu cm = ((sender as Image).ContextMenu);
                 cm.PlacementTarget = (sender as Image);
                 cm.IsOpen = true;
             }
        }

        /** 
        * @brief       Event Handle on clicking Menu Item
        * @param       sender : sender
        * @param       e : event
        * @
        */
        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Name.Equals("MenuItemGetParameter"))
            {
                if (!GetParamHandling())
                {
                    return;
                }

                StkPnlListView.IsEnabled = false;
                mBaseWindow = Application.Current.MainWindow as BaseWindow;
                mBaseWindow.LockCommunicationMode(true);
                StartGetPrinterDataThread(allowToOverwriteData: true);
            }
            else if ((sender as MenuItem).Name.Equals("MenuItemSetParameter"))
            {
                if (IsUnknownPrinterDetected())
                {
                    return;
                }

                this.SendSetting();
            }
            else if ((sender as MenuItem).Name.Equals("MenuImportFromFile"))
            {
                var ld = new Microsoft.Win32.OpenFileDialog();
                ld.Filter = "XML (*.xml)|*.xml";

                bool? result = ld.ShowDialog();
                if (result == true)
                {
                    if (ImportSettingXmlFile(ld.FileName))
                    {
                        mCommonFunction.ImportXmlLatch = true;
                        MessageBox.Show("Settings Imported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportToFile"))
            {
                var sf = new Microsoft.Win32.SaveFileDialog();
                sf.Filter = "XML (*.xml)|*.xml";

                bool? result = sf.ShowDialog();
                if (result == true)
                {
                    if (this.ExportSettingsXmlFile(sf.FileName))
                    {
                        MessageBox.Show("Settings Exported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Settings Exported Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportAsBinaryFile"))
            {
                var sf = new Microsoft.Win32.SaveFileDialog();
                sf.Filter = "bin (*.bin)|*.bin";

                bool? result = sf.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        string SettingValues = "";

                        SettingValues = ComposeSettingCommand();
                        int totalCommandLength = 0;

                        // The binary file holds exactly the bytes that Set Parameter would send.
                        byte[] rawData = new byte[SettingValues.Length / 2];
                        for (int i = 0; i < SettingValues.Length; i += 2)
                        {
                            rawData[totalCommandLength] = Byte.Parse(SettingValues.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                            totalCommandLength++;
                        }

                        ZALDEFENFile.WriteBinary(sf.FileName, rawData, false);

                        MessageBox.Show("Settings Saved Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch
                    {
                        MessageBox.Show("Settings Saved Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportAsTextFile"))
            {
                var sf = new Microsoft.Win32.SaveFileDialog();
                sf.Filter = "txt (*.txt)|*.txt";

                bool? result = sf.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        string SettingValues = "";

                        SettingValues = ComposeSettingCommand();

                        // Each byte is written as "0x" plus its two hex digits, separated by
                        // single spaces with none at the end. Example: "AABB05" gives "0xAA 0xBB
                        // 0x05".
                        string txtFormat = "";
                        for (int i = 0; i < SettingValues.Length; i += 2)
                        {
                            if (i < SettingValues.Length - 2)
                            {
                                txtFormat = txtFormat + "0x" + SettingValues.Substring(i, 2) + " ";
                            }
                            else
                            {
                                txtFormat = txtFormat + "0x" + SettingValues.Substring(i, 2);
                            }
                        }

                        ZALDEFENFile.WriteString(sf.FileName, txtFormat, false);

                        MessageBox.Show("Settings Saved Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch
                    {
                        MessageBox.Show("Settings Saved Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuSetToDefault"))
            {
                // Default values are copied into the modified field only; nothing is sent, so the
                // defaults stay pending until Set Parameter.
                if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                {
                    return;
                }

                foreach (string category in mEcoSettingInfo.Category)
                {
                    int settingCount = 0;

                    // Per-category scratch array, so the 50 slots bound the settings of one
                    // category.
                    string[] settings = new string[50];
                    foreach (string setting in mEcoSettingInfo.Setting[category])
                    {
                        mSplitTemp = setting.Split(';');

                        mSplitTemp[4] = mSplitTemp[3];

                        settings[settingCount] = string.Join(";", mSplitTemp);
                        settingCount++;
                    }

                    mEcoSettingInfo.Setting[category].Clear();
                    for (int i = 0; i < settingCount; i++)
                    {
                        mEcoSettingInfo.Setting[category].Add(settings[i]);
                    }
                }
                this.UpdateParameterList();
                MainMenuUserControl.SetModificationIndicator(1);
            }
            else if ((sender as MenuItem).Name.Equals("MenuTestPrint"))
            {                
                if (IsNoPrinterSelected())
                {
                    return;
                }

                if (IsUnknownPrinterDetected())
                {
                    return;
                }

                if (!CommonFunction.ConnectionChecking(mBaseWindow))
                {
                    return;
                }

                // Test print sends the test pattern, then the printing information text, then
                // three more bytes placed over the first three bytes of that text buffer. Any one
                // send that succeeds counts as a successful test print.
                byte[] hexTestPrint = null;
                bool isTestPrint = false;

                if (mCommonFunction.GetTestPrintData(ref hexTestPrint, mCommonFunction.GetTestPrintFile(mBaseWindow)))
                {
                    if (!CommonFunction.ConnectionChecking(this.mBaseWindow))
                    {
                        return;
                    }

                    if (SendData(ref hexTestPrint, hexTestPrint.Length))
                    {
                        isTestPrint = true;

                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    byte[] hexPrintingInformation = System.Text.Encoding.ASCII.GetBytes(mCommonFunction.GetPrintingInformation());

                    if (SendData(ref hexPrintingInformation, hexPrintingInformation.Length))
                    {
                        isTestPrint = true;

                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    // Writes into the information buffer, which is assumed to hold at least three
                    // bytes.
                    hexPrintingInformation[0] = 0x1d;
                    hexPrintingInformation[1] = 0x56;
                    hexPrintingInformation[2] = 0x00;

                    if (SendData(ref hexPrintingInformation, 3))
                    {
                        isTestPrint = true;

                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
                if (isTestPrint)
                {
                    MessageBox.Show("Test Print Done", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Test Print Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        #region Combo Box Printer

        private void ComboboxPrinter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A model without a layout clears both the list and the preview images.
            if (this.ReadEmbeddedXmlFile())
            {
                this.UpdateParameterList();
                this.ScrollViewerList.ScrollToTop();
            }
            else
            {
                StkPnlListView.Children.Clear();
                this.ClearEcoPreview();
            }
        }
        #endregion

        #endregion
    }
}
