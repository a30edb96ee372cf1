/*
 * Lets the user view and change a printer's configuration: setting definitions for the chosen
 * model come from an embedded XML resource, current values are queried from the single selected
 * printer, and the settings of the active category page appear as clickable rows. Every setting is
 * one string "name;address;current;default;new;type" in mPrinterConfigInfo, which methods split
 * into the shared mSplitTemp array, change and join back. Edits change only the new field.
 * SendSetting sends all settings as one hex command from ComposeSettingCommand, waits behind a
 * progress bar on a background task and reads the printer back to verify. The context menu adds
 * import, export, defaults and test print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using ValviRia;
using EvveNex;

namespace SoldaTix.PrinterConfiguration
{
    /// <summary>
    /// Interaction logic for PrinterConfigurationUserControl.xaml
    /// </summary>
    public partial class PrinterConfigurationUserControl : UserControl
    {
        // define const
        private static readonly string gUndefinedSetting = "Unknown";
        /// <summary>
        /// Status that GetPrinterData treats as a refused query. The setting's name is added to the
        /// error list, its stored values stay as they were, and the remaining settings are still
        /// read.
        /// </summary>
        private const int ResponseError = -6;
        /// <summary>
        /// Status set locally, not by the interface, when the send-and-receive retry loop gives up.
        /// It makes StoreDataFromPrinter fail at once and makes GetPrinterData stop querying the
        /// remaining settings.
        /// </summary>
        private const int ResponseReceiveError = -9;

        // define member
        private SolidColorBrush mImageColor = new SolidColorBrush(Color.FromRgb(93, 190, 211));
        /// <summary>
        /// Model definition plus working values. Category lists the category names. Setting maps
        /// each category to its settings in command order as
        /// "name;address;current;default;new;type". Item maps each setting name to its choices as
        /// "value;label". A setting counts as modified when field 2 and field 4 differ, ignoring
        /// case.
        /// </summary>
        private PrinterConfigurationInformation mPrinterConfigInfo = new PrinterConfigurationInformation();
        /// <summary>
        /// Model-specific limits consulted while building rows, filtering choices and composing
        /// commands. It also carries the logo fingerprints and the flag that keeps the trailing
        /// 1DFF out of the composed setting string.
        /// </summary>
        private PrinterConfigurationLimitation mLimitation = new PrinterConfigurationLimitation();
        /// <summary>
        /// Holds ImportXmlLatch. While the latch is true, GetPrinterData refreshes only the current
        /// field, so imported or default values waiting in the new field survive a printer read.
        /// </summary>
        private CommonFunction mCommonFunction = new CommonFunction();
        /// <summary>
        /// Scratch array shared by nearly every method that splits a setting string, and
        /// overwritten on each split. A method must join it back before calling anything else that
        /// splits, such as ComposeSettingCommand or GetTotalModifiedItem; otherwise its pending
        /// edit is lost.
        /// </summary>
        private string[] mSplitTemp;
        private BaseWindow mBaseWindow;
        private SetLogoPrintingWindow mSetLogoPrinting;
        /// <summary>
        /// Top logo parameters as entered in the logo dialog or imported. Both key codes and the
        /// removed-line count are decimal text: imports convert them from hex and exports convert
        /// them back with X2. The justification is kept as two hex digits, where 30, 31 and 32
        /// select left, center and right in the dialog.
        /// </summary>
        private string mTopLogoKeyCode1;
        private string mTopLogoKeyCode2;
        private string mTopLogoJustification;
        private string mTopLogoRemovedLine;
        /// <summary>
        /// Bottom logo parameters, stored like the top ones but without a removed-line count.
        /// </summary>
        private string mBottomLogoKeyCode1;
        private string mBottomLogoKeyCode2;
        private string mBottomLogoJustification;
        /// <summary>
        /// Logo command bytes returned by the logo dialog; null means nothing is pending. After a
        /// verified send they go out as 11 bytes for the top logo and 10 for the bottom, and are
        /// then cleared.
        /// </summary>
        private byte[] mSetTopLogoCommand;
        private byte[] mSetBottomLogoCommand;
        /// <summary>
        /// True from the start of ImportSettingXmlFile until the next SendSetting or a matching
        /// printer selection. While it is set, combo box changes do not reload definitions,
        /// ReadXmlFile records the model and counts settings, and SendSetting sizes the progress
        /// bar from that count.
        /// </summary>
        private bool mIsImportedXmlFile
        {
            get;
            set;
        }
        /// <summary>
        /// Set by UpdateParameterList when a visible row's new value differs from its current one;
        /// only the category on the current page is checked. It decides whether leaving asks for
        /// confirmation and whether a temporary XML copy is written.
        /// </summary>
        private bool mIsModified
        {
            get;
            set;
        }
        /// <summary>
        /// Selected-printer count from GetPrinterSetting. UpdateParameterList reads the printer
        /// only while it is 1, and GetPrinterData sets it back to 0 after a full read. Later list
        /// rebuilds therefore keep the user's edits until GetPrinterSetting runs again.
        /// </summary>
        private int mTotalSelectedPrinter
        {
            get;
            set;
        }
        /// <summary>
        /// Translation table parsed by ReadTranslateXml. ZALDEFENCommon.Msg uses it to turn setting
        /// and item names into display text.
        /// </summary>
        private Dictionary<string, string> mTranslate
        {
            get;
            set;
        }
        /// <summary>
        /// Model attribute of the definition file. It is recorded only during an import and later
        /// compared with the combo box items by ReadEmbeddedXmlAndCompare.
        /// </summary>
        private string mPrinterModel
        {
            get;
            set;
        }
        /// <summary>
        /// setCmd attribute of the definition file: the hex text that starts every composed setting
        /// command.
        /// </summary>
        private string mBaseSetCommand
        {
            get;
            set;
        }
        /// <summary>
        /// getCmd attribute of the definition file. Each query is parsed as exactly three bytes, so
        /// getCmd plus a two-digit setting address must give six hex digits; getCmd is therefore
        /// expected to be four hex digits.
        /// </summary>
        private string mBaseGetCommand
        {
            get;
            set;
        }
        /// <summary>
        /// Number of Setting elements ReadXmlFile saw during an import. Imported values are stored
        /// as both current and new, so GetTotalModifiedItem would return 0; SendSetting uses this
        /// count instead to stretch the progress bar.
        /// </summary>
        private int mTotalSettingLoaded
        {
            get;
            set;
        }

        // define function
        public static SolidColorBrush PrintConfigurationColor { get; } = new SolidColorBrush(Color.FromRgb(0, 174, 255));


        /// <summary>
        /// Builds the page in a fixed order. Translations come first because every row label goes
        /// through mTranslate. The main window is fetched before SetProgressBarVisibility, which
        /// passes it on. The model list is filled before the global model is selected. The printer
        /// is read synchronously before any import, so an import that follows replaces those
        /// values.
        /// </summary>
        public PrinterConfigurationUserControl()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;

            InitializeComponent();

            ReadTranslateXml();

            mIsImportedXmlFile = false;
            mTotalSettingLoaded = 0;

            mBaseWindow = Application.Current.MainWindow as BaseWindow;

            mSetTopLogoCommand = null;
            mSetBottomLogoCommand = null;
            mTopLogoKeyCode1 = "";
            mTopLogoKeyCode2 = "";
            mTopLogoJustification = "";
            mTopLogoRemovedLine = "";
            mBottomLogoKeyCode1 = "";
            mBottomLogoKeyCode2 = "";
            mBottomLogoJustification = "";

            SetProgressBarVisibility(false);

            // load combobox
            LoadComboBoxPrinterModel();
            // Preselects the model stored by the main menu; only the models added to the list just
            // above can become selected.
            ComboboxPrinter.SelectedItem = MainMenuUserControl.gPrinterModel;

            // get printer information
            GetPrinterSetting();

            // Records whether the all-settings import path below ran, so the normal start-up path
            // runs only when it did not.
            bool isAllSettingsImported = false;

            // check if all settings already imported
            if (MainMenuUserControl.gIsImportedAllSettings)
            {
                // The all-settings import applies only when it carried a Software or Hardware
                // category and slot 0 of gSubAppModified is still false. This control sets that
                // slot once it has been opened.
                if (MainMenuUserControl.gCategoryList.Contains("Software;") || MainMenuUserControl.gCategoryList.Contains("Hardware;"))
                {
                    if (!MainMenuUserControl.gSubAppModified[0])
                    {
                        // The latch goes up before the import, so the read started below keeps the
                        // imported values as pending new values instead of replacing them with the
                        // printer's.
                        mCommonFunction.ImportXmlLatch = true;
                        ImportSettingXmlFile(MainMenuUserControl.gImportedAllSettingsPath);

                        // check XMl file
                        CheckTemporarySettingFile();

                        // disable category button
                        EnableCategoryButton(false);

                        // disable list
                        StkPnlListView.IsEnabled = false;

                        // lock communication
                        mBaseWindow = Application.Current.MainWindow as BaseWindow;
                        // Communication stays locked and the list disabled until GetParameter's
                        // dispatched work unlocks and re-enables them.
                        mBaseWindow.LockCommunicationMode(true);

                        // execute thread
                        StartGetPrinterDataThread(false);

                        isAllSettingsImported = true;
                    }
                }
            }

            // Normal start: offer the temporary file left by BackMainPage, then start a read only
            // when a known printer is selected. IsNoPrinterSelected shows its own message when
            // nothing is selected.
            if (!isAllSettingsImported)
            {
                // check XMl file
                CheckTemporarySettingFile();

                // execute thread
                if (!IsNoPrinterSelected() && !CommonFunction.IsUnknownPrinterDetected(mBaseWindow, false))
                {
                    StartGetPrinterDataThread(false);
                }

                // Marks this control as opened, so a later opening skips the all-settings import.
                MainMenuUserControl.gSubAppModified[0] = true;
            }

            // register event handler
            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;

            Mouse.OverrideCursor = null;

            // Blocks the UI thread for a second. GetParameter posts its work with BeginInvoke,
            // which cannot run before this constructor returns. The snapshot below therefore holds
            // the state after the synchronous read and any import, not after that refresh.
            Thread.Sleep(1000);
            // Snapshot of the full composed command. BackMainPage compares it with the final
            // command to decide whether to raise the modification indicator.
            PrinterSettings.InitialSetting = ComposeSettingCommand();
        }

        /// <summary>
        /// Reacts to a click in the main window's printer list by forcing a single selection and
        /// rereading that printer. Deselection events return early. An unknown printer stops the
        /// read, and an imported file for a different model closes the page.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            // The model combo box stays disabled while an import latch holds, so the imported
            // model is not replaced by another choice.
            if (!mCommonFunction.ImportXmlLatch)
            {
                ComboboxPrinter.IsEnabled = true;
            }

            if (!mBaseWindow.AllPrinterList[Index].IsSelected)
            {
                return;
            }

            // update selection
            for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
            {
                mBaseWindow.AllPrinterList[i].IsSelected = false;
            }
            // Every flag was cleared just above and only the clicked printer is reselected, so
            // this path never leaves more than one printer selected.
            mBaseWindow.AllPrinterList[Index].IsSelected = true;
            mBaseWindow.UpdatePrinterListSelection();

            ZALDEFENInterface zaldefenInterface = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> selectedPrinter = mBaseWindow.GetSelectedPrinterList();

            if (selectedPrinter.Count() == 1)
            {
                // Without a passed authentication the page is closed before any printer traffic
                // starts.
                if (!MainMenuUserControl.gIsPassAuthentication)
                {
                    BackMainPage();
                    return;
                }

                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;

                // lock 
                mBaseWindow.LockCommunicationMode(true);

                foreach (var item in selectedPrinter)
                {
                    if (item.Type == PrinterType.UnknownPrinter)
                    {
                        MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        mBaseWindow.LockCommunicationMode(false);
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        ComboboxPrinter.IsEnabled = true;
                        return;
                    }

                    // After an import, the selected printer must have the imported model, or the
                    // page closes. The import flag is dropped once this check passes, so later
                    // selections skip it.
                    if (mIsImportedXmlFile)
                    {
                        if (!(mCommonFunction.IsImportedXmlPrinterModelPrinterModelSameWithSelectedPrinter(mBaseWindow, ComboboxPrinter.Text)))
                        {
                            MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            BackMainPage();
                            return;
                        }
                        mIsImportedXmlFile = false;
                    }
                }

                // disable category button
                EnableCategoryButton(false);

                // disable list
                StkPnlListView.IsEnabled = false;

                // lock communication
                mBaseWindow = Application.Current.MainWindow as BaseWindow;
                // Locked again after the main window reference is refreshed; GetParameter unlocks
                // on every outcome.
                mBaseWindow.LockCommunicationMode(true);

                // execute thread
                StartGetPrinterDataThread(true);
            }
            else
            {
                // With zero or several selected printers nothing is read; only the combo box is
                // released.
                ComboboxPrinter.IsEnabled = true;
            }
        }

        /// <summary>
        /// Offers the temporary XML that BackMainPage writes when the page is left with
        /// modifications. When LoadPrevSettingsConfirmation returns true, the file is imported and
        /// the latch is set so a following printer read keeps those values. Otherwise the file is
        /// deleted so it is not offered again.
        /// </summary>
        private void CheckTemporarySettingFile()
        {
            if (AppConfig.LoadPrevSettingsConfirmation(AppConfig.TempConfigXml))
            {
                ImportSettingXmlFile(AppConfig.TempConfigXml);
                mCommonFunction.ImportXmlLatch = true;
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempConfigXml);
            }
        }

        /// <summary>
        /// Writes the settings as XML in two passes. First comes a PrinterConfiguration element
        /// with one Setting per setting, carrying its name and new value. Then the embedded
        /// ConfigurationCLI.xml template is loaded, its Application model attribute set and the
        /// element appended, and the result is saved over the same file. ImportSettingXmlFile
        /// expects exactly this Application/PrinterConfiguration nesting.
        /// </summary>
        private bool ExportSettingsXmlFile(string FileName)
        {
            try
            {
                XmlTextWriter writer = new XmlTextWriter(FileName, null);

                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.WriteStartDocument();

                // The model attribute lets ImportSettingXmlFile reject a file made for another
                // model.
                writer.WriteStartElement("PrinterConfiguration");
                writer.WriteStartAttribute("model");
                writer.WriteValue(ComboboxPrinter.Text);

                foreach (String category in mPrinterConfigInfo.Category)
                {
                    if (mLimitation.IsXmlCategoryAllowed(category))
                    {
                        writer.WriteStartElement("Category");
                        writer.WriteStartAttribute("name");
                        writer.WriteValue(category);

                        foreach (String setting in mPrinterConfigInfo.Setting[category])
                        {
                            writer.WriteStartElement("Setting");

                            // Fields 1 to 4 are uppercased so addresses and hex values are written
                            // in one case; only field 0, the name, and field 4, the new value, are
                            // written out.
                            mSplitTemp = setting.Split(';');
                            mSplitTemp[1] = mSplitTemp[1].ToUpper();
                            mSplitTemp[2] = mSplitTemp[2].ToUpper();
                            mSplitTemp[3] = mSplitTemp[3].ToUpper();
                            mSplitTemp[4] = mSplitTemp[4].ToUpper();

                            writer.WriteStartAttribute("name");
                            writer.WriteValue(mSplitTemp[0]);
                            writer.WriteStartAttribute("value");
                            writer.WriteValue(mSplitTemp[4]);

                            // Address A8 is the top logo setting. Its key codes, justification and
                            // removed-line count go into extra attributes, but only while the top
                            // logo is enabled and both key codes are set.
                            if (string.Compare(mSplitTemp[1], "A8", true) == 0)
                            {
                                if(!mLimitation.IsTopLogoDisabled && string.Compare(mTopLogoKeyCode1, "", true) != 0 && string.Compare(mTopLogoKeyCode2, "", true) != 0
                                    && mTopLogoKeyCode1 != null && mTopLogoKeyCode2 != null)
                                {
                                    if (string.Compare(mTopLogoKeyCode1, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("key1");
                                        // Decimal key text becomes two hex digits: "10" becomes
                                        // "0A" and "255" becomes "FF". Import parses it back with
                                        // HexNumber. Non-numeric text throws, and the outer catch
                                        // returns false.
                                        writer.WriteValue(int.Parse(mTopLogoKeyCode1).ToString("X2"));

                                    }
                                    if (string.Compare(mTopLogoKeyCode2, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("key2");
                                        writer.WriteValue(int.Parse(mTopLogoKeyCode2).ToString("X2"));
                                    }
                                    if (string.Compare(mTopLogoJustification, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("justification");
                                        writer.WriteValue(mTopLogoJustification);
                                    }
                                    if (string.Compare(mTopLogoRemovedLine, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("removedline");
                                        writer.WriteValue(int.Parse(mTopLogoRemovedLine).ToString("X2"));
                                    }
                                }
                            }
                            else if (string.Compare(mSplitTemp[1], "A9", true) == 0)
                            {
                                // Address A9 is the bottom logo. The same attributes are written
                                // except the removed-line count, which this logo does not have.
                                if(!mLimitation.IsBottomLogoDisabled && string.Compare(mBottomLogoKeyCode1, "", true) != 0 && string.Compare(mBottomLogoKeyCode2, "", true) != 0
                                    && mBottomLogoKeyCode1 != null && mBottomLogoKeyCode2 != null)
                                {
                                    if (string.Compare(mBottomLogoKeyCode1, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("key1");
                                        writer.WriteValue(int.Parse(mBottomLogoKeyCode1).ToString("X2"));

                                    }
                                    if (string.Compare(mBottomLogoKeyCode2, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("key2");
                                        writer.WriteValue(int.Parse(mBottomLogoKeyCode2).ToString("X2"));
                                    }
                                    if (string.Compare(mBottomLogoJustification, "", true) != 0)
                                    {
                                        writer.WriteStartAttribute("justification");
                                        writer.WriteValue(mBottomLogoJustification);
                                    }
                                }
                            }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndDocument();
                writer.Close();

                // Merges into the template. Any failure here, such as a missing resource or
                // Application element, makes the export report failure even though the first pass
                // already wrote the file.
                try
                {
                    // for all settings
                    Stream configStream = Application.GetResourceStream(new Uri("/Resource/ConfigurationCLI.xml", UriKind.RelativeOrAbsolute)).Stream;

                    XDocument doc = new XDocument();
                    doc = XDocument.Load(configStream);

                    XElement applicationFile = doc.Element("Application");
                    // Stamps the chosen model on the Application element; the import reads the
                    // model from the PrinterConfiguration element inside it.
                    applicationFile.Attribute("model").Value = ComboboxPrinter.Text;

                    XDocument doc2 = new XDocument();
                    doc2 = XDocument.Load(FileName);

                    XElement printerConfig = doc2.Element("PrinterConfiguration");
                    applicationFile.Add(printerConfig);

                    // Overwrites the first-pass file, so the saved document has Application as its
                    // root.
                    doc.Save(FileName);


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
        /// Starts a background read of the printer. When printers are selected and
        /// allowToOverwriteData is true, OverwriteSettingValuesInformation decides first; a false
        /// result restores the controls and unlocks communication without reading. Otherwise the
        /// progress bar is shown and GetParameter runs on a new thread. With no printer selected,
        /// that thread still runs and reports it.
        /// </summary>
        private void StartGetPrinterDataThread(bool allowToOverwriteData)
        {
            if (!CommonFunction.IsNoPrinterSelected(mBaseWindow, false))
            {
                if (allowToOverwriteData)
                {
                    if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                    {
                        ScrollViewerList.ScrollToTop();

                        SetProgressBarVisibility(false);

                        // unlock communication
                        mBaseWindow.LockCommunicationMode(false);

                        // enable category button
                        EnableCategoryButton(true);

                        // enable list
                        StkPnlListView.IsEnabled = true;

                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        return;
                    }
                }
            }
            ConfigProgressBarText.Text = "Getting printer data ...";
            SetProgressBarVisibility(true);

            Thread thread = new Thread(GetParameter);
            thread.Start();
        }

        /// <summary>
        /// Moves each TopLogoAt* setting that sits before TopLogoPrint to directly after it.
        /// Example with [A, TopLogoAtPowerOn, B, TopLogoPrint]: removing the dependent leaves
        /// TopLogoPrint at index 2 in a list of 3. Count then equals the old index 3, so Add gives
        /// [A, B, TopLogoPrint, TopLogoAtPowerOn]. Returns false when a dependent exists without
        /// TopLogoPrint.
        /// </summary>
        private bool TopLogoRelatedSettingAdjustment(ref PrinterConfigurationInformation PrinterConfigurationParam)
        {
            // The wrapper gets the same Category and Setting objects, so index lookups after each
            // move see the updated list.
            PrinterSettings TempPrinterSetting = new PrinterSettings();
            TempPrinterSetting.Category = PrinterConfigurationParam.Category;
            TempPrinterSetting.Setting = PrinterConfigurationParam.Setting;
            int SettingIndex = 0;
            int SettingIndex2 = 0;
            string[] DependentSettingList = { "TopLogoAtClearBuffer", "TopLogoAtCoverClose", "TopLogoAtFeedButton", "TopLogoAtPaperFeed", "TopLogoAtPowerOn", };

            mCommonFunction.GetSettingContent(TempPrinterSetting, "software", SettingIndex);

            foreach (var dependentSetting in DependentSettingList)
            {
                // Both indexes are looked up again on each pass, because the previous move shifted
                // TopLogoPrint down by one.
                SettingIndex = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", "TopLogoPrint");
                SettingIndex2 = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", dependentSetting);

                if (SettingIndex2 > -1)
                {
                    if (SettingIndex == -1)
                    {
                        return false;
                    }

                    if (SettingIndex > SettingIndex2)
                    {
                        string SettingContent = mCommonFunction.GetSettingContent(TempPrinterSetting, "software", SettingIndex2);

                        PrinterConfigurationParam.Setting["Software"].Remove(SettingContent);

                        if (PrinterConfigurationParam.Setting["Software"].Count == SettingIndex)
                        {
                            PrinterConfigurationParam.Setting["Software"].Add(SettingContent);
                        }
                        else
                        {
                            PrinterConfigurationParam.Setting["Software"].Insert(SettingIndex, SettingContent);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves TopLogoPrint to directly after BottomLogoPrint when it comes first. Example with
        /// [TopLogoPrint, X, BottomLogoPrint]: removing the top setting leaves 2 entries, equal to
        /// BottomLogoPrint's old index 2, so Add yields [X, BottomLogoPrint, TopLogoPrint]. Nothing
        /// changes if either setting is missing or the order is already right.
        /// </summary>
        private void BotomAndTopLogoSettingAdjustment(ref PrinterConfigurationInformation PrinterConfigurationParam)
        {
            PrinterSettings TempPrinterSetting = new PrinterSettings();
            TempPrinterSetting.Category = PrinterConfigurationParam.Category;
            TempPrinterSetting.Setting = PrinterConfigurationParam.Setting;
            int SettingIndex = 0;
            int SettingIndex2 = 0;

            SettingIndex = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", "BottomLogoPrint");
            SettingIndex2 = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", "TopLogoPrint");

            if (SettingIndex > -1 && SettingIndex2 > -1 && SettingIndex > SettingIndex2)
            {
                string SettingContent = mCommonFunction.GetSettingContent(TempPrinterSetting, "software", SettingIndex2);

                PrinterConfigurationParam.Setting["Software"].Remove(SettingContent);

                if (PrinterConfigurationParam.Setting["Software"].Count == SettingIndex)
                {
                    PrinterConfigurationParam.Setting["Software"].Add(SettingContent);
                }
                else
                {
                    PrinterConfigurationParam.Setting["Software"].Insert(SettingIndex, SettingContent);
                }
            }
        }

        /// <summary>
        /// Moves DefaultLPI to directly after FontSize when DefaultLPI comes first, with the same
        /// remove-then-insert step as the logo adjustments. ComposeSettingCommand emits settings in
        /// list order, so the font size then precedes the line spacing. Returns false when
        /// DefaultLPI exists without FontSize, and true otherwise, including when neither setting
        /// exists.
        /// </summary>
        private bool FontSizeAndLineSpaceAdjustment(ref PrinterConfigurationInformation PrinterConfigurationParam)
        {
            PrinterSettings TempPrinterSetting = new PrinterSettings();
            TempPrinterSetting.Category = PrinterConfigurationParam.Category;
            TempPrinterSetting.Setting = PrinterConfigurationParam.Setting;
            int SettingIndex = 0;
            int SettingIndex2 = 0;

            SettingIndex = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", "DefaultLPI");
            SettingIndex2 = mCommonFunction.GetSettingIndex(TempPrinterSetting, "software", "FontSize");

            if (SettingIndex2 == -1 && SettingIndex > -1)
            {
                return false;
            }

            if (SettingIndex2 > -1 && SettingIndex > -1 && SettingIndex2 > SettingIndex)
            {
                string SettingContent = "";
                SettingContent = mCommonFunction.GetSettingContent(TempPrinterSetting, "software", SettingIndex);

                PrinterConfigurationParam.Setting["Software"].Remove(SettingContent);

                if (PrinterConfigurationParam.Setting["Software"].Count == SettingIndex2)
                {
                    PrinterConfigurationParam.Setting["Software"].Add(SettingContent);
                }
                else
                {
                    PrinterConfigurationParam.Setting["Software"].Insert(SettingIndex2, SettingContent);
                }
            }

            return true;
        }

        /// <summary>
        /// Copies this page's state into the main menu's shared gImportedPrinterSettings for a
        /// later all-settings export. It records the model and the visit, gives each category an
        /// empty list, and fills the lists with "name;new value" pairs.
        /// </summary>
        private void StoreSettingsForExportAllSettings()
        {
            MainMenuUserControl.SetSubAppPrinterModel(MainMenuUserControl.SubApp.SUB_PRINTER_CONFIG, ComboboxPrinter.Text);
            MainMenuUserControl.SetSubAppVisit(MainMenuUserControl.SubApp.SUB_PRINTER_CONFIG, true);

            foreach (String category in mPrinterConfigInfo.Category)
            {
                // reuse category
                if (String.Compare(category, "Software", true) == 0 || String.Compare(category, "Hardware", true) == 0)
                {
                    try
                    {
                        // Software and Hardware lists are reused. A missing key throws, and the
                        // catch adds the category instead.
                        MainMenuUserControl.gImportedPrinterSettings.Setting[category].Clear();
                    }
                    catch
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Category.Add(category);
                        MainMenuUserControl.gImportedPrinterSettings.Setting.Add(category, new List<string>());
                    }
                }
                // add new category
                else
                {
                    MainMenuUserControl.gImportedPrinterSettings.Category.Add(category);
                    MainMenuUserControl.gImportedPrinterSettings.Setting.Add(category, new List<string>());
                }
            }

            // The item lists are emptied because only names and new values are carried over.
            MainMenuUserControl.gImportedPrinterSettings.Item.Clear();

            foreach (String category in mPrinterConfigInfo.Category)
            {
                foreach (String setting in mPrinterConfigInfo.Setting[category])
                {
                    // Only field 0 and field 4 are kept, for example "FontSize;01".
                    mSplitTemp = setting.Split(';');

                    // compose setting, joined by ;
                    MainMenuUserControl.gImportedPrinterSettings.Setting[category].Add(mSplitTemp[0] + ";" + mSplitTemp[4]);
                }
            }
        }

        /// <summary>
        /// Imports an XML made by ExportSettingsXmlFile. It checks the model against the allowed
        /// list and the selected printer, and collects the file's name/value pairs and logo
        /// attributes. It then reloads the model's definitions through LoadPrinterParameters and
        /// rebuilds each imported category from only the settings the file names, setting both
        /// current and new to the imported value. On failure it shows a message, closes the page
        /// through BackMainPage and returns false.
        /// </summary>
        private bool ImportSettingXmlFile(string filePath)
        {
            PrinterConfigurationInformation TempPrinterConfigInfo = new PrinterConfigurationInformation();
            string tempPrinterModel = "";
            // Set before anything else, so the combo box change made later does not trigger a
            // second definition reload.
            mIsImportedXmlFile = true;

            try
            {
                XDocument doc;
                try
                {
                    doc = XDocument.Load(filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }

                // The file must have Application as its root with PrinterConfiguration inside. A
                // missing element throws and ends in the format-error message.
                XElement PrinterConfigurationFile = doc.Element("Application").Element("PrinterConfiguration");

                TempPrinterConfigInfo.Category.Clear();
                TempPrinterConfigInfo.Setting.Clear();
                TempPrinterConfigInfo.Item.Clear();

                string categoryName = "";
                string settingName = "";
                string settingValue = "";

                tempPrinterModel = PrinterConfigurationFile.Attribute("model").Value.ToString();

                if (!mCommonFunction.IsPrinterModelAllowed(tempPrinterModel))
                {
                    MessageBox.Show("Unknown printer model", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }

                if (!mCommonFunction.IsSelectedPrinterModelSameWithImportedXmlPrinterModel(mBaseWindow, tempPrinterModel))
                {
                    MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }

                bool IsSoftwareOrHardware = false;
                bool IsSoftware = false;

                // reset
                DefaultButtonImage();

                foreach (XElement categoryPage in PrinterConfigurationFile.Elements("Category"))
                {
                    IsSoftwareOrHardware = true;
                    categoryName = categoryPage.Attribute("name").Value.ToString();

                    // With no page chosen yet, a Software category selects the Software page.
                    // IsPageContentAllowed compares names case-sensitively, so only the exact
                    // spelling "Software" does this.
                    if (IsPageContentAllowed(categoryName) && mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.NONE && String.Compare(categoryName, "software", true) == 0)
                    {
                        SetImageForActiveButton(ButtonSoftware);
                    }

                    TempPrinterConfigInfo.Category.Add(categoryName);
                    TempPrinterConfigInfo.Setting.Add(categoryName, new List<string>());

                    foreach (XElement Setting in categoryPage.Elements("Setting"))
                    {
                        if (String.Compare(categoryName, "software", true) == 0)
                        {
                            IsSoftware = true;
                        }

                        settingName = Setting.Attribute("name").Value.ToString();
                        settingValue = Setting.Attribute("value").Value.ToString();

                        // MaxPrintSpeed values pass through the AA-address limitation, for the
                        // model held by the main menu, before they are stored.
                        if (string.Compare(settingName, "MaxPrintSpeed", true) == 0)
                        {
                            settingValue = mLimitation.ManipulateValue("AA", settingValue, MainMenuUserControl.gPrinterModel);
                        }                        

                        // Entries here are "name;value", two fields only, unlike the six-field
                        // definition strings.
                        TempPrinterConfigInfo.Setting[categoryName].Add(settingName + ";" + settingValue);

                        if (String.Compare(settingName, "TopLogoPrint", true) == 0)
                        {
                            // A top logo turned on (01) takes its parameters from the key1, key2,
                            // justification and removedline attributes, parsed from hex into
                            // decimal text; key1 "0A" becomes "10". The "importedXml" marker tells
                            // UpdateParameterList to treat these values as unchanged. A missing
                            // attribute throws and clears all four fields; a logo turned off
                            // clears them too.
                            if(String.Compare(settingValue, "01", true) == 0)
                            {
                                mLimitation.TopLogoSetting = "importedXml";
                                try
                                {
                                    mTopLogoKeyCode1 = int.Parse(Setting.Attribute("key1").Value.ToString(), System.Globalization.NumberStyles.HexNumber).ToString();
                                    mTopLogoKeyCode2 = int.Parse(Setting.Attribute("key2").Value.ToString(), System.Globalization.NumberStyles.HexNumber).ToString();
                                    mTopLogoJustification = Setting.Attribute("justification").Value.ToString();
                                    mTopLogoRemovedLine = int.Parse(Setting.Attribute("removedline").Value.ToString(), System.Globalization.NumberStyles.HexNumber).ToString();
                                }
                                catch
                                {
                                    mTopLogoKeyCode1 = "";
                                    mTopLogoKeyCode2 = "";
                                    mTopLogoJustification = "";
                                    mTopLogoRemovedLine = "";
                                }
                            }
                            else
                            {
                                mTopLogoKeyCode1 = "";
                                mTopLogoKeyCode2 = "";
                                mTopLogoJustification = "";
                                mTopLogoRemovedLine = "";
                            }
                        }
                        else if (String.Compare(settingName, "BottomLogoPrint", true) == 0)
                        {
                            // Same handling for the bottom logo, without a removed-line attribute.
                            if (String.Compare(settingValue, "01", true) == 0)
                            {
                                mLimitation.BottomLogoSetting = "importedXml";
                                try
                                {
                                    mBottomLogoKeyCode1 = int.Parse(Setting.Attribute("key1").Value.ToString(), System.Globalization.NumberStyles.HexNumber).ToString();
                                    mBottomLogoKeyCode2 = int.Parse(Setting.Attribute("key2").Value.ToString(), System.Globalization.NumberStyles.HexNumber).ToString();
                                    mBottomLogoJustification = Setting.Attribute("justification").Value.ToString();
                                }
                                catch
                                {
                                    mBottomLogoKeyCode1 = "";
                                    mBottomLogoKeyCode2 = "";
                                    mBottomLogoJustification = "";
                                }
                            }
                            else
                            {
                                mBottomLogoKeyCode1 = "";
                                mBottomLogoKeyCode2 = "";
                                mBottomLogoJustification = "";
                            }
                        }
                    }
                }

                // When Software did not claim the page, or the file had no Software settings, the
                // Hardware page is selected.
                if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.NONE || !IsSoftware)
                {   
                    SetImageForActiveButton(ButtonHardware);
                }

                //  the same print model, directly load
                ComboboxPrinter.Text = tempPrinterModel;
                // Reloads the embedded definitions for the imported model. Because
                // mIsImportedXmlFile is true, ReadXmlFile also records the model and counts the
                // settings, and the combo box change does not trigger a second reload.
                LoadPrinterParameters();

                // import setting value start here
                String tempCategoryName = "";
                // The merge goes through two strings. One holds the category names joined by "*".
                // The other holds, for each imported setting, "category;definition fields*", with
                // fields 2 and 4 replaced by the imported value.
                String tempSettingValue = "";

                foreach (String category in TempPrinterConfigInfo.Category)
                {
                    tempCategoryName = tempCategoryName + category + "*";

                    foreach (String setting in TempPrinterConfigInfo.Setting[category])
                    {
                        string[] splitTemp = setting.Split(';');

                        foreach (String tempCategory in mPrinterConfigInfo.Category)
                        {
                            if (string.Compare(tempCategory, category) == 0)
                            {
                                foreach (String mSetting in mPrinterConfigInfo.Setting[tempCategory])
                                {
                                    // The first definition whose whole text contains the imported
                                    // name is taken, so a name that is part of an earlier
                                    // definition's text binds to that definition.
                                    if (mSetting.Contains(splitTemp[0]))
                                    {
                                        mSplitTemp = mSetting.Split(';');
                                        // Current and new both receive the imported value, so
                                        // imported settings do not show as modified; this is why
                                        // SendSetting uses mTotalSettingLoaded.
                                        mSplitTemp[4] = splitTemp[1];
                                        mSplitTemp[2] = splitTemp[1];
                                        tempSettingValue = tempSettingValue + tempCategory + ";" + String.Join(";", mSplitTemp) + "*";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // clear exiting list
                mPrinterConfigInfo.Category.Clear();

                // Rebuilds the category list from the imported categories only, in file order,
                // skipping those mLimitation rejects. Each kept category's settings are replaced
                // by its merged entries, so definitions the file does not name are dropped. An
                // imported category missing from the definitions throws on Clear and ends in the
                // format-error message.
                mSplitTemp = tempCategoryName.Split('*');
                foreach (String category in mSplitTemp)
                {
                    if (category != "" && mLimitation.IsXmlCategoryAllowed(category))
                    {
                        mPrinterConfigInfo.Category.Add(category);
                        mPrinterConfigInfo.Setting[category].Clear();

                        String[] mSplitTemp1 = tempSettingValue.Split('*');
                        foreach (String setting in mSplitTemp1)
                        {
                            if (setting != "")
                            {
                                string[] temp = setting.Split(';');

                                if (string.Compare(category, temp[0]) == 0)
                                {
                                    string tempValue = String.Join(";", temp);
                                    // Replace drops every occurrence of "category;", which removes
                                    // the prefix added during the merge.
                                    tempValue = tempValue.Replace(category + ";", "");
                                    mPrinterConfigInfo.Setting[category].Add(tempValue);
                                }
                            }
                        }
                    }
                }

                // Rebuilds rows without a printer read, which would otherwise overwrite at least
                // the current field of the imported settings.
                UpdateParameterList(false);

                ComboboxPrinter.IsEnabled = false;

                // A file without any Category element is rejected only here, after the lists above
                // were already rebuilt.
                if (!IsSoftwareOrHardware)
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }

                return true;
            }
            catch
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                BackMainPage();
                return false;
            }
        }

        /// <summary>
        /// Leaves the page. It raises modification indicator slot 0 when the composed command
        /// differs from the constructor's snapshot. It writes a temporary XML copy when rows are
        /// modified, or deletes the old one. It unsubscribes from the printer list event so the
        /// closed control stops reacting, then asks the main window to close this control.
        /// </summary>
        private void BackMainPage()
        {
            if (String.Compare(PrinterSettings.InitialSetting, ComposeSettingCommand(), true) != 0)
            {
                MainMenuUserControl.SetModificationIndicator(0);
            }

            if (mIsModified)
            {
                ExportSettingsXmlFile(AppConfig.TempConfigXml);
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempConfigXml);
            }
            mBaseWindow.OnPrinterListSelectionChanged -= ParentWindow_OnPrinterListSelectionChanged;
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.CloseUserControl(this);
        }

        /// <summary>
        /// Fingerprint of the bottom logo parameters: the plain concatenation of key codes and
        /// justification. It is compared with mLimitation.BottomLogoSetting to flag a changed logo.
        /// </summary>
        private string GetBottomLogoSetting()
        {
            return mBottomLogoKeyCode1 + mBottomLogoKeyCode2 + mBottomLogoJustification;
        }

        /// <summary>
        /// Same fingerprint for the top logo, with the removed-line count appended. Keys "1" and
        /// "2", justification "31" and removed lines "0" give "12310".
        /// </summary>
        private string GetTopLogoSetting()
        {
            return mTopLogoKeyCode1 + mTopLogoKeyCode2 + mTopLogoJustification + mTopLogoRemovedLine;
        }

        /// <summary>
        /// Formats hex text as space-separated 0x pairs for the text export: "1B40FF" becomes "0x1B
        /// 0x40 0xFF", and an empty string stays empty. An odd length makes the last Substring
        /// throw, which the export's catch reports.
        /// </summary>
        private string ConvertStringHexToString(string InputString)
        {
            string s = "";
            for (int x = 0; x < InputString.Length; x = x + 2)
            {
                if (x < InputString.Length - 2)
                {
                    s = s + "0x" + InputString.Substring(x, 2) + " ";
                }
                else
                {
                    s = s + "0x" + InputString.Substring(x, 2);
                }
            }

            return s;
        }

        private void AddTransferDelay(PrinterInformation PrinterInfo)
        {
            // check current connecting printer interface
            // Ethernet: 5ms delay
            // other interfaces: no need
            if (PrinterInfo.Interface == PrinterInterface.Ethernet)
            {
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Pre-check for the Get menu item. It returns false with no selected printer, with more
        /// than one counted printer, or with one unknown printer, and each case shows its own
        /// message.
        /// </summary>
        private bool GetParamHandling()
        {
            if (IsNoPrinterSelected())
            {
                return false;
            }

            if (GetTotalConnectedPrinter() > 1)
            {
                MessageBox.Show("Multiple interfaces selection are detected.\r\n" +
                    "Application ignore the data from the printer.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else
            {
                if (GetTotalConnectedPrinter() == 1 && IsUnknownPrinterDetected())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Worker-thread body started by StartGetPrinterDataThread. After a one-second pause,
        /// everything is posted to the UI thread, because the code touches WPF controls. Every
        /// branch hides the progress bar, unlocks communication and re-enables the controls the
        /// caller disabled.
        /// </summary>
        private void GetParameter()
        {
            Thread.Sleep(TimeSpan.FromSeconds(1));

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsUnknownPrinterDetected())
                {
                    SetProgressBarVisibility(false);

                    // unlock communication
                    mBaseWindow.LockCommunicationMode(false);

                    // enable category button
                    EnableCategoryButton(true);

                    // enable list
                    StkPnlListView.IsEnabled = true;

                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                }
                else
                {
                    // A selection whose printers no longer resolve to a model counts as none.
                    if (GetTotalConnectedPrinter() == 0)
                    {
                        SetProgressBarVisibility(false);

                        // unlock communication
                        mBaseWindow.LockCommunicationMode(false);

                        // enable category button
                        EnableCategoryButton(true);

                        // enable list
                        StkPnlListView.IsEnabled = true;

                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;

                        MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // get printer setting
                        GetPrinterSetting();

                        // GetPrinterSetting, just above, reads the printer again through
                        // UpdateParameterList when exactly one printer is selected.
                        ScrollViewerList.ScrollToTop();

                        SetProgressBarVisibility(false);

                        // unlock communication
                        mBaseWindow.LockCommunicationMode(false);

                        // enable category button
                        EnableCategoryButton(true);

                        // enable list
                        StkPnlListView.IsEnabled = true;

                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;

                        // GetPrinterData sets the counter to 0 after a complete read, so this
                        // condition holds only when that read was skipped or ended early.
                        // GetPrinterSetting already disabled the combo box in the single-printer
                        // case.
                        if (mTotalSelectedPrinter == 1)
                        {
                            ComboboxPrinter.IsEnabled = false;
                        }
                    }
                }

            }));
        }

        private void EnableCategoryButton(bool IsEnable)
        {
            ButtonSoftware.IsEnabled = IsEnable;
            ButtonHardware.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Shows or hides the progress bar and its text together, and disables the window's close
        /// button while they are visible. Every path that shows them must call this again with
        /// false.
        /// </summary>
        private void SetProgressBarVisibility(bool IsVisible)
        {
            if (IsVisible)
            {
                // configProgressBar
                ConfigProgressBar.Visibility = Visibility.Visible;

                // configProgressBarText
                ConfigProgressBarText.Visibility = Visibility.Visible;

                // close button will be enabled later
                CommonFunction.DisableCloseButton(mBaseWindow, false);
            }
            else
            {
                // configProgressBar
                ConfigProgressBar.Visibility = Visibility.Hidden;

                // configProgressBarText
                ConfigProgressBarText.Visibility = Visibility.Hidden;

                // enable close button
                CommonFunction.DisableCloseButton(mBaseWindow, true);
            }
        }

        /// <summary>
        /// Returns one error line per setting of the category whose value (field 2) or default
        /// (field 3) matches no item value, ignoring case. Matching fields are blanked in a local
        /// copy, so anything left non-empty is undefined. Value 05 with items 00 and 01 gives "-
        /// name, value=05 is not defined in the item tag (Category:...)". An empty result means the
        /// category is consistent.
        /// </summary>
        private string CheckValueAndDefaultAttribute(PrinterConfigurationInformation PrinterConfigInfo, String Category)
        {
            String ErrorMessage = "";

            foreach (String setting in PrinterConfigInfo.Setting[Category])
            {
                string[] temp = setting.Split(';');
                
                foreach (String item in PrinterConfigInfo.Item[temp[0]])
                {
                    string[] temp2 = item.Split(';');
                    if (String.Compare(temp[2], temp2[0], true) == 0)
                    {
                        temp[2] = "";
                    }

                    if (String.Compare(temp[3], temp2[0], true) == 0)
                    {
                        temp[3] = "";
                    }
                }

                if (String.Compare(temp[2], "", true) != 0)
                {
                    ErrorMessage = ErrorMessage + "- " + temp[0] + ", value=" + temp[2] + " is not defined in the item tag (Category:" + Category + ")";
                    ErrorMessage += "\r\n";
                }

                if (String.Compare(temp[3], "", true) != 0)
                {
                    ErrorMessage = ErrorMessage + "- " + temp[0] + ", default=" + temp[3] + " is not defined in the item tag (Category:" + Category + ")";
                    ErrorMessage += "\r\n";
                }
            }

            return ErrorMessage;
        }

        /// <summary>
        /// Shows the no-printer message as a side effect, so callers only need to return when it is
        /// true.
        /// </summary>
        private bool IsNoPrinterSelected()
        {
            ZALDEFENInterface zaldefenInterface = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();

            if (PrinterList.Count == 0)
            {
                MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops at the first unknown printer, showing one message for it.
        /// </summary>
        private bool IsUnknownPrinterDetected()
        {
            ZALDEFENInterface zaldefenInterface = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();
            foreach (var PrinterInfo in PrinterList)
            {
                if (PrinterInfo.Type == PrinterType.UnknownPrinter)
                {
                    MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the translation table. The embedded resource is saved to the shared temp path,
        /// checked for existence, reparsed with XDocument and parsed into mTranslate, then the temp
        /// file is deleted. LoadPrinterParameters uses the same temp path, so the two must not run
        /// at the same time. If the file is missing or unreadable, a message is shown and
        /// mTranslate stays unset.
        /// </summary>
        private void ReadTranslateXml()
        {
            string path = $"{PrinterConfigurationInformation.BaseXmlLink}PrinterConfig_Translate.xml";
            Assembly Asy = Assembly.GetExecutingAssembly();

            XmlDocument doc = new XmlDocument();
            doc.Load(Asy.GetManifestResourceStream(path));
            doc.Save(PrinterConfigurationInformation.TempXml);

            if (!ZALDEFENFile.IsExist(PrinterConfigurationInformation.TempXml))
            {
                MessageBox.Show("No Translate File", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            XDocument xdoc;
            try
            {
                xdoc = XDocument.Load(PrinterConfigurationInformation.TempXml);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            mTranslate = ZALDEFENCommon.ParseTranslateXML(xdoc.Element("Translate"));
            File.Delete(PrinterConfigurationInformation.TempXml);
        }

        /// <summary>
        /// Software is the default page, so NONE shows only the Software category, as SOFTWARE
        /// does.
        /// </summary>
        private bool IsPageContentAllowed(String category)
        {
            // A page value not handled below lets every category through.
            if ((mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.NONE)
                || (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.SOFTWARE))
            {
                if (category.CompareTo("Software") != 0)
                {
                    return false;
                }
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.HARDWARE)
            {
                if (category.CompareTo("Hardware") != 0)
                {
                    return false;
                }
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.RS232C)
            {
                if (category.CompareTo("RS232C") != 0)
                {
                    return false;
                }
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.ETHERNET)
            {
                if (category.CompareTo("Ethernet") != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads every setting from each selected printer whose model matches the combo box,
        /// storing the reply as both current and new. Afterwards no row counts as modified, and
        /// ComposeSettingCommand reproduces the printer's state; IsSettingSame relies on this to
        /// verify a send. Returns false on an init failure, an unanswered query or any exception.
        /// </summary>
        private bool StoreDataFromPrinter()
        {
            ZALDEFENInterface ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            int status = 0;
            // Counts the rows written into temp for the current category. temp holds at most 50; a
            // category with more settings makes the index throw into the Transfer Failed catch.
            int flagColumn = 0;

            // array instead of list, better performance
            string[] temp = new string[50];

            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    // Only printers of the model shown in the combo box are read.
                    if (mPrinterConfigInfo.GetPrinterModel(PrinterInfo).CompareTo(ComboboxPrinter.Text) != 0)
                    {
                        continue;
                    }

                    Thread.Sleep(100);

                    status = PrinterInfo.InitAsXXXX(ZaldefenIf);
                    if (status != 0)
                    {
                        ZaldefenIf.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    foreach (String category in mPrinterConfigInfo.Category)
                    {
                        flagColumn = 0;

                        foreach (string setting in mPrinterConfigInfo.Setting[category])
                        {
                            mSplitTemp = setting.Split(';');

                            // The query is getCmd plus the two-digit address. With a four-digit
                            // getCmd, the six hex digits parse into the three bytes sent.
                            string sendcommand = mBaseGetCommand;
                            sendcommand += mSplitTemp[1];

                            byte command0 = byte.Parse(sendcommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                            byte command1 = byte.Parse(sendcommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                            byte command2 = byte.Parse(sendcommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                            byte[] dataArray = new byte[1];
                            byte[] sendCommand = { command0, command1, command2 };

                            // SerialAll uses one Transfer call. Other transfer types open the port
                            // and resend the query until a reply arrives, with at most five sends;
                            // reaching a fifth send counts as a receive failure.
                            if (mPrinterConfigInfo.GetTransferType(PrinterInfo) == TransferType.SerialAll)
                            {
                                status = ZaldefenIf.Transfer(mPrinterConfigInfo.GetTransferType(PrinterInfo), sendCommand, 3, ref dataArray, 200);
                            }
                            else
                            {
                                ZaldefenIf.OpenPort(200);
                                int SendCounter = 0;
                                do
                                {
                                    ZaldefenIf.SendPort(sendCommand, 3, 300);
                                    SendCounter++;
                                } while (ZaldefenIf.ReceivePort(ref dataArray, 300) < 0 && SendCounter < 5);
                                if (SendCounter > 4)
                                {
                                    status = ResponseReceiveError;
                                }
                                ZaldefenIf.ClosePort();
                            }

                            if (status == ResponseReceiveError)
                            {
                                ZaldefenIf.Fini();
                                return false;
                            }

                            // The reply is stored as lowercase hex in both current and new; a
                            // one-byte reply of 0x0A gives "0a".
                            mSplitTemp[2] = ByteArrayToString(dataArray);
                            mSplitTemp[4] = ByteArrayToString(dataArray);

                            temp[flagColumn] = string.Join(";", mSplitTemp);
                            flagColumn++;
                        }

                        // The category's list is replaced only after all its settings were read,
                        // because changing a list while foreach walks it throws.
                        mPrinterConfigInfo.Setting[category].Clear();
                        for (int i = 0; i < flagColumn; i++)
                        {
                            mPrinterConfigInfo.Setting[category].Add(temp[i]);
                        }
                    }
                    // disconnect
                    ZaldefenIf.Fini();
                }
                catch
                {
                    MessageBox.Show($"Transfer Failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    ZaldefenIf.Fini();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that the printer holds the command that was sent. It rebuilds the rows, reading
        /// the printer only if the counter is still 1, then reads all settings via
        /// StoreDataFromPrinter and compares the recomposed command with ModifiedSetting, ignoring
        /// case. On USB it retries while they differ: iRetryTime runs from 0 to 6, giving at most
        /// seven reads with one-second pauses. Other interfaces get one read. PrinterList[0] needs
        /// at least one selected printer.
        /// </summary>
        private bool IsSettingSame(string ModifiedSetting)
        {
            UpdateParameterList(true);
            int iRetryTime = 0;
            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();

            string ReceivedData;
            while (true)
            {
                if (!StoreDataFromPrinter())
                {
                    return false;
                }

                ReceivedData = ComposeSettingCommand();

                // if reach limit or not USB, then break
                if (string.Compare(ModifiedSetting, ReceivedData, true) == 0 || iRetryTime > 5 || PrinterList[0].Interface != PrinterInterface.USB)
                {
                    break;
                }
            
                iRetryTime++;
                Thread.Sleep(1000);
            }

            if (string.Compare(ModifiedSetting, ReceivedData, true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends raw bytes to each selected printer of the combo box model, opening and closing the
        /// interface around every send with a send timeout value of 20000. It stops with false at
        /// the first failed init or exception. It returns false with a message when no selected
        /// printer has that model.
        /// </summary>
        private bool SendData(ref byte[] Command, int CommandLength)
        {
            bool PrinterNotConnected = true;
            ZALDEFENInterface zaldefenInterface = mBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();
            foreach (var PrinterInfo in PrinterList)
            {
                try
                {
                    if (mPrinterConfigInfo.GetPrinterModel(PrinterInfo).CompareTo(ComboboxPrinter.Text) != 0)
                    {
                        continue;
                    }

                    PrinterNotConnected = false;

                    int status = 0;
                    status = PrinterInfo.InitAsXXXX(zaldefenInterface);

                    if (status != 0)
                    {
                        zaldefenInterface.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    zaldefenInterface.OpenPort(200);
                    zaldefenInterface.SendPort(Command, (uint)CommandLength, 20000);
                    zaldefenInterface.ClosePort();
                    zaldefenInterface.Fini();
                }
                catch
                {
                    if(PrinterList.Count > 0)
                    {
                        MessageBox.Show($"Transfer Failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    zaldefenInterface.Fini();
                    return false;
                }
            }

            if (PrinterNotConnected)
            {
                MessageBox.Show("Printer model is not match", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the settings, across all categories rather than just the visible page, whose new
        /// value differs from the current one, ignoring case. SendSetting adds this count to the
        /// progress steps.
        /// </summary>
        private int GetTotalModifiedItem()
        {
            int ModifiedItem = 0;

            foreach (String category in mPrinterConfigInfo.Category)
            {
                foreach (String setting in mPrinterConfigInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');
                    if (String.Compare(mSplitTemp[2], mSplitTemp[4], true) != 0)
                    {
                        ModifiedItem += 1;
                    }
                }
            }

            return ModifiedItem;
        }

        /// <summary>
        /// Sends the composed command and verifies it. The hex string is parsed two digits at a
        /// time, so "2101FF" becomes 0x21 0x01 0xFF; this needs an even length, which holds while
        /// setCmd has an even number of digits. After a successful send, a background task advances
        /// the progress bar through 20 plus the modified-item count. The UI thread then checks the
        /// result, sends pending logo commands and the deferred 1DFF, and restores the controls.
        /// </summary>
        private void SendSetting()
        {
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.LockCommunicationMode(true);

            string ModifiedSetting = "";

            // compose sent data
            ModifiedSetting = ComposeSettingCommand();
            int flagSend = 0;
            byte[] sendCommands = new byte[ModifiedSetting.Length / 2];

            for (int i = 0; i < ModifiedSetting.Length; i = i + 2)
            {
                sendCommands[flagSend] = byte.Parse(ModifiedSetting.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                flagSend = flagSend + 1;
            }

            int totalModifiedItem = 0;
            // Imported values are stored as both current and new, so the loaded count stands in
            // for the modified count.
            if(mIsImportedXmlFile)
            {
                totalModifiedItem = mTotalSettingLoaded;
                mIsImportedXmlFile = false;
            }
            else
            {
                totalModifiedItem = GetTotalModifiedItem();
            }

            // If the send fails, nothing else changes: no control was disabled yet, so only the
            // lock is released.
            if (SendData(ref sendCommands, flagSend))
            {
                // disable list
                StkPnlListView.IsEnabled = false;

                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;

                ConfigProgressBarText.Text = "Please wait while the printer is configuring ...";
                SetProgressBarVisibility(true);

                Task.Factory.StartNew(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ConfigProgressBar.Minimum = 0;
                        // Three modified items, for example, give 23 steps.
                        ConfigProgressBar.Maximum = 20 + totalModifiedItem;
                        ConfigProgressBar.Value = 0;
                    });

                    // Read once here and used for the interface checks below; index 0 requires at
                    // least one selected printer.
                    List<PrinterInformation> tempPrinterList = mBaseWindow.GetSelectedPrinterList();

                    // The appended 1DFF reboots the Ethernet printer, so this waits, at most one
                    // second per progress step, until ping fails (the printer goes down) before
                    // counting steps. It is skipped when logo changes defer the reboot.
                    if (tempPrinterList[0].Interface == PrinterInterface.Ethernet && !mLimitation.IsSetTopOrBottomLogoEnableChanged)
                    {
                        Thread.Sleep(5000);
                        CommonFunction.WaitWhilePingAnswered(tempPrinterList[0].EthernetInterface.EthernetInformation.IPAddress, 20 + totalModifiedItem);
                    }

                    // Each step waits according to the interface. Ethernet waits 100 ms while the
                    // printer answers ping and 1100 ms while it does not, USB waits 700 ms, Serial
                    // 350 plus 300 ms, and any other interface 350 ms. With 23 steps on USB this
                    // comes to about 16 seconds.
                    for (int i = 0; i < 20 + totalModifiedItem; i++)
                    {
                        // printer specific setting, need to check printer availability whether it is online or not
                        if (tempPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            if (!CommonFunction.PingHost(tempPrinterList[0].EthernetInterface.EthernetInformation.IPAddress))
                            {
                                Thread.Sleep(1100);
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                        else if (tempPrinterList[0].Interface == PrinterInterface.USB)
                        {
                            Thread.Sleep(700);
                        }
                        else
                        {
                            Thread.Sleep(350);
                        }

                        if (tempPrinterList[0].Interface == PrinterInterface.Serial)
                        {
                            Thread.Sleep(300);
                        }


                        this.Dispatcher.Invoke(() =>
                        {
                            ConfigProgressBar.Value += 1;
                        });

                        // for latest ethernet module F/W, there is a special function "ping" which printer will behavior like reboot when execute setting
                        // detail behavior is power off about 200ms, power on and initialize about 1200ms
                        // theoretially, application will get "TRUE" when check target is alive via ping actions,
                        // but latest ethernet module F/W will reboot when execute setting bacause delay about 200ms to check WPP2 status when executing ping.
                        // In order to avoid problem like connection lost or hang in setting, using non-preemptive method yet

                        // for option setting
                        if (CommonFunction.NeedWaitDhcpConnection)
                        {
                            if (!CommonFunction.PingHost(tempPrinterList[0].EthernetInterface.EthernetInformation.IPAddress))
                            {
                                // target printer IP address maybe will be changed when DHCP option on
                                // use delay instead of non-preemptive method
                                Thread.Sleep(1000);
                            }
                        }
                    };

                    // execute after thread
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Back on the UI thread. With no counted printer, or an unknown one, the
                        // send is reported unsuccessful and the controls are restored without
                        // reading back.
                        if (GetTotalConnectedPrinter() == 0)
                        {
                            MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                            // list and context menu enable
                            StkPnlListView.IsEnabled = true;
                            ContextMenuAction.IsEnabled = true;
                            BackButton.IsEnabled = true;


                            // unlock communication
                            mBaseWindow.LockCommunicationMode(false);

                            SetProgressBarVisibility(false);
                            return;
                        }
                        else
                        {
                            if (IsUnknownPrinterDetected())
                            {
                                MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                                // list and context menu enable
                                StkPnlListView.IsEnabled = true;
                                ContextMenuAction.IsEnabled = true;
                                BackButton.IsEnabled = true;


                                // unlock communication
                                mBaseWindow.LockCommunicationMode(false);

                                SetProgressBarVisibility(false);
                                return;
                            }
                        }

                        // Exactly one printer: verify by reading back. More than one goes to the
                        // per-printer loop further down.
                        if (GetTotalConnectedPrinter() == 1)
                        {
                            List<PrinterInformation> selectedPrinter = mBaseWindow.GetSelectedPrinterList();

                            if (selectedPrinter[0].Interface == PrinterInterface.Ethernet)
                            {
                                // An Ethernet printer is authenticated with the password kept by
                                // the main menu before it is read back.
                                CommonFunction.TcpAuthentication(mBaseWindow, MainMenuUserControl.gEthernetPassword);
                            }

                            // Logo commands are sent only after the main settings are confirmed,
                            // 11 bytes for the top logo and 10 for the bottom. Each success sets
                            // IsSetTopOrBottomLogoEnableChanged and records the logo fingerprint,
                            // so the row no longer shows as modified.
                            if (IsSettingSame(ModifiedSetting))
                            {
                                if (mSetTopLogoCommand != null)
                                {
                                    if (!SendData(ref mSetTopLogoCommand, 11))
                                    {
                                        MessageBox.Show("Set Top Logo Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        mLimitation.IsSetTopOrBottomLogoEnableChanged = false;
                                    }
                                    else
                                    {
                                        mLimitation.IsSetTopOrBottomLogoEnableChanged = true;
                                        mLimitation.TopLogoSetting = GetTopLogoSetting();
                                    }
                                    mSetTopLogoCommand = null;
                                }
                                if (mSetBottomLogoCommand != null)
                                {
                                    if (!SendData(ref mSetBottomLogoCommand, 10))
                                    {
                                        MessageBox.Show("Set Bottom Logo Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        mLimitation.IsSetTopOrBottomLogoEnableChanged = false;

                                    }
                                    else
                                    {
                                        mLimitation.IsSetTopOrBottomLogoEnableChanged = true;
                                        mLimitation.BottomLogoSetting = GetBottomLogoSetting();
                                    }
                                    mSetBottomLogoCommand = null;
                                }

                                bool TopOrBottomLogoOpSuccess = true;
                                // Whenever a logo changed, either in StoreModifiedSetting or
                                // through a successful logo send above, the 1D FF pair is sent
                                // after the logo commands. ComposeSettingCommand omits it from the
                                // main command when the flag is already set at compose time. A
                                // seven-second wait on the UI thread follows.
                                if (mLimitation.IsSetTopOrBottomLogoEnableChanged)
                                {
                                    byte[] rebootCommands = { 0x1D, 0xFF };
                                    if (!SendData(ref rebootCommands, 2))
                                    {
                                        MessageBox.Show("Set Top Logo Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                    mLimitation.IsSetTopOrBottomLogoEnableChanged = false;
                                    Thread.Sleep(7000);

                                    // if connected device ETHERNET, check printer availability via repeat sending ping
                                    if (tempPrinterList[0].Interface == PrinterInterface.Ethernet)
                                    {
                                        // Allows up to two failed pings. The loop stops after the
                                        // second failure, which marks the operation unsuccessful;
                                        // an answer on either try passes.
                                        int pingCount = 0;
                                        while (!CommonFunction.PingHost(tempPrinterList[0].EthernetInterface.EthernetInformation.IPAddress))
                                        {
                                            pingCount++;
                                            if (pingCount == 2)
                                            {
                                                break;
                                            }
                                        }

                                        if (pingCount == 2)
                                        {
                                            TopOrBottomLogoOpSuccess = false;
                                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                    }
                                }

                                // Success drops the import latch, so later reads refresh both the
                                // current and the new values.
                                if (TopOrBottomLogoOpSuccess)
                                {
                                    MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                    mCommonFunction.ImportXmlLatch = false;
                                }

                                ScrollViewerList.ScrollToTop();
                                ComboboxPrinter.IsEnabled = false;
                            }
                            else
                            {
                                // Read-back mismatch: StoreDataFromPrinter already put the
                                // printer's values into fields 2 and 4. For each setting whose
                                // address followed by its read value is absent from the sent text,
                                // field 4 gets the two digits after the first occurrence of the
                                // address there. The row then shows the sent value as a pending
                                // change. Example: sent ...2101..., read 00; "2100" is absent, so
                                // field 4 becomes 01.
                                MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);

                                foreach (String category in mPrinterConfigInfo.Category)
                                {
                                    int flagColumn = 0;
                                    string stringModifiedSetting = "";
                                    string[] tempStore = new string[200];
                                    foreach (string setting in mPrinterConfigInfo.Setting[category])
                                    {
                                        mSplitTemp = setting.Split(';');

                                        stringModifiedSetting = mSplitTemp[1] + mSplitTemp[2];

                                        if (!ModifiedSetting.Contains(stringModifiedSetting))
                                        {
                                            stringModifiedSetting = ModifiedSetting.Substring(ModifiedSetting.IndexOf(mSplitTemp[1]) + 2, 2);
                                            mSplitTemp[4] = stringModifiedSetting;
                                        }

                                        tempStore[flagColumn] = string.Join(";", mSplitTemp);
                                        flagColumn++;
                                    }

                                    mPrinterConfigInfo.Setting[category].Clear();
                                    for (int i = 0; i < flagColumn; i++)
                                    {
                                        mPrinterConfigInfo.Setting[category].Add(tempStore[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Several printers. Each printer of the combo box model gets up to
                            // three init attempts, with 500 ms before each and 3 s after a
                            // failure. Every setting is then read with Transfer, and the
                            // recomposed command is compared with the sent one. The first mismatch
                            // or exception ends the loop as unsuccessful. An init failure marks
                            // the run unsuccessful but still goes on to the comparison.
                            int flagColumn = 0;
                            bool IsConfigSuccessully = true;
                            string[] tempStore = new string[50];
                            // Recomposed from the current rows, which still hold the values that
                            // were sent.
                            ModifiedSetting = ComposeSettingCommand();

                            ZALDEFENInterface ZaldefenIf = mBaseWindow.ZALDEFENInterface;

                            int status = 0;
                            int PortFindingCounter = 0;
                            bool NoError = false;

                            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
                            {
                                try
                                {
                                    if (mPrinterConfigInfo.GetPrinterModel(PrinterInfo).CompareTo(ComboboxPrinter.Text) != 0)
                                    {
                                        continue;
                                    }

                                    Thread.Sleep(100);

                                    PortFindingCounter = 0;
                                    NoError = false;
                                    do
                                    {
                                        Thread.Sleep(500);
                                        status = PrinterInfo.InitAsXXXX(ZaldefenIf);
                                        if (status != 0)
                                        {
                                            ZaldefenIf.Fini();
                                            PortFindingCounter++;
                                            Thread.Sleep(3000);
                                        }
                                        else
                                        {
                                            NoError = true;
                                            break;
                                        }
                                    } while (PortFindingCounter < 3);

                                    if (!NoError)
                                    {
                                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsConfigSuccessully = false;
                                    }
                                    else
                                    {
                                        foreach (String category in mPrinterConfigInfo.Category)
                                        {
                                            flagColumn = 0;

                                            foreach (string setting in mPrinterConfigInfo.Setting[category])
                                            {
                                                mSplitTemp = setting.Split(';');

                                                string sendcommand = mBaseGetCommand;
                                                sendcommand += mSplitTemp[1];

                                                byte command0 = byte.Parse(sendcommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                                                byte command1 = byte.Parse(sendcommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                                                byte command2 = byte.Parse(sendcommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                                                byte[] dataArray = new byte[1];
                                                byte[] sendCommand = { command0, command1, command2 };

                                                // polling need to use the transfer because the command will be sent when receiving the polling command
                                                status = ZaldefenIf.Transfer(mPrinterConfigInfo.GetTransferType(PrinterInfo), sendCommand, 3, ref dataArray, 200);

                                                mSplitTemp[2] = ByteArrayToString(dataArray);
                                                mSplitTemp[4] = ByteArrayToString(dataArray);

                                                tempStore[flagColumn] = string.Join(";", mSplitTemp);
                                                flagColumn++;
                                            }

                                            mPrinterConfigInfo.Setting[category].Clear();
                                            for (int i = 0; i < flagColumn; i++)
                                            {
                                                mPrinterConfigInfo.Setting[category].Add(tempStore[i]);
                                            }
                                        }
                                        ZaldefenIf.Fini();
                                    }

                                    string getModifiedSetting = ComposeSettingCommand();
                                    if (String.Compare(ModifiedSetting, getModifiedSetting, true) != 0)
                                    {
                                        MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsConfigSuccessully = false;
                                        break;
                                    }

                                    Thread.Sleep(100);
                                }
                                catch
                                {
                                    MessageBox.Show($"Transfer Failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    ZaldefenIf.Fini();
                                    IsConfigSuccessully = false;
                                    break;
                                }
                            }

                            if (IsConfigSuccessully)
                            {
                                MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                ScrollViewerList.ScrollToTop();
                            }
                        }

                        // Rebuilds the rows; the printer is read only if the counter is 1 at this
                        // point.
                        UpdateParameterList(true);

                        // list and context menu enable
                        StkPnlListView.IsEnabled = true;
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;



                        // unlock communication
                        mBaseWindow.LockCommunicationMode(false);

                        SetProgressBarVisibility(false);
                    }));
                });

            }
            else
            {
                // unlock communication
                mBaseWindow.LockCommunicationMode(false);
            }
        }

        /// <summary>
        /// Reads all settings of one printer, initialising the interface before each query and
        /// calling Fini after it. A successful reply replaces the current field, and also the new
        /// field unless ImportXmlLatch is set, which keeps imported or default values pending.
        /// Refused queries are collected by name and leave the setting untouched; other negative
        /// statuses leave it untouched without a message. Returns false and shows a message when
        /// anything went wrong.
        /// </summary>
        private bool GetPrinterData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            String sendcommand = "";
            String Message = "";

            int status = 0;
            int flagColumn = 0;
            // Up to 100 rows per category fit in this buffer.
            string[] temp = new string[100];
            bool IsFatalError = false;
            
            foreach (String category in mPrinterConfigInfo.Category)
            {
                flagColumn = 0;
                foreach (string setting in mPrinterConfigInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');

                    sendcommand = mBaseGetCommand;
                    sendcommand += mSplitTemp[1];

                    // An init failure returns false at once, before the counter reset below.
                    // Categories already processed keep their rebuilt rows.
                    status = PrinterInfo.InitAsXXXX(ZaldefenIf);
                    if (status != 0)
                    {
                        ZaldefenIf.Fini();
                        return false;
                    }

                    byte command0 = byte.Parse(sendcommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    byte command1 = byte.Parse(sendcommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte command2 = byte.Parse(sendcommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    byte[] dataArray = new byte[1];
                    byte[] sendCommand = { command0, command1, command2 };

                    try
                    {
                        // After a receive timeout the remaining settings are not queried, and
                        // they keep the values they had, as does a setting whose read failed.
                        if (!IsFatalError)
                        {
                            if (mPrinterConfigInfo.GetTransferType(PrinterInfo) == TransferType.SerialAll)
                            {
                                status = ZaldefenIf.Transfer(mPrinterConfigInfo.GetTransferType(PrinterInfo), sendCommand, 3, ref dataArray, 200);
                            }
                            else
                            {
                                ZaldefenIf.OpenPort(200);
                                int SendCounter = 0;
                                do
                                {
                                    ZaldefenIf.SendPort(sendCommand, 3, 300);
                                    SendCounter++;
                                } while (ZaldefenIf.ReceivePort(ref dataArray, 300) < 0 && SendCounter < 5);
                                if (SendCounter > 4)
                                {
                                    status = ResponseReceiveError;
                                }
                                ZaldefenIf.ClosePort();
                            }
                            AddTransferDelay(PrinterInfo);
                        }
                        if (status == ResponseError)
                        {
                            Message = Message + "- " + mSplitTemp[0];
                            Message += "\r\n";
                        }
                        else if (status == ResponseReceiveError)
                        {
                            Message = "Transfer failed";
                            Message += "\r\n";
                            IsFatalError = true;
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Transfer failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        ZaldefenIf.Fini();
                        return false;
                    }
                    finally
                    {
                        ZaldefenIf.Fini();
                    }

                    if (!IsFatalError && status >= 0)
                    {
                        mSplitTemp[2] = ByteArrayToString(dataArray);
                        if (!mCommonFunction.ImportXmlLatch)
                        {
                            mSplitTemp[4] = ByteArrayToString(dataArray);
                        }
                    }

                    // Every setting is written back, changed or not, so the category keeps all its
                    // rows in their order.
                    temp[flagColumn] = string.Join(";", mSplitTemp);
                    flagColumn++;
                }
                mPrinterConfigInfo.Setting[category].Clear();
                for (int i = 0; i < flagColumn; i++)
                {
                    mPrinterConfigInfo.Setting[category].Add(temp[i]);
                }
            }

            // do not remove it
            // if remove, changed setting will be reset to action printer setting
            mTotalSelectedPrinter = 0;

            // After a fatal error, Message holds only "Transfer failed". Otherwise it lists the
            // refused settings under a heading.
            if (String.Compare(Message, "", true) != 0)
            {
                if (!IsFatalError)
                {
                    Message = "Application can't get below setting item:\r\n" + Message;
                }
                MessageBox.Show(Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lowercase hex, two digits per byte: {0x01, 0xAB} gives "01ab", and an empty array gives
        /// "".
        /// </summary>
        private string ByteArrayToString(byte[] DataArray)
        {
            StringBuilder TempString = new StringBuilder(DataArray.Length * 2);
            foreach (byte b in DataArray)
                TempString.AppendFormat("{0:x2}", b);

            return TempString.ToString();
        }

        /// <summary>
        /// Builds the whole setting command as hex text: setCmd, then the address and new value of
        /// every setting of every category in list order, then FF, then 1DFF unless a logo enable
        /// change is pending. Settings 21=01 and 70=00 give setCmd + "2101" + "7000" + "FF" +
        /// "1DFF", uppercased. It covers every setting, modified or not, and serves sending,
        /// verification, file export and the modification snapshot.
        /// </summary>
        private String ComposeSettingCommand()
        {
            String ModifiedSetting;

            // compose sent data
            ModifiedSetting = mBaseSetCommand;

            foreach (String category in mPrinterConfigInfo.Category)
            {
                foreach (string setting in mPrinterConfigInfo.Setting[category])
                {
                    mSplitTemp = setting.Split(';');
                    ModifiedSetting += mSplitTemp[1];
                    ModifiedSetting += mSplitTemp[4];
                }
            }
            ModifiedSetting += "FF";
            if (!mLimitation.IsSetTopOrBottomLogoEnableChanged)
            {
                ModifiedSetting += "1DFF";
            }

            return ModifiedSetting.ToUpper();
        }

        /// <summary>
        /// Maps the page to its category key, treating NONE as Software. StoreModifiedSetting uses
        /// the result as the Setting key, so an unmapped page gives "" and that lookup fails.
        /// </summary>
        private string GetCategoryPage()
        {
            if ((mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.NONE)
                || (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.SOFTWARE))
            {
                return "Software";
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.HARDWARE)
            {
                return "Hardware";
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.RS232C)
            {
                return "RS232C";
            }
            else if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.ETHERNET)
            {
                return "Ethernet";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the rows for the current page, optionally after reading the printer. Only
        /// categories that IsPageContentAllowed lets through are shown, one per known page, so a
        /// row's index equals the setting's position in that category's list;
        /// GeneralSettingUserControl_SettingClicked depends on this. Along the way it updates
        /// mIsModified, the font size lock and the logo checks in mLimitation, and it enables the
        /// menu items once any row exists.
        /// </summary>
        private void UpdateParameterList(bool IsNeedGetPrinterData)
        {
            GeneralSettingUserControl GeneralSettingUC;
            int SettingIndex = 0;
            bool IsPrinterSettingModified = false;
            bool IsEnable = true;

            StkPnlListView.Children.Clear();

            if (IsNeedGetPrinterData)
            {
                ZALDEFENInterface ZaldefenIf = mBaseWindow.ZALDEFENInterface;
                List<PrinterInformation> PrinterList = mBaseWindow.GetSelectedPrinterList();

                // The printer is read only when exactly one printer is selected and it is not
                // unknown.
                if (mTotalSelectedPrinter == 1 && !IsUnknownPrinterDetected())
                {
                    mBaseWindow.LockCommunicationMode(true);

                    foreach (var PrinterInfo in PrinterList)
                    {
                        GetPrinterData(PrinterInfo, ZaldefenIf);
                    }

                    mBaseWindow.LockCommunicationMode(false);

                    CommonFunction.IsNeedTakeCareDhcpModeInRebootCase(mBaseWindow);
                }
            }

            // Reset before the scan, so mIsModified reflects only the rows built in this call.
            mIsModified = false;
            IsPrinterSettingModified = false;

            foreach (String category in mPrinterConfigInfo.Category)
            {
                if (IsPageContentAllowed(category))
                {
                    String settingName = "";
                    String settingType = "";
                    String settingValueCur = "";
					String settingValueNew = "";

                    foreach (string setting in mPrinterConfigInfo.Setting[category])
                    {
                        mSplitTemp = setting.Split(';');

                        settingName = mSplitTemp[0];
                        settingType = mSplitTemp[1];
                        settingValueCur = mSplitTemp[2];
                        settingValueNew = mSplitTemp[4];

                        // Font size rule: a current value of 01 locks font size changes and a new
                        // value of 00 unlocks them. When both hold, the unlock wins because it is
                        // applied second.
                        if (string.Compare(settingName.ToLower(), "fontsize", true) == 0)
                        {
                            if (string.Compare(settingValueCur, "01", true) == 0)
                            {
                                mLimitation.IsFontSizeAllowedToChange = false;
                            }

                            if (string.Compare(settingValueNew, "00", true) == 0)
                            {
                                mLimitation.IsFontSizeAllowedToChange = true;
                            }
                        }

                        // A modified row displays its new value, because settingValueCur is
                        // replaced before the item lookup.
                        if (String.Compare(settingValueCur, settingValueNew, true) == 0)
                        {
                            IsPrinterSettingModified = false;
                        }
                        else
                        {
                            mIsModified = true;
                            IsPrinterSettingModified = true;
                            settingValueCur = settingValueNew;
                        }

                        // Label used when no item matches, for example a value the definition file
                        // does not list.
                        string settingSubitem = gUndefinedSetting;

                        // Items are "value;label". A match moves to the next element and takes it
                        // as the label, so value 01 in "01;On" shows On.
                        foreach (String item in mPrinterConfigInfo.Item[settingName])
                        {
                            mSplitTemp = item.Split(';');
                            for (int i = 0; i < mSplitTemp.Length; i++)
                            {
                                if (String.Compare(mSplitTemp[i], settingValueCur, true) == 0)
                                {
                                    i++;
                                    settingSubitem = mSplitTemp[i];
                                    break;
                                }
                            }
                        }

                        // A8 and A9 are the top and bottom logo settings; their displayed value
                        // feeds the logo enable checks.
                        if (String.Compare(settingType, "A8",true) == 0)
                        {
                            mLimitation.CheckEnableTopLogo(settingValueCur);
                        }
                        else if (String.Compare(settingType, "A9", true) == 0)
                        {
                            mLimitation.CheckEnableBottomLogo(settingValueCur);
                        }

                        // The limitation's answer for this address becomes the row's enabled flag.
                        IsEnable = mLimitation.IsNextWindowAllowed(settingType);
                        // Enabled top logo rows with both keys set show the keys in their label.
                        // The "importedXml" marker set by the import is replaced by the current
                        // fingerprint, and the row counts as unchanged. After that, any difference
                        // between the fingerprint and the recorded one marks the row as modified.
                        if (String.Compare(settingType, "A8", true) == 0 && !mLimitation.IsTopLogoDisabled && String.Compare(mTopLogoKeyCode1, "", true) != 0 && String.Compare(mTopLogoKeyCode2, "", true) != 0
                            && mTopLogoKeyCode1 != null && mTopLogoKeyCode2 != null)
                        {
                            string tempSettingName = ZALDEFENCommon.Msg(settingName, mTranslate) + " (Key1=" + mTopLogoKeyCode1 + ", Key2=" + mTopLogoKeyCode2 + ")";

                            // check the import xml
                            if (String.Compare("importedXml", mLimitation.TopLogoSetting, false) == 0)
                            {
                                IsPrinterSettingModified = false;
                                mLimitation.TopLogoSetting = GetTopLogoSetting();
                            }
                            // check another acitve top print button
                            else if (String.Compare(GetTopLogoSetting(), mLimitation.TopLogoSetting, false) != 0)
                            {
                                IsPrinterSettingModified = true;
                            }

                            GeneralSettingUC = new GeneralSettingUserControl(SettingIndex.ToString(), tempSettingName, ZALDEFENCommon.Msg(settingSubitem, mTranslate), IsEnable, IsPrinterSettingModified);
                        }
                        else if (String.Compare(settingType, "A9", true) == 0 && !mLimitation.IsBottomLogoDisabled && String.Compare(mBottomLogoKeyCode1, "", true) != 0 && String.Compare(mBottomLogoKeyCode2, "", true) != 0
                            && mBottomLogoKeyCode1 != null && mBottomLogoKeyCode2 != null)
                        {
                            // Same label and fingerprint handling for the bottom logo.
                            string tempSettingName = ZALDEFENCommon.Msg(settingName, mTranslate) + " (Key1=" + mBottomLogoKeyCode1 + ", Key2=" + mBottomLogoKeyCode2 + ")";

                            // check the import xml
                            if (String.Compare("importedXml", mLimitation.BottomLogoSetting, false) == 0)
                            {
                                IsPrinterSettingModified = false;
                                mLimitation.BottomLogoSetting = GetBottomLogoSetting();
                            }
                            // check another acitve bottom print button
                            else if (String.Compare(GetBottomLogoSetting(), mLimitation.BottomLogoSetting, false) != 0)
                            {
                                IsPrinterSettingModified = true;
                            }

                            GeneralSettingUC = new GeneralSettingUserControl(SettingIndex.ToString(), tempSettingName, ZALDEFENCommon.Msg(settingSubitem, mTranslate), IsEnable, IsPrinterSettingModified);
                        }
                        else
                        {
                            GeneralSettingUC = new GeneralSettingUserControl(SettingIndex.ToString(), ZALDEFENCommon.Msg(settingName, mTranslate), ZALDEFENCommon.Msg(settingSubitem, mTranslate), IsEnable, IsPrinterSettingModified);
                        }


                        // The row's index key travels back through the click event to
                        // StoreModifiedSetting.
                        GeneralSettingUC.SettingClicked += GeneralSettingUserControl_SettingClicked;
                        StkPnlListView.Children.Add(GeneralSettingUC);
                        SettingIndex++;
                    }
                }
            }

            // everything will be enable after succesfully loading XML/Printer
            if (StkPnlListView.Children.Count > 0)
            {
                // The Get, Set and default menu items stay disabled until a load produces rows;
                // LoadPrinterParameters disables Set before loading.
                MenuItemGetParameter.IsEnabled = true;
                MenuItemSetParameter.IsEnabled = true;
                MenuSetToDefault.IsEnabled = true;
            }
        }

        /// <summary>
        /// Parses a model definition file into mPrinterConfigInfo, replacing all three collections.
        /// Only categories named Software or Hardware, in any case, are loaded. Each Setting
        /// becomes "name;address;value;default;value;type", with current and new equal, and each
        /// Item becomes "value;name". Missing attributes throw and empty ones are counted; either
        /// way the format message is shown and false returned, and the collections keep whatever
        /// was parsed so far.
        /// </summary>
        private bool ReadXmlFile(String FilePath)
        {
            int ErrorCounter = 0;
            try
            {
                StkPnlListView.Children.Clear();

                XDocument doc;
                try
                {
                    doc = XDocument.Load(FilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                XElement PrinterConfigurationFile = doc.Element("PrinterConfiguration");

                mPrinterConfigInfo.Category.Clear();
                mPrinterConfigInfo.Setting.Clear();
                mPrinterConfigInfo.Item.Clear();

                string categoryName = "";
                string settingName = "";
                string settingAddress = "";
                string settingValue = "";
                string settingDefaultValue = "";
                string settingType = "";

                // During an import, the file's model is recorded and its settings counted for
                // SendSetting's progress bar.
                if (mIsImportedXmlFile)
                {
                    mPrinterModel = PrinterConfigurationFile.Attribute("model").Value.ToString();
                    mTotalSettingLoaded = 0;
                }

                // The base commands are read for every file, imported or not, because every query
                // and send is built from them.
                mBaseGetCommand = PrinterConfigurationFile.Attribute("getCmd").Value.ToString();
                mBaseSetCommand = PrinterConfigurationFile.Attribute("setCmd").Value.ToString();
                
                foreach (XElement categoryPage in PrinterConfigurationFile.Elements("Category"))
                {
                    categoryName = categoryPage.Attribute("name").Value.ToString();
                    if (String.Compare(categoryName, "Software",true) == 0 || String.Compare(categoryName, "Hardware", true) == 0)
                    {
                        if (String.Compare(categoryName, "", true) == 0)
                        {
                            ErrorCounter += 1;
                        }

                        mPrinterConfigInfo.Category.Add(categoryName);
                        mPrinterConfigInfo.Setting.Add(categoryName, new List<string>());

                        foreach (XElement Setting in categoryPage.Elements("Setting"))
                        {
                            if (mIsImportedXmlFile)
                            {
                                mTotalSettingLoaded += 1;
                            }
                            
                            settingName = Setting.Attribute("name").Value.ToString();

                            if (String.Compare(settingName, "", true) == 0)
                            {
                                ErrorCounter += 1;
                            }

                            settingAddress = Setting.Attribute("address").Value.ToString();

                            if (String.Compare(settingAddress, "", true) == 0)
                            {
                                ErrorCounter += 1;
                            }

                            settingValue = Setting.Attribute("value").Value.ToString();

                            if (String.Compare(settingValue, "", true) == 0)
                            {
                                ErrorCounter += 1;
                            }

                            settingDefaultValue = Setting.Attribute("default").Value.ToString();

                            if (String.Compare(settingDefaultValue, "", true) == 0)
                            {
                                ErrorCounter += 1;
                            }

                            settingType = Setting.Attribute("type").Value.ToString();

                            if (String.Compare(settingType, "", true) == 0)
                            {
                                ErrorCounter += 1;
                            }

                            string settingValueCur = settingValue;
                            mPrinterConfigInfo.Setting[categoryName].Add(settingName + ";" + settingAddress + ";" + settingValue + ";" + settingDefaultValue + ";" + settingValueCur + ";" + settingType);
                            // Item is keyed by setting name, so a name repeated in any category
                            // makes this Add throw and the file is rejected.
                            mPrinterConfigInfo.Item.Add(settingName, new List<string>());

                            foreach (XElement item in Setting.Elements("Item"))
                            {
                                string itemValue = item.Attribute("value").Value.ToString();

                                if (String.Compare(itemValue, "", true) == 0)
                                {
                                    ErrorCounter += 1;
                                }

                                string itemName = item.Attribute("name").Value.ToString();

                                if (String.Compare(itemName, "", true) == 0)
                                {
                                    ErrorCounter += 1;
                                }

                                mPrinterConfigInfo.Item[settingName].Add(itemValue + ";" + itemName);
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

            if (ErrorCounter > 0)
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cross-checks the loaded definitions in mPrinterConfigInfo against a second definition
        /// file. The recorded model must be a combo box item and becomes selected, getCmd and
        /// setCmd must match, and each loaded setting's name and address must occur in the file. It
        /// also reports values or defaults missing from the item lists, empty categories, duplicate
        /// addresses, missing items, items without the setting name and duplicate item values. All
        /// problems go into one message; it returns true only when there are none.
        /// </summary>
        private bool ReadEmbeddedXmlAndCompare(string FilePath)
        {
            if (mPrinterConfigInfo.Category.Count == 0)
            {
                MessageBox.Show("Category tag not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            PrinterConfigurationInformation PrinterConfigInfo = new PrinterConfigurationInformation();

            XDocument doc;
            try
            {
                doc = XDocument.Load(FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            String ErrorMessage = "";

            String comparingCategory = "";
            String comparingGetCommand = "";
            String comparingSetCommand = "";
            String comparingSettingName = "";
            String comparingSettingValue = "";
            String comparingItemValue = "";
            String comparingItemName = "";
            String comparingSettingDefaultValue = "";
            String comparingSettingAddress = "";
            String comparingSettingType = "";
            String comparingName = "";
            String comparingAddress = "";
            String comparingCheckedAddress = "";

            XElement PrinterConfigurationFile = doc.Element("PrinterConfiguration");

            PrinterConfigInfo.Category.Clear();
            PrinterConfigInfo.Setting.Clear();
            PrinterConfigInfo.Item.Clear();

            comparingGetCommand = PrinterConfigurationFile.Attribute("getCmd").Value.ToString();
            comparingSetCommand = PrinterConfigurationFile.Attribute("setCmd").Value.ToString();

            bool found = false;
            foreach (var item in ComboboxPrinter.Items)
            {
                if (String.Compare(item.ToString(), mPrinterModel, false) == 0)
                {
                    found = true;
                    ComboboxPrinter.SelectedItem = mPrinterModel;
                    break;
                }
            }

            if (!found)
            {
                ErrorMessage = ErrorMessage + "- Unknown printer model: " + mPrinterModel;
                ErrorMessage += "\r\n";
            }

            if (String.Compare(comparingGetCommand, mBaseGetCommand, true) != 0)
            {
                ErrorMessage += "- Get Command is incorrect";
                ErrorMessage += "\r\n";
            }

            if (String.Compare(comparingSetCommand, mBaseSetCommand, true) != 0)
            {
                ErrorMessage += "- Set Command is incorrect";
                ErrorMessage += "\r\n";
            }

            foreach (XElement categoryPage in PrinterConfigurationFile.Elements("Category"))
            {
                comparingCategory = categoryPage.Attribute("name").Value.ToString();

                PrinterConfigInfo.Category.Add(comparingCategory);
                PrinterConfigInfo.Setting.Add(comparingCategory, new List<string>());

                foreach (XElement Setting in categoryPage.Elements("Setting"))
                {
                    comparingSettingName = Setting.Attribute("name").Value.ToString();
                    comparingSettingAddress = Setting.Attribute("address").Value.ToString();

                    comparingSettingValue = Setting.Attribute("value").Value.ToString();

                    comparingSettingDefaultValue = Setting.Attribute("default").Value.ToString();

                    comparingSettingType = Setting.Attribute("type").Value.ToString();

                    String tempSettingValueCur = comparingSettingValue;
                    PrinterConfigInfo.Setting[comparingCategory].Add(comparingSettingName + ";" + comparingSettingAddress + ";" + comparingSettingValue
                        + ";" + comparingSettingDefaultValue + ";" + tempSettingValueCur + ";" + comparingSettingType);
                    PrinterConfigInfo.Item.Add(comparingSettingName, new List<string>());

                    // Names and addresses from the file are gathered as ";"-terminated lists and
                    // later checked with a case-insensitive Contains, so a name matching part of a
                    // longer file name also passes.
                    comparingName = comparingName + comparingSettingName + ";";
                    comparingAddress = comparingAddress + comparingSettingAddress + ";";

                    foreach (XElement item in Setting.Elements("Item"))
                    {
                        comparingItemValue = item.Attribute("value").Value.ToString();
                        comparingItemName = item.Attribute("name").Value.ToString();

                        PrinterConfigInfo.Item[comparingSettingName].Add(comparingItemValue + ";" + comparingItemName);
                    }

                }
            }

            foreach (String category in mPrinterConfigInfo.Category)
            {
                if (String.Compare(category, "Software", false) == 0)
                {
                    ErrorMessage += CheckValueAndDefaultAttribute(mPrinterConfigInfo, "Software");
                }
                else if (String.Compare(category, "Hardware", false) == 0)
                {
                    ErrorMessage += CheckValueAndDefaultAttribute(mPrinterConfigInfo, "Hardware");
                }
                else if (String.Compare(category, "RS232C", false) == 0)
                {
                    ErrorMessage += CheckValueAndDefaultAttribute(mPrinterConfigInfo, "RS232C");
                }
                else if (String.Compare(category, "Ethernet", false) == 0)
                {
                    ErrorMessage += CheckValueAndDefaultAttribute(mPrinterConfigInfo, "Ethernet");
                }
                else
                {
                    ErrorMessage = ErrorMessage + "- Unknown category tag in Xml file: " + category;
                    ErrorMessage += "\r\n";
                    continue;
                }

                if (mPrinterConfigInfo.Setting[category].Count == 0)
                {
                    ErrorMessage = ErrorMessage + "- Setting tag not found in the " + category + " category tag";
                    ErrorMessage += "\r\n";
                }
                else
                {
                    foreach (string setting in mPrinterConfigInfo.Setting[category])
                    {
                        mSplitTemp = setting.Split(';');
                        comparingSettingName = mSplitTemp[0];
                        comparingSettingAddress = mSplitTemp[1];

                        if (!comparingName.ToLower().Contains(comparingSettingName.ToLower()))
                        {
                            ErrorMessage = ErrorMessage + "- Unknown name attribute in setting tag: " + comparingSettingName;
                            ErrorMessage += "\r\n";
                        }

                        if (!comparingAddress.ToLower().Contains(comparingSettingAddress.ToLower()))
                        {
                            ErrorMessage = ErrorMessage + "- Unknown address attribute in setting tag: " + comparingSettingName;
                            ErrorMessage += "\r\n";
                        }

                        // Duplicate address check: the address is appended, then every copy is
                        // removed. If exactly three characters, one two-digit "xx;" entry, were
                        // removed, the earlier hit was only part of another entry. If more were
                        // removed, the address is a real duplicate: it is reported and all copies
                        // are dropped. Example: "21;70;" plus "21;" gives "21;70;21;"; removing
                        // "21;" leaves "70;", six characters fewer.
                        if (comparingCheckedAddress.Contains(comparingSettingAddress))
                        {
                            comparingCheckedAddress = comparingCheckedAddress + comparingSettingAddress + ";";

                            String tempString = comparingCheckedAddress.Replace(comparingSettingAddress + ";", "");

                            if ((comparingCheckedAddress.Count() - tempString.Count()) != 3)
                            {
                                ErrorMessage = ErrorMessage + "- Duplicate address attribute in XML file: address=" + comparingSettingAddress;
                                ErrorMessage += "\r\n";

                                comparingCheckedAddress = tempString;
                            }
                        }
                        else
                        {
                            comparingCheckedAddress = comparingCheckedAddress + comparingSettingAddress + ";";
                        }

                        if (mPrinterConfigInfo.Item[comparingSettingName].Count == 0)
                        {
                            ErrorMessage = ErrorMessage + "- Item tag(s) not found in the " + comparingSettingName + " setting tag";
                            ErrorMessage += "\r\n";
                        }
                        else
                        {
                            String TempItemValue = "";

                            foreach (String tempItem in mPrinterConfigInfo.Item[comparingSettingName])
                            {
                                mSplitTemp = tempItem.Split(';');
                                if (!tempItem.ToLower().Contains(comparingSettingName.ToLower()))
                                {
                                    ErrorMessage = ErrorMessage + "- Name attribute (name=" + mSplitTemp[1] + ") is incorrect in the item tag (setting name=" + comparingSettingName + ")";
                                    ErrorMessage += "\r\n";
                                }
                                else
                                {
                                    // Item values must be unique per setting; earlier values are
                                    // kept in TempItemValue as "value;" entries.
                                    if (TempItemValue.ToLower().Contains(mSplitTemp[0].ToLower() + ";"))
                                    {
                                        ErrorMessage = ErrorMessage + "- Duplicate value attribute (value=" + mSplitTemp[0] + ") in the item tag (setting name=" + comparingSettingName + ")";
                                        ErrorMessage += "\r\n";
                                    }
                                    TempItemValue = TempItemValue + mSplitTemp[0] + ";";
                                }
                            }
                        }
                    }
                }
            }

            if (String.Compare(ErrorMessage, "", true) == 0)
            {
                return true;
            }

            MessageBox.Show(ErrorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Chooses the embedded definition path from the text after the last ": " in the selected
        /// combo box item; "X: TRST-P1X" selects the CLARA path. The PrinterModel argument is not
        /// read. Unknown text returns "", and a null selection makes ToString throw.
        /// </summary>
        private String GetEmbeddedXmlPath(String PrinterModel)
        {
            String printerModelName = "";

            string[] printerModelPath = ComboboxPrinter.SelectedItem.ToString().Split(new string[] { ": " }, StringSplitOptions.None);

            switch (printerModelPath.Last())
            {
                case ("TRST-AXX"):
                    printerModelName = mPrinterConfigInfo.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.GENT);
                    break;
                case ("TRST-P1X"):
                    printerModelName = mPrinterConfigInfo.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.CLARA);
                    break;
                case ("TRST-P2X"):
                    printerModelName = mPrinterConfigInfo.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.AMY);
                    break;
                case ("LOP-3X"):
                    printerModelName = mPrinterConfigInfo.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.VEGAS);
                    break;
                case ("KOP-3X"):
                    printerModelName = mPrinterConfigInfo.GetEmbeddedXmlPath(PrinterConfigurationInformation.PrinterModel.PONY);
                    break;
                default:
                    break;
            }

            return printerModelName;
        }

        /// <summary>
        /// Reloads the model's definitions. The embedded resource is saved to the shared temp path,
        /// parsed by ReadXmlFile, and the temp file deleted; when the parse succeeds, the rows are
        /// rebuilt with a printer read. An empty path, from an unknown model, leaves the list
        /// empty. Any exception shows a generic message.
        /// </summary>
        private void LoadPrinterParameters()
        {
            StkPnlListView.Children.Clear();

            // enable them when load parameters
            MenuItemSetParameter.IsEnabled = false;

            // read embedded setting file
            string path = GetEmbeddedXmlPath(mPrinterModel);
            if (path.CompareTo("") != 0)
            {
                try
                {
                    Assembly Asy = Assembly.GetExecutingAssembly();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Asy.GetManifestResourceStream(path));
                    doc.Save(PrinterConfigurationInformation.TempXml);

                    bool OkToUse = ReadXmlFile(PrinterConfigurationInformation.TempXml);
                    File.Delete(PrinterConfigurationInformation.TempXml);

                    // With no page chosen yet, the Software image is highlighted, matching the
                    // Software rows that NONE shows.
                    if (mPrinterConfigInfo.CurrentCategorypage == PrinterConfigurationInformation.Categorypage.NONE)
                    {
                        ImgEmulation.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/EmulationSelected.png"));
                    }

                    if (OkToUse)
                    {
                        UpdateParameterList(true);
                        ScrollViewerList.ScrollToTop();
                    }
                }
                catch
                {
                    MessageBox.Show("Fail to load setting file");
                }
            }

        }

        #region Load component
        /// <summary>
        /// Only the CLARA and AMY models are offered, although GetEmbeddedXmlPath also maps three
        /// others.
        /// </summary>
        private void LoadComboBoxPrinterModel()
        {
            // printer emulation
            ComboboxPrinter.Items.Add(mPrinterConfigInfo.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.CLARA));
            ComboboxPrinter.Items.Add(mPrinterConfigInfo.GetPrinterModel(PrinterConfigurationInformation.PrinterModel.AMY));
        }
        #endregion

        /// <summary>
        /// Counts the selected printers and acts on the count. With one known printer, its model is
        /// selected in the combo box, the box is locked and the rows are rebuilt with a printer
        /// read. With several, a message is shown and every printer is deselected. With none,
        /// nothing happens.
        /// </summary>
        private void GetPrinterSetting()
        {
            String tempPrinterModel = "";
            mTotalSelectedPrinter = GetTotalConnectedPrinter(ref tempPrinterModel);

            if (mTotalSelectedPrinter == 1)
            {
                if (IsUnknownPrinterDetected())
                {
                    SetProgressBarVisibility(false);

                    // unlock communication
                    mBaseWindow.LockCommunicationMode(false);

                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;

                    return;
                }

                ComboboxPrinter.SelectedItem = "";
                ComboboxPrinter.SelectedItem = tempPrinterModel;
                ComboboxPrinter.IsEnabled = false;

                UpdateParameterList(true);
            }
            else if (mTotalSelectedPrinter > 1)
            {
                MessageBox.Show("Multiple interfaces selection are detected.\r\nApplication ignore the data from the printer.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
                {
                    mBaseWindow.AllPrinterList[i].IsSelected = false;
                }
                mBaseWindow.UpdatePrinterListSelection();
            }
        }

        /// <summary>
        /// Opens the value dialog for one row and stores the result in field 4 of that setting at
        /// its list position. ItemIndex is the row index, which equals the position in
        /// CategoryPage's list because each page shows one category. Logo rows also open the logo
        /// dialog. Address 70 additionally resets DefaultLPI's pending value and the font size
        /// lock.
        /// </summary>
        private void StoreModifiedSetting(string CategoryPage, Int32 ItemIndex)
        {
            string RetrievedString = mPrinterConfigInfo.Setting[CategoryPage].ElementAt(ItemIndex);
            mSplitTemp = RetrievedString.Split(';');

            string UnModifiedSetting = mSplitTemp[0];
            string Address = mSplitTemp[1];
            // Lowercased to match the lowercased item values offered to the dialog.
            string CurrentSettingValue = mSplitTemp[2].ToLower();
            string DefaultValue = mSplitTemp[3];
            string NewSettingValue = mSplitTemp[4];
            string GroupType = mSplitTemp[5];

            string tempCombineString = "";
            foreach (String setting in mPrinterConfigInfo.Item[UnModifiedSetting])
            {
                string[] temp = setting.Split(';');

                // limitation of max print speed
                if (string.Compare(Address, "AA", true) == 0)
                {
                    // AA choices that the limitation rejects for this model are left out.
                    if (mLimitation.SkipSubList(Address, temp[0].ToLower(), ComboboxPrinter.Text))
                    {
                        continue;
                    }
                }

                // limitation of logo printing printing which EU model does not allow to change font size
                if (string.Compare(Address, "21", true) == 0
                    && !mLimitation.IsFontSizeAllowedToChange
                    && string.Compare(CurrentSettingValue, temp[0], true) != 0)
                {
                    continue;
                }

                // The dialog list alternates label and value lines: items 00;Off and 01;On give
                // "Off\n00\nOn\n01" once the trailing newline is cut. At least one item must pass
                // the filters, because cutting one character from an empty string throws.
                tempCombineString = tempCombineString + temp[1] + "\n" + temp[0].ToLower() + "\n";
            }
            tempCombineString = tempCombineString.Substring(0, tempCombineString.Length - 1);

            Dictionary<String, String> Parameters = new Dictionary<string, string>()
            {
                { "name" , UnModifiedSetting},
                { "index" , Address},
                { "type" , GroupType},
                { "default" , DefaultValue},
                { "subList" , tempCombineString},
            };

            // max print speed must notify to user if machine has limitation
            if (string.Compare(Address, "AA", true) == 0)
            {
                // If the limitation would change the current AA value, the dialog starts with the
                // current value as its new value, discarding any pending one.
                string temp = mLimitation.ManipulateValue(Address, CurrentSettingValue, ComboboxPrinter.Text);
                if (string.Compare(CurrentSettingValue, temp, true) != 0)
                {
                    NewSettingValue = CurrentSettingValue;
                }
            }

            Parameters.Add("current", CurrentSettingValue);
            Parameters.Add("new", NewSettingValue);

            string originalNewSettingValue = Parameters["new"];

            SubListInputWindow SubListWindow = new SubListInputWindow(Parameters, mImageColor, mTranslate)
            {
                Owner = mBaseWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            SubListWindow.ShowDialog();

            Parameters = SubListWindow.Setting;

            // An unchanged choice is ignored, except on logo rows A8 and A9. Those go on to the
            // logo dialog, so key codes and justification can be edited without changing the
            // on/off value.
            string latestNewSetting = Parameters["new"];

            // comparison for new and original setting if they are same
            if (string.Compare(originalNewSettingValue, latestNewSetting, true) == 0 && (string.Compare(Address, "A8", true) != 0 && string.Compare(Address, "A9", true) != 0))
            {
                Parameters = null;
            }

            if (Parameters != null)
            {
                // get parameters
                string resultCurrentSettingValue = Parameters["current"];
                string resultNewSettingValue = Parameters["new"];

                // comparison current and new setting if they are same
                if (String.Compare(resultCurrentSettingValue, resultNewSettingValue, true) != 0)
                {
                    // A real change goes into field 4 and, on logo rows, sets the flag that keeps
                    // 1DFF out of the composed command. Choosing the current value again clears
                    // any pending change.
                    mSplitTemp[4] = resultNewSettingValue;
                    if (String.Compare(Address, "A8", true) == 0)
                    {
                        mLimitation.IsSetTopOrBottomLogoEnableChanged = true;
                    }
                    else if (String.Compare(Address, "A9", true) == 0)
                    {
                        mLimitation.IsSetTopOrBottomLogoEnableChanged = true;
                    }
                }
                else
                {
                    mSplitTemp[4] = resultCurrentSettingValue;
                }

                // open child windows to get last parameters
                if (String.Compare(Address, "A8", true) == 0)
                {
                    // Any earlier pending top logo command is dropped; a new one exists only if
                    // the dialog is confirmed for an enabled logo.
                    mSetTopLogoCommand = null;
                    if (String.Compare(mSplitTemp[4], "01", true) == 0)
                    {
                        mSetLogoPrinting = new SetLogoPrintingWindow(0);
                        
                        if(String.Compare(mTopLogoKeyCode1, "", true) != 0)
                        {
                            mSetLogoPrinting.TxtKey1.Text = mTopLogoKeyCode1;
                        }
                        if (String.Compare(mTopLogoKeyCode2, "", true) != 0)
                        {
                            mSetLogoPrinting.TxtKey2.Text = mTopLogoKeyCode2;
                        }
                        if (String.Compare(mTopLogoJustification, "", true) != 0)
                        {
                            // Justification text 30, 31 and 32 selects the left, center and right
                            // radio buttons.
                            if(String.Compare(mTopLogoJustification, "30", true) == 0)
                            {
                                mSetLogoPrinting.LeftRadio.IsChecked = true;
                            }
                            else if (String.Compare(mTopLogoJustification, "31", true) == 0)
                            {
                                mSetLogoPrinting.CenterRadio.IsChecked = true;
                            }
                            else if (String.Compare(mTopLogoJustification, "32", true) == 0)
                            {
                                mSetLogoPrinting.RightRadio.IsChecked = true;
                            }

                        }
                        if (String.Compare(mTopLogoRemovedLine, "", true) != 0)
                        {
                            mSetLogoPrinting.TxtRemovedLines.Text = mTopLogoRemovedLine;
                        }
                        mSetLogoPrinting.Owner = mBaseWindow;
                        mSetLogoPrinting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (mSetLogoPrinting.ShowDialog() == true)
                        {
                            mTopLogoKeyCode1 = mSetLogoPrinting.TxtKey1.Text;
                            mTopLogoKeyCode2 = mSetLogoPrinting.TxtKey2.Text;
                            mTopLogoJustification = mSetLogoPrinting.JustificationValue;
                            mTopLogoRemovedLine = mSetLogoPrinting.TxtRemovedLines.Text;
                            mSetTopLogoCommand = mSetLogoPrinting.Data;
                        }
                        else
                        {
                            // Cancelling clears the parameters and sets the logo back to 00, off.
                            mTopLogoKeyCode1 = "";
                            mTopLogoKeyCode2 = "";
                            mTopLogoJustification = "";
                            mTopLogoRemovedLine = "";
                            mSplitTemp[4] = "00";
                        }

                    }
                }
                else if (String.Compare(Address, "A9", true) == 0)
                {
                    // Bottom logo: same flow, without a removed-line count.
                    mSetBottomLogoCommand = null;
                    if (String.Compare(mSplitTemp[4], "01", true) == 0)
                    {
                        mSetLogoPrinting = new SetLogoPrintingWindow(1);
                        if (String.Compare(mBottomLogoKeyCode1, "", true) != 0)
                        {
                            mSetLogoPrinting.TxtKey1.Text = mBottomLogoKeyCode1;
                        }
                        if (String.Compare(mBottomLogoKeyCode2, "", true) != 0)
                        {
                            mSetLogoPrinting.TxtKey2.Text = mBottomLogoKeyCode2;
                        }
                        if (String.Compare(mBottomLogoJustification, "", true) != 0)
                        {
                            if (String.Compare(mBottomLogoJustification, "30", true) == 0)
                            {
                                mSetLogoPrinting.LeftRadio.IsChecked = true;
                            }
                            else if (String.Compare(mBottomLogoJustification, "31", true) == 0)
                            {
                                mSetLogoPrinting.CenterRadio.IsChecked = true;
                            }
                            else if (String.Compare(mBottomLogoJustification, "32", true) == 0)
                            {
                                mSetLogoPrinting.RightRadio.IsChecked = true;
                            }

                        }
                        mSetLogoPrinting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (mSetLogoPrinting.ShowDialog() == true)
                        {
                            mBottomLogoKeyCode1 = mSetLogoPrinting.TxtKey1.Text;
                            mBottomLogoKeyCode2 = mSetLogoPrinting.TxtKey2.Text;
                            mBottomLogoJustification = mSetLogoPrinting.JustificationValue;
                            mSetBottomLogoCommand = mSetLogoPrinting.Data;
                        }
                        else
                        {
                            mBottomLogoKeyCode1 = "";
                            mBottomLogoKeyCode2 = "";
                            mBottomLogoJustification = "";
                            mSplitTemp[4] = "00";
                        }
                    }
                }

                // The edited entry replaces the original at the same index, so the command order
                // is unchanged.
                string AfterModifiedSetting = String.Join(";", mSplitTemp);
                mPrinterConfigInfo.Setting[CategoryPage].Remove(RetrievedString);
                mPrinterConfigInfo.Setting[CategoryPage].Insert(Convert.ToInt32(ItemIndex), AfterModifiedSetting);
                
                // For address 70, choosing 00 unlocks font size changes and ends here. Any other
                // value resets DefaultLPI's new value to its current value, keeps its position,
                // and locks font size changes.
                if(String.Compare(Address, "70", true) == 0)
                {
                    if (String.Compare(resultNewSettingValue, "00", true) == 0)
                    {
                        mLimitation.IsFontSizeAllowedToChange = true;
                        return;
                    }
                    else
                    {
                        AfterModifiedSetting = "";
                        ItemIndex = 0; 
                        foreach (String category in mPrinterConfigInfo.Category)
                        {
                            if (String.Compare(category, "software", true) == 0)
                            {
                                foreach (string setting in mPrinterConfigInfo.Setting[category])
                                {
                                    mSplitTemp = setting.Split(';');
                                    if (String.Compare(mSplitTemp[0], "DefaultLPI", true) == 0)
                                    {
                                        mSplitTemp[4] = mSplitTemp[2];
                                        mPrinterConfigInfo.Setting[CategoryPage].Remove(setting);
                                        AfterModifiedSetting = String.Join(";", mSplitTemp);
                                        break;
                                    }
                                    // ItemIndex counts the entries before DefaultLPI and becomes
                                    // its insert position.
                                    ItemIndex++;
                                }

                                if (String.Compare(AfterModifiedSetting, "", true) != 0)
                                {
                                    mPrinterConfigInfo.Setting[CategoryPage].Insert(Convert.ToInt32(ItemIndex), AfterModifiedSetting);
                                    break;
                                }
                            }
                        }
                        mLimitation.IsFontSizeAllowedToChange = false;
                    }
                }
            }
        }

        /// <summary>
        /// Overload for callers that need only the count.
        /// </summary>
        private int GetTotalConnectedPrinter()
        {
            string tempPrinterModel = "";
            return GetTotalConnectedPrinter(ref tempPrinterModel);
        }

        /// <summary>
        /// Counts the selected printers whose model GetPrinterModel can resolve; PrinterModel ends
        /// as the last one resolved. An exception shows a message and stops counting, so the count
        /// covers only the printers before it.
        /// </summary>
        private int GetTotalConnectedPrinter(ref string PrinterModel)
        {
            int TotalSelected = 0;
            PrinterModel = "";

            ZALDEFENInterface ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    PrinterModel = mPrinterConfigInfo.GetPrinterModel(PrinterInfo);
                    TotalSelected += 1;
                }
                catch
                {
                    MessageBox.Show($"Transfer Failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }

            return TotalSelected;
        }

        #region Event Handlers

        /// <summary>
        /// Back button: the page's values are first handed to the main menu for the all-settings
        /// export, then a page with modified rows needs a Yes before it closes.
        /// </summary>
        private void BackImgClicked(Object sender, MouseButtonEventArgs e)
        {
            StoreSettingsForExportAllSettings();

            if (mIsModified)
            {
                if (MessageBox.Show("There is modified printer settings.\r\nDo you want to close this page?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    BackMainPage();
                }
            }
            else
            {
                BackMainPage();
            }
        }

        /// <summary>
        /// A left click opens the image's context menu, placed at the image, which in WPF normally
        /// needs a right click.
        /// </summary>
        private void ContextMenu_MouseUp(Object sender, MouseButtonEventArgs e)
        {

            if (e.ChangedButton == MouseButton.Left)
            {
                ContextMenu ContentMenu = (sender as Image).ContextMenu;
                ContentMenu.PlacementTarget = (sender as Image);
                ContentMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Dispatches by MenuItem name.
        /// </summary>
        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            // Get: the pre-checks show their own messages. On success the controls are disabled
            // and a read is started that asks before overwriting values.
            if ((sender as MenuItem).Name.Equals("MenuItemGetParameter"))
            {
                // get parameter
                if (!GetParamHandling())
                {
                    return;
                }

                // disable category button
                EnableCategoryButton(false);

                // disable list
                StkPnlListView.IsEnabled = false;

                // lock
                mBaseWindow = Application.Current.MainWindow as BaseWindow;
                mBaseWindow.LockCommunicationMode(true);

                // execute thread
                StartGetPrinterDataThread(true);
            }
            else if ((sender as MenuItem).Name.Equals("MenuItemSetParameter"))
            {
                // Pre-check of printer status
                if (IsNoPrinterSelected())
                {
                    return;
                }

                if (IsUnknownPrinterDetected())
                {
                    return;
                }

                // send settings
                SendSetting();
            }
            else if ((sender as MenuItem).Name.Equals("MenuImportFromFile"))
            {
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.Filter = "XML (*.xml)|*.xml";

                if (dialog.ShowDialog() == true)
                {
                    // The latch keeps the imported values as pending new values during later
                    // printer reads.
                    if (ImportSettingXmlFile(dialog.FileName))
                    {
                        mCommonFunction.ImportXmlLatch = true;
                        MessageBox.Show("Settings Imported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportToFile"))
            {
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.Filter = "XML (*.xml)|*.xml";

                if (dialog.ShowDialog() == true)
                {
                    if (ExportSettingsXmlFile(dialog.FileName))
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
                // Binary export: the composed command bytes are written first. The top and bottom
                // logo commands are then appended when that logo is enabled and both keys are set.
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.Filter = "bin (*.bin)|*.bin";

                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        String ModifiedSetting = "";

                        // compose sent data
                        ModifiedSetting = ComposeSettingCommand();
                        int flagSend = 0;
                        byte[] sendCommands = new byte[ModifiedSetting.Length / 2];

                        for (int i = 0; i < ModifiedSetting.Length; i = i + 2)
                        {
                            sendCommands[flagSend] = byte.Parse(ModifiedSetting.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                            flagSend = flagSend + 1;
                        }

                        ZALDEFENFile.WriteBinary(dialog.FileName, sendCommands, false);

                        if (!mLimitation.IsTopLogoDisabled && String.Compare(mTopLogoKeyCode1, "", true) != 0 && String.Compare(mTopLogoKeyCode2, "", true) != 0)
                        {
                            // Top logo command of 11 bytes. pl is 6 because six bytes follow ph:
                            // cn, fn, both keys, justification and removed lines. Key codes and
                            // removed lines are decimal text and the justification is hex text, so
                            // "31" becomes 0x31. Text over 255 or non-numeric throws, and the save
                            // is reported unsuccessful.
                            byte[] sendData =
                            {
                                0x1C, // fs
                                0x28, // (
                                0x45, // E
                                0x06, // pl
                                0x00, // ph
                                0x3E, // cn
                                0x02, // fn
                                byte.Parse(mTopLogoKeyCode1), // key cord1
                                byte.Parse(mTopLogoKeyCode2), // key cord2
                                byte.Parse(mTopLogoJustification, System.Globalization.NumberStyles.HexNumber), // just
                                byte.Parse(mTopLogoRemovedLine) // n1
                            };
                            ZALDEFENFile.WriteBinary(dialog.FileName, sendData, true);
                        }
                        if (!mLimitation.IsBottomLogoDisabled && String.Compare(mBottomLogoKeyCode1, "", true) != 0 && String.Compare(mBottomLogoKeyCode2, "", true) != 0)
                        {
                            // Bottom logo command of 10 bytes: pl is 5 for the five bytes after
                            // ph, with no removed-line byte.
                            byte[] sendData =
                            {
                                0x1C, // fs
                                0x28, // (
                                0x45, // E
                                0x05, // pl
                                0x00, // ph
                                0x3F, // cn
                                0x02, // fn
                                byte.Parse(mBottomLogoKeyCode1), // key cord1
                                byte.Parse(mBottomLogoKeyCode2), // key cord2
                                byte.Parse(mBottomLogoJustification, System.Globalization.NumberStyles.HexNumber) //just
                            };
                            ZALDEFENFile.WriteBinary(dialog.FileName, sendData, true);
                        }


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
                // The text export writes the same bytes as "0x.." pairs. Logo bytes go through
                // BitConverter, whose dashes are stripped so ConvertStringHexToString can pair the
                // digits.
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.Filter = "txt (*.txt)|*.txt";

                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        String ModifiedSetting = "";

                        // compose sent data
                        ModifiedSetting = ComposeSettingCommand();

                        ZALDEFENFile.WriteString(dialog.FileName, ConvertStringHexToString(ModifiedSetting), false);

                        if (!mLimitation.IsTopLogoDisabled && String.Compare(mTopLogoKeyCode1, "", true) != 0 && String.Compare(mTopLogoKeyCode2, "", true) != 0)
                        {
                            byte[] sendData =
                            {
                                0x1C, // fs
                                0x28, // (
                                0x45, // E
                                0x06, // pl
                                0x00, // ph
                                0x3E, // cn
                                0x02, // fn
                                byte.Parse(mTopLogoKeyCode1), // key cord1
                                byte.Parse(mTopLogoKeyCode2), // key cord2
                                byte.Parse(mTopLogoJustification, System.Globalization.NumberStyles.HexNumber), // just
                                byte.Parse(mTopLogoRemovedLine) // n1
                            };
                            string tempString = "";
                            tempString = BitConverter.ToString(sendData);
                            tempString = tempString.Replace("-", "");
                            ZALDEFENFile.WriteString(dialog.FileName, ConvertStringHexToString(tempString), true);
                        }
                        if (!mLimitation.IsBottomLogoDisabled && String.Compare(mBottomLogoKeyCode1, "", true) != 0 && String.Compare(mBottomLogoKeyCode2, "", true) != 0)
                        {
                            byte[] sendData =
                            {
                                0x1C, // fs
                                0x28, // (
                                0x45, // E
                                0x05, // pl
                                0x00, // ph
                                0x3F, // cn
                                0x02, // fn
                                byte.Parse(mBottomLogoKeyCode1), // key cord1
                                byte.Parse(mBottomLogoKeyCode2), // key cord2
                                byte.Parse(mBottomLogoJustification, System.Globalization.NumberStyles.HexNumber) //just
                            };
                            string tempString = "";
                            tempString = BitConverter.ToString(sendData);
                            tempString = tempString.Replace("-", "");
                            ZALDEFENFile.WriteString(dialog.FileName, ConvertStringHexToString(tempString), true);
                        }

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
                // Set to default: the new value becomes the default for every setting, except
                // address 21 while font size changes are locked, which keeps its current value.
                if (!CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch))
                {
                    return;
                }

                foreach (String category in mPrinterConfigInfo.Category)
                {
                    int flagColumn = 0;
                    string[] tempStore = new string[50];
                    foreach (string setting in mPrinterConfigInfo.Setting[category])
                    {
                        mSplitTemp = setting.Split(';');

                        if (string.Compare(mSplitTemp[1], "21", true) == 0)
                        {
                            // EU model does not allow to change font size (font size = normal) via application
                            if (!mLimitation.IsFontSizeAllowedToChange)
                            {
                                mSplitTemp[4] = mSplitTemp[2];
                            }
                            else
                            {
                                mSplitTemp[4] = mSplitTemp[3];
                            }
                        }
                        else
                        {
                            mSplitTemp[4] = mSplitTemp[3];
                        }
                        tempStore[flagColumn] = string.Join(";", mSplitTemp);
                        flagColumn++;
                    }

                    mPrinterConfigInfo.Setting[category].Clear();
                    for(int i = 0; i < flagColumn; i++)
                        mPrinterConfigInfo.Setting[category].Add(tempStore[i]);
                }

                // Rebuilt with a printer read allowed, which happens only if the counter is still
                // 1; the main menu's indicator is then raised.
                UpdateParameterList(true);

                MainMenuUserControl.SetModificationIndicator(0);
            }
            else if ((sender as MenuItem).Name.Equals("MenuTestPrint"))
            {
                // Test print: after the checks, the test file's bytes, then the ASCII printing
                // information, then a three-byte 1D 56 00 command are sent. The pauses between
                // sends follow the interface of the first printer in the whole list, not the
                // selected one. The result counts as done when any of the sends succeeded.
                if (IsNoPrinterSelected() || IsUnknownPrinterDetected() || !CommonFunction.ConnectionChecking(mBaseWindow))
                {
                    return;
                }

                byte[] testPrintData = null;
                bool testPrintSuccessful = false;

                if (mCommonFunction.GetTestPrintData(ref testPrintData, mCommonFunction.GetTestPrintFile(mBaseWindow)))
                {
                    if (!CommonFunction.ConnectionChecking(mBaseWindow))
                    {
                        return;
                    }

                    if (SendData(ref testPrintData, testPrintData.Length))
                    {
                        testPrintSuccessful = true;
                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        else if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Serial)
                        {
                            System.Threading.Thread.Sleep(300);
                        }
                    }

                    // print tester page
                    byte[] sendData = Encoding.ASCII.GetBytes(mCommonFunction.GetPrintingInformation());

                    if (SendData(ref sendData, sendData.Length))
                    {
                        testPrintSuccessful = true;
                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        else if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Serial)
                        {
                            System.Threading.Thread.Sleep(300);
                        }
                    }

                    // The information buffer is reused for the three-byte command, so it must hold
                    // at least three bytes; only the first three are sent.
                    sendData[0] = 0x1D;
                    sendData[1] = 0x56;
                    sendData[2] = 0x00;

                    // cut page
                    if (SendData(ref sendData, 3))
                    {
                        testPrintSuccessful = true;
                        if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                }

                if (testPrintSuccessful)
                {
                    MessageBox.Show("Test Print Done", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Test Print Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// While an import is under way, the import calls LoadPrinterParameters itself, so the
        /// selection change does not reload.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mIsImportedXmlFile)
            {
                LoadPrinterParameters();
            }
        }

        /// <summary>
        /// ItemKey is the row index set in UpdateParameterList. After the edit the rows are
        /// rebuilt, reading the printer only if the counter is still 1, so edits normally survive.
        /// </summary>
        private void GeneralSettingUserControl_SettingClicked(ClickSettingArgs e)
        {
            StoreModifiedSetting(GetCategoryPage(), Convert.ToInt32(e.ItemKey));
            UpdateParameterList(true);
        }
        #endregion

        /// <summary>
        /// category page button controller
        /// </summary>
        private void DefaultButtonImage()
        {
            // Resets the page to NONE and both images to their unselected look;
            // SetImageForActiveButton then highlights one of them.
            mPrinterConfigInfo.CurrentCategorypage = PrinterConfigurationInformation.Categorypage.NONE;
            ImgEmulation.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Emulation.png"));
            ImgHardware.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/Hardware.png"));
        }

        /// <summary>
        /// Selects the page for the Software or Hardware button and highlights only that image. It
        /// does not unhighlight the other, so DefaultButtonImage must run first. Any other button
        /// changes nothing.
        /// </summary>
        private void SetImageForActiveButton(Button ButtonParam)
        {
            if (ButtonParam == ButtonSoftware)
            {
                mPrinterConfigInfo.CurrentCategorypage = PrinterConfigurationInformation.Categorypage.SOFTWARE;
                ImgEmulation.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/EmulationSelected.png"));
            }
            else if (ButtonParam == ButtonHardware)
            {
                mPrinterConfigInfo.CurrentCategorypage = PrinterConfigurationInformation.Categorypage.HARDWARE;
                ImgHardware.Source = new BitmapImage(new Uri("pack://application:,,,/Pictures/HardwareSelected.png"));
            }
        }

        /// <summary>
        /// Switches the page: reset, activate the clicked button, then rebuild rows from the stored
        /// values without a printer read, so pending edits on other pages are kept.
        /// </summary>
        private void CategoryButton_Click(object sender, RoutedEventArgs e)
        {
            Button Button = (Button)sender;

            DefaultButtonImage();
            SetImageForActiveButton(Button);

            ScrollViewerList.ScrollToTop();

            UpdateParameterList(false);
        }
    }
}
