/*
 * Provides a WPF page that reads a printer's Ethernet settings, lets the user edit them row by
 * row, and writes them back as one hex-encoded set command. The setting definitions come from an
 * embedded XML resource picked by printer model. Each setting is held in mLanSetupInfo as a
 * semicolon-joined record of name, address, current value, default, new value and type, and every
 * read, edit, import, reset and send rewrites those records. ComposeSettingCommand turns the
 * records into the command string, which also serves to detect changes and to verify a send by
 * reading the printer back. Long printer traffic runs on a worker thread or task and returns to
 * the UI through the Dispatcher, with the main window's communication mode locked while it runs.
 */
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using EvveNex;
using ValviRia;
using SoldaTix.EcoSetting;

namespace SoldaTix.LanSetup
{
    public partial class LanSetupUserControl : UserControl
    {
        /// <summary>
        /// Display text for a list-type setting whose current value matches none of its items; it
        /// goes through the translation table like every other displayed value.
        /// </summary>
        private static string gUndefinedSetting { get; } = "Unknown";
        /// <summary>
        /// The only category kept from the embedded definition and from imported files; ReadXmlFile
        /// and UpdateParameterList compare it ignoring case, while ImportSettingXmlFile compares it
        /// case-sensitively.
        /// </summary>
        private static string gCategory = "Ethernet";

        /// <summary>
        /// Holds the category names, the per-category setting records
        /// "name;address;current;default;new;type", the item lists and the property strings for the
        /// selected model; nearly every method reads or rebuilds it.
        /// </summary>
        readonly LanSetupInfo mLanSetupInfo = new LanSetupInfo();
        /// <summary>
        /// Accent colour handed to the sub-list and text input popups.
        /// </summary>
        readonly SolidColorBrush mImageColor = new SolidColorBrush(Color.FromRgb(93, 190, 211));
        BaseWindow mBaseWindow;
        /// <summary>
        /// Set once an imported file has filled the records; while it is true ReadEmbeddedXmlFile
        /// returns at once instead of reloading the definition over the imported values.
        /// </summary>
        private bool mIsImportedXmlFile { get; set; }
        private Dictionary<string, string> mTranslate { get; set; }
        /// <summary>
        /// Filled by ComposeSettingCommand with DHCP, TCP, UDP and static IP values; it is cleared
        /// at the start of each composition and read by SendSetting after the command has gone out.
        /// </summary>
        private Dictionary<string, string> StoredParameter { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Snapshot, taken before sending, of the new value of every setting whose address is
        /// longer than two characters, keyed by address, so a failed verification can restore the
        /// sent values.
        /// </summary>
        private Dictionary<string, string> StoredParameterBeforeSet { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Hex prefixes taken from the definition's setCmd and getCmd attributes; the get prefix
        /// must be four hex characters, because a two-character address is appended to it and the
        /// result is parsed as exactly three bytes.
        /// </summary>
        private string mBaseSetCommand { get; set; }
        private string mBaseGetCommand { get; set; }
        /// <summary>
        /// Scratch array shared by most methods for the split record; any call that splits another
        /// record replaces it, so fields are copied out or joined back before such a call.
        /// </summary>
        private string[] mSplitTemp;
        /// <summary>
        /// Set by UpdateParameterList when any row's new value differs from its current value;
        /// BackMainPage uses it to decide whether to keep the temporary settings file.
        /// </summary>
        private bool mIsModified { get; set; }
        CommonFunction mCommonFunction = new CommonFunction();
        Limitation mLimitation = new Limitation();
        /// <summary>
        /// Tracks the current and new DHCP state plus the DHCP, current static and new static IP
        /// addresses, which SendSetting pings in turn to find the printer again after an Ethernet
        /// reconfiguration.
        /// </summary>
        EthernetInterfaceState mEthernetInterfaceState = new EthernetInterfaceState();
        /// <summary>
        /// Together with mPassword, lets ComposeSettingCommand remember a non-empty value for the
        /// E8 set address and reuse it once in a later composition where that value is empty.
        /// </summary>
        bool mIsPasswordBoxEmpty = true;
        string mPassword = "";

        #region Initialization

        /// <summary>
        /// Builds the page: loads translations, fills the model list, reads the selected printer,
        /// then applies either a pending import-all file or a saved temporary file before starting
        /// a background read. The command composed at the end is kept in
        /// PrinterSettings.InitialSetting as the baseline BackMainPage compares against.
        /// </summary>
        public LanSetupUserControl()
        {
            // Busy cursor for the synchronous loading below; it is reset before the constructor
            // returns.
            Mouse.OverrideCursor = Cursors.AppStarting;

            InitializeComponent();
            // No DHCP address is known until GetPrinterData sees an Ethernet printer with DHCP on.
            mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS = false;
            mEthernetInterfaceState.DHCP_IP_ADDRESS = "0.0.0.0";
            ReadTranslateXml();

            mBaseWindow = (BaseWindow)Application.Current.MainWindow;
            SetProgressBarVisibility(false);
            LoadComboBoxPrinterModel();
            ComboboxPrinter.SelectedItem = MainMenuUserControl.gPrinterModel;
            LoadOnePrinterData();
            // The import-all file is applied only while sub-app index 2 is still unmarked; the
            // else branch marks it, so later visits skip this path.
            if (MainMenuUserControl.gIsImportedAllSettings == true
                    && MainMenuUserControl.gCategoryList.Contains("Ethernet;") == true
                    && MainMenuUserControl.gSubAppModified[2] == false)
            {
                // The latch is set before importing so the read that follows updates only current
                // values and keeps the imported values as new values.
                mCommonFunction.ImportXmlLatch = true;
                ImportSettingXmlFile(MainMenuUserControl.gImportedAllSettingsPath);
                CheckTemporarySettingFile();
                StkPnlListView.IsEnabled = false;
                mBaseWindow = (BaseWindow)Application.Current.MainWindow;
                mBaseWindow.LockCommunicationMode(true);
                // false skips the overwrite confirmation, since the imported values are meant to
                // be kept.
                StartGetPrinterDataThread(false);
            }
            else
            {
                CheckTemporarySettingFile();
                // IsNoPrinterSelected shows its own message box when nothing is selected; the read
                // starts only for a selected printer of known type.
                if (IsNoPrinterSelected() == false && CommonFunction.IsUnknownPrinterDetected(mBaseWindow, ShowMessage:false) == false)
                {
                    StartGetPrinterDataThread(false);
                }
                MainMenuUserControl.gSubAppModified[2] = true;
            }

            // Removed again in BackMainPage; without that a closed page would keep reacting to
            // printer selection.
            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;
            Mouse.OverrideCursor = null;
            Thread.Sleep(1000);
            // Baseline for change detection: BackMainPage compares a fresh composition with this
            // string, ignoring case.
            PrinterSettings.InitialSetting = ComposeSettingCommand();
        }

        /// <summary>
        /// Reacts to a click in the main window's printer list by making that printer the only
        /// selected one and, when exactly one is selected, rereading it after the authentication,
        /// unknown-type and imported-model checks.
        /// </summary>
        private void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            // The model box stays locked while imported values are pending, so they cannot be
            // paired with another model.
            if(mCommonFunction.ImportXmlLatch == false)
            {
                ComboboxPrinter.IsEnabled = true;
            }

            // Deselection events are ignored; only a newly selected printer leads to a read.
            if(mBaseWindow.AllPrinterList[Index].IsSelected == false) { return; }
            // Clears every selection and reselects the clicked printer, so at most one printer
            // stays selected.
            for (int x = 0; x < mBaseWindow.AllPrinterList.Count; x++)
            {
                mBaseWindow.AllPrinterList[x].IsSelected = false;
            }
            mBaseWindow.AllPrinterList[Index].IsSelected = true;
            mBaseWindow.UpdatePrinterListSelection();
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            var SelectPrinterList = mBaseWindow.GetSelectedPrinterList();

            if (SelectPrinterList.Count() == 1)
            {
                // Without passed authentication the page is closed instead of read.
                if (MainMenuUserControl.gIsPassAuthentication == false)
                {
                    BackMainPage();
                    return;
                }
                // These stay locked until GetParameter or one of the early exits below releases
                // them.
                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;
                mBaseWindow.LockCommunicationMode(true);
                foreach (PrinterInformation PrinterInfo in SelectPrinterList)
                {
                    if (PrinterInfo.Type == PrinterType.UnknownPrinter)
                    {
                        MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        mBaseWindow.LockCommunicationMode(false);
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        return;
                    }

                    // An imported file is tied to its model; a mismatch with the newly selected
                    // printer closes the page rather than mixing values.
                    if (mIsImportedXmlFile == true)
                    {
                        if (mCommonFunction.IsImportedXmlPrinterModelPrinterModelSameWithSelectedPrinter(mBaseWindow, ComboboxPrinter.Text) == false)
                        {
                            MessageBox.Show("Different printer model between XML and selected printer", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            BackMainPage();
                            return;
                        }
                        else
                        {
                            // The imported flag survives only while the latch still protects the
                            // imported values; once it is cleared the next ReadEmbeddedXmlFile may
                            // reload the definition.
                            if (mCommonFunction.ImportXmlLatch == true)
                            {
                                mIsImportedXmlFile = true;
                            }
                            else
                            {
                                mIsImportedXmlFile = false;
                            }
                        }
                    }
                }
                // true asks before pending new values are overwritten with the printer's.
                StartGetPrinterDataThread(true);
            }
        }
        #endregion

        #region Common method

        /// <summary>
        /// Offers to restore settings left in the temporary file by an earlier visit; declining
        /// deletes the file so it is not offered again.
        /// </summary>
        private void CheckTemporarySettingFile()
        {
            if (AppConfig.LoadPrevSettingsConfirmation(AppConfig.TempLanSettingXml) == true)
            {
                ImportSettingXmlFile(AppConfig.TempLanSettingXml);
                // Set after the import, so reads that follow keep the restored values as new
                // values.
                mCommonFunction.ImportXmlLatch = true;
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempLanSettingXml);
            }
        }

        /// <summary>
        /// Writes the current records as XML, then wraps them: the written PrinterConfiguration
        /// element is appended under the Application root of the embedded ConfigurationCLI.xml
        /// template, whose model attribute is set, and the result is saved over the same file. That
        /// gives the Application/PrinterConfiguration layout ImportSettingXmlFile reads. Returns
        /// false if either the write or the wrapping throws.
        /// </summary>
        private bool ExportSettingsXmlFile(string FileName)
        {
            try
            {
                XmlTextWriter XmlTextWriter = new XmlTextWriter(FileName, null);
                XmlTextWriter.Formatting = Formatting.Indented;
                XmlTextWriter.Indentation = 4;
                XmlTextWriter.WriteStartDocument();
                XmlTextWriter.WriteStartElement("PrinterConfiguration");

                // Model attribute on the root; ImportSettingXmlFile puts it back into the model
                // box.
                XmlTextWriter.WriteStartAttribute("model");
                XmlTextWriter.WriteValue(ComboboxPrinter.Text);

                foreach (string Category in mLanSetupInfo.Category)
                {
                    XmlTextWriter.WriteStartElement("Category");
                    XmlTextWriter.WriteStartAttribute("name");
                    XmlTextWriter.WriteValue(Category);
                    // Only field 0 (name) and field 4 (new value) of each record are written, as
                    // the name and value attributes.
                    foreach (string Setting in mLanSetupInfo.Setting[Category])
                    {
                        mSplitTemp = Setting.Split(';');
                        // Records at E7E4 are left out when their new value is empty, and records
                        // at 00E8 are always left out.
                        if ((string.Compare(mSplitTemp[1], "E7E4", true) == 0)
                                && (string.Compare(mSplitTemp[4], "", true) == 0))
                        {
                            continue;
                        }
                        else if (string.Compare(mSplitTemp[1], "00E8", true) == 0)
                        {
                            continue;
                        }

                        XmlTextWriter.WriteStartElement("Setting");
                        XmlTextWriter.WriteStartAttribute("name");
                        XmlTextWriter.WriteValue(mSplitTemp[0]);

                        XmlTextWriter.WriteStartAttribute("value");
                        XmlTextWriter.WriteValue(mSplitTemp[4]);
                        XmlTextWriter.WriteEndElement();
                    }
                    XmlTextWriter.WriteEndElement();
                }
                XmlTextWriter.WriteEndDocument();
                // The writer is closed before the file is loaded again below, which needs the
                // finished file.
                XmlTextWriter.Close();
                try
                {
                    var informationStream = Application.GetResourceStream(new Uri(@"/Resource/ConfigurationCLI.xml",
                    UriKind.RelativeOrAbsolute))
                        .Stream;
                    var xdoc = new XDocument();
                    xdoc = XDocument.Load(informationStream);
                    var root = xdoc.Element("Application");
                    root.Attribute("model").Value = ComboboxPrinter.Text;
                    var xdocCommand = new XDocument();
                    // Rereads the file just written so its root element can be placed under the
                    // template's Application element.
                    var xdocInfo = XDocument.Load(FileName);
                    var xCommand = xdocInfo.Element("PrinterConfiguration");
                    root.Add(xCommand);
                    // Overwrites the plain file with the wrapped document.
                    xdoc.Save(FileName);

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
        /// Starts the background read. With allowToOverwriteData true and a printer selected,
        /// CommonFunction.OverwriteSettingValuesInformation is consulted first, and a false result
        /// abandons the read and unlocks the controls.
        /// </summary>
        private void StartGetPrinterDataThread(bool allowToOverwriteData)
        {
            if (CommonFunction.IsNoPrinterSelected(mBaseWindow, ShowMessage:false) == false)
            {
                // The latch is passed by reference, so this call may change it before the read
                // decides whether to keep new values.
                if (allowToOverwriteData == true && CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch) == false)
                {
                    SetProgressBarVisibility(false);
                    mBaseWindow.LockCommunicationMode(false);
                    StkPnlListView.IsEnabled = true;
                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    return;
                }
            }

            // With no printer selected the thread still starts; GetParameter then reports the
            // missing printer and restores the UI.
            LanProgressBarText.Text = "Getting printer data ...";
            SetProgressBarVisibility(true);
            // GetParameter only waits and hands the work back to the UI thread, which lets the
            // progress bar shown here render first.
            Thread threadGetData = new Thread(GetParameter);
            threadGetData.Start();
            return;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the last ComposeSettingCommand stored nothing under
        /// ParamName.
        /// </summary>
        private string GetStoredParameter(string ParamName)
        {
            return StoredParameter[ParamName];
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, so each key can be stored only once per
        /// composition.
        /// </summary>
        private void StoreParameter(string ParamName, string Value)
        {
            StoredParameter.Add(ParamName, Value);
        }

        /// <summary>
        /// Publishes this page's values for the main menu's export-all: records model and visit,
        /// makes sure an Ethernet list exists in the shared settings, and fills it with "name;new
        /// value" pairs for every record.
        /// </summary>
        private void StoreSettingsForExportAllSettings()
        {
            MainMenuUserControl.SetSubAppPrinterModel(MainMenuUserControl.SubApp.SUB_LAN_SETUP, ComboboxPrinter.Text);
            MainMenuUserControl.SetSubAppVisit(MainMenuUserControl.SubApp.SUB_LAN_SETUP, true);
            foreach (string keyCategory in mLanSetupInfo.Category)
            {
                // An existing Ethernet list is emptied; when the key is missing the indexer throws
                // and the catch creates the category and its list.
                if (string.Compare(keyCategory, "Ethernet", true) == 0)
                {
                    try
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Setting[keyCategory].Clear();
                    }
                    catch
                    {
                        MainMenuUserControl.gImportedPrinterSettings.Category.Add(keyCategory);
                        MainMenuUserControl.gImportedPrinterSettings.Setting.Add(keyCategory, new List<string>());
                    }
                }
                else
                {
                    // Any other category is added outright, which throws if it is already present.
                    MainMenuUserControl.gImportedPrinterSettings.Category.Add(keyCategory);
                    MainMenuUserControl.gImportedPrinterSettings.Setting.Add(keyCategory, new List<string>());
                }
            }
            // Item lists are cleared; from here the shared settings carry only name and value
            // pairs.
            MainMenuUserControl.gImportedPrinterSettings.Item.Clear();
            foreach (string Category in mLanSetupInfo.Category)
            {
                foreach (string Setting in mLanSetupInfo.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    // Field 0 and field 4 only, e.g. "Mode;9A;00;02;01;0" is published as
                    // "Mode;01".
                    MainMenuUserControl.gImportedPrinterSettings.Setting[Category].Add(mSplitTemp[0] + ";" + mSplitTemp[4]);
                }
            }
        }

        /// <summary>
        /// Loads a settings file and merges it into the embedded definition of the file's model.
        /// Only Ethernet settings are taken, each is matched to a definition record by name, and
        /// the imported value becomes both the current and the new value. Definition records
        /// without a match in the file are dropped. Returns false and closes the page on any load
        /// or format error, including a file without an Ethernet category.
        /// </summary>
        private bool ImportSettingXmlFile(string filePath)
        {
            var vSettInfo = new EcoSettingInformation();
            string sModelKey = "";
            try
            {
                StkPnlListView.Children.Clear();
                XDocument XDoc;
                try
                {
                    // A load failure shows the parser message and leaves the page.
                    XDoc = XDocument.Load(filePath);
                }
                catch (Exception Exc)
                {
                    MessageBox.Show(Exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }
                // Expects the wrapped layout written by ExportSettingsXmlFile: an Application root
                // with PrinterConfiguration inside.
                var XElem = XDoc.Element("Application").Element("PrinterConfiguration");
                vSettInfo.Category.Clear();
                vSettInfo.Setting.Clear();
                vSettInfo.Item.Clear();
                string sCategoryKey = "";
                string sSettingKey = "";
                string sValueKey = "";
                sModelKey = XElem.Attribute("model").Value.ToString();

                foreach (XElement category in XElem.Elements("Category"))
                {
                    sCategoryKey = category.Attribute("name").Value.ToString();
                    // Case-sensitive here, unlike the other category checks.
                    if (string.Compare(sCategoryKey, gCategory, false) == 0)
                    {
                        vSettInfo.Category.Add(sCategoryKey);
                        vSettInfo.Setting.Add(sCategoryKey, new List<string>());
                        foreach (XElement setting in category.Elements("Setting"))
                        {
                            sSettingKey = setting.Attribute("name").Value.ToString();
                            sValueKey = setting.Attribute("value").Value.ToString();
                            // Kept as "name;value" for the matching below.
                            vSettInfo.Setting[sCategoryKey].Add(sSettingKey + ";" + sValueKey);
                        }
                    }
                }

                // The file's model decides which embedded definition is loaded next.
                ComboboxPrinter.Text = sModelKey;
                // Cleared so ReadEmbeddedXmlFile does not return early and really reloads the
                // definition.
                mIsImportedXmlFile = false;
                ReadEmbeddedXmlFile();
                string sTempImportedSetting = "";
                bool IsValidXmlSetting = false;
                string[] sTempKey;
                // Throws KeyNotFoundException when the file had no Ethernet category, which the
                // outer catch reports as a format error.
                foreach (string SourceSetting in vSettInfo.Setting[gCategory])
                {
                    sTempKey = SourceSetting.Split(';');
                    foreach (string Category in mLanSetupInfo.Category)
                    {
                        if (string.Compare(LanSetupUserControl.gCategory, Category) == 0)
                        {
                            foreach (string DestSetting in mLanSetupInfo.Setting[Category])
                            {
                                // Matching is by substring, so the first record containing the
                                // name followed by a semicolon is taken. Example: imported
                                // "Mode;01" turns "Mode;9A;00;02;00;0" into "Mode;9A;01;02;01;0",
                                // so the row is shown unmodified with the imported value.
                                if (DestSetting.Contains(sTempKey[0] + ";"))
                                {
                                    IsValidXmlSetting = true;
                                    mSplitTemp = DestSetting.Split(';');
                                    mSplitTemp[4] = sTempKey[1];
                                    mSplitTemp[2] = sTempKey[1];
                                    // Records are collected as one '*'-separated string and split
                                    // again below; empty pieces, such as the one after the final
                                    // '*', are skipped.
                                    sTempImportedSetting += string.Join(";", mSplitTemp) + "*";
                                    break;
                                }
                            }
                        }
                    }
                }
                // The definition's list is replaced by the merged records only, so unmatched
                // definition records disappear from the page.
                mLanSetupInfo.Setting[gCategory].Clear();
                mSplitTemp = sTempImportedSetting.Split('*');
                foreach (string FetchedSetting in mSplitTemp)
                {
                    if (FetchedSetting == "") { continue; }
                    mLanSetupInfo.Setting[gCategory].Add(FetchedSetting);
                }
                UpdateParameterList();
                // The model stays fixed while imported values are on screen.
                ComboboxPrinter.IsEnabled = false;
                // Set before the validity check, so ReadEmbeddedXmlFile does not overwrite the
                // merged records even on the error path.
                mIsImportedXmlFile = true;
                // No imported name matched any definition record.
                if (IsValidXmlSetting == false)
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    BackMainPage();
                    return false;
                }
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
        /// Leaves the page: flags the LAN sub-app in the main menu when the composed command
        /// differs from the baseline, keeps unsent edits in the temporary file for the next visit
        /// or deletes that file, then unhooks the printer list event and closes the control.
        /// </summary>
        private void BackMainPage()
        {
            if(string.Compare(PrinterSettings.InitialSetting,ComposeSettingCommand(), true) != 0)
            {
                MainMenuUserControl.SetModificationIndicator(2);
            }
            // mIsModified reflects the last UpdateParameterList, that is whether any row's new
            // value differs from its current one.
            if (mIsModified == true)
            {
                ExportSettingsXmlFile(AppConfig.TempLanSettingXml);
            }
            else
            {
                AppConfig.DeleteFile(AppConfig.TempLanSettingXml);
            }
            mBaseWindow.OnPrinterListSelectionChanged -= ParentWindow_OnPrinterListSelectionChanged;
            mBaseWindow = (BaseWindow)Application.Current.MainWindow;
            mBaseWindow.CloseUserControl(this);
        }

        /// <summary>
        /// Sends the first Index bytes of ByteCmd over an opened port and collects the reply in
        /// 20-byte chunks until ReceivePort returns zero or less, appending each chunk to Received
        /// at the running offset. Returns false only when no chunk arrived at all. Received must be
        /// large enough for the whole reply, or Array.Copy throws.
        /// </summary>
        private bool TransferSerialData(ZALDEFENInterface ZaldefenIf, ref byte[] ByteCmd, uint Index, ref byte[] Received)
        {
            bool IsNoResponse = false;
            var Total = 0;
            var Length = 0;
            var Buff = new byte[20];
            ZaldefenIf.OpenPort(200);
            ZaldefenIf.SendPort(ByteCmd, Index, 200);
            IsNoResponse = true;
            while (true)
            {
                Length = ZaldefenIf.ReceivePort(ref Buff, 200);
                if (Length <= 0) { break; }
                IsNoResponse = false;
                Array.Copy(Buff, 0, Received, Total, Length);
                Total += Length;
                // The chunk buffer is zeroed before the next receive.
                Array.Clear(Buff, 0, Buff.Length);
            }
            ZaldefenIf.ClosePort();
            if (IsNoResponse == true)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts records whose current and new values differ, ignoring case; SendSetting adds this
        /// to 30 to size its wait loop and progress bar, e.g. three changed settings give 33 steps.
        /// </summary>
        private int GetTotalModifiedItem()
        {
            int TotalModifiedItem = 0;
            foreach (string Category in mLanSetupInfo.Category)
            {
                foreach (string Setting in mLanSetupInfo.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    if (string.Compare(mSplitTemp[2],mSplitTemp[4], true) != 0)
                    {
                        TotalModifiedItem++;
                    }
                }
            }
            return TotalModifiedItem;
        }

        /// <summary>
        /// Verifies a send by reading the printer back and comparing the recomposed command with
        /// ModifiedSetting, ignoring case. The latch is cleared during the reads so GetPrinterData
        /// overwrites new values with what the printer reports, and it is restored on every exit.
        /// Only USB printers are retried: converageCount runs 0 to 6, so there are at most seven
        /// reads one second apart; other interfaces are read once.
        /// </summary>
        private bool IsSettingSame(string ModifiedSetting)
        {
            int converageCount = 0;
            string printerCurrentSetting;
            var currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
            bool latch = mCommonFunction.ImportXmlLatch;
            mCommonFunction.ImportXmlLatch = false;
            while (true)
            {
                // A failed read returns false at once, after restoring the latch.
                if (GetPrinterData() == false) { mCommonFunction.ImportXmlLatch = latch; return false; }
                printerCurrentSetting = ComposeSettingCommand();
                // Stops on a match, after the sixth retry, or straight away for any interface
                // other than USB.
                if (string.Compare(ModifiedSetting, printerCurrentSetting, true) == 0 ||
                    converageCount > 5 ||
                    currentSelectedPrinter[0].Interface != PrinterInterface.USB) { break; }
                converageCount++;
                Thread.Sleep(1000);
            }
            mCommonFunction.ImportXmlLatch = latch;
            // After this call the records hold the printer's values, not the ones sent, whatever
            // the result.
            return string.Compare(ModifiedSetting, printerCurrentSetting, true) == 0 ? true : false;
        }

        /// <summary>
        /// Sends the whole command to every selected printer whose model matches the model box,
        /// each with its own init, open, send with a 1000 ms timeout, close and Fini. Returns false
        /// when no selected printer matched (with a message only if some printer is selected) or
        /// when an init fails; printers handled before a failing init have already received the
        /// command.
        /// </summary>
        private bool SendData(ref byte[] Command, int CommandLength)
        {
            bool blnPrinterModelSame = true;
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                if (mLanSetupInfo.GetPrinterModel(PrinterInfo).CompareTo(ComboboxPrinter.Text) == 0)
                {
                    if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0)
                    {
                        ZaldefenIf.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    ZaldefenIf.OpenPort(200);
                    ZaldefenIf.SendPort(Command, (uint)CommandLength, 1000);
                    ZaldefenIf.ClosePort();

                    ZaldefenIf.Fini();
                    // blnPrinterModelSame stays true only while no selected printer has matched.
                    blnPrinterModelSame = false;
                }
            }
            if (blnPrinterModelSame == true)
            {
                if(GetTotalSelectedPrinter() > 0)
                {
                    MessageBox.Show("Printer model is not match", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the hex set command from the records: mBaseSetCommand, then address and new value
        /// of each two-character address, then "FF", then the entries for longer addresses, then
        /// "1DFF". Example: base "ABCD" with records 81=01 and 82=00 and no long entries gives
        /// "ABCD81018200FF1DFF". It also refills StoredParameter, sets the new DHCP state and new
        /// static IP in mEthernetInterfaceState, and updates the password memory, so each call has
        /// effects even when used only for comparing.
        /// </summary>
        private string ComposeSettingCommand()
        {
            string SetCommand = mBaseSetCommand;
            string SubCommand = "";

            // Cleared first so each StoreParameter key is added once per composition.
            StoredParameter.Clear();
            foreach (string Category in mLanSetupInfo.Category)
            {
                foreach (string Setting in mLanSetupInfo.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    // Two-character addresses go straight into the head of the command as address
                    // plus the two-character new value.
                    if (mSplitTemp[1].Length == 2)
                    {
                        if (string.Compare(mSplitTemp[1], "81", true) == 0)
                        {
                            // At address 81 new value 00 is stored as DHCP off and anything else
                            // as on.
                            if (string.Compare(mSplitTemp[4], "00", true) == 0)
                            {
                                StoreParameter("DHCP", "OFF");
                                mEthernetInterfaceState.NewDHCP_state = false;
                            }
                            else
                            {
                                StoreParameter("DHCP", "ON");
                                mEthernetInterfaceState.NewDHCP_state = true;
                            }
                        }
                        SetCommand += mSplitTemp[1];
                        SetCommand += mSplitTemp[4];
                    }
                    else
                    {
                        // Longer addresses are looked up in mLimitation; GetSetAddress,
                        // AutoZeroPadding and GetAdditionalData are read right after this lookup
                        // for the same address, and an empty header leaves the record out.
                        string HeaderCommand = mLimitation.GetHeaderCommand(mSplitTemp[1]);
                        if (string.Compare(HeaderCommand, "", true) != 0)
                        {
                            // For set address E4 the record is skipped on an Ethernet connection;
                            // an empty new value falls back to the current value, and the record
                            // is skipped when both are empty.
                            if (string.Compare(mLimitation.GetSetAddress(), "E4", true) == 0)
                            {
                                var selectedPrinterList = mBaseWindow.GetSelectedPrinterList();
                                if (selectedPrinterList.Count > 0 && selectedPrinterList[0].Interface == PrinterInterface.Ethernet)
                                {
                                    continue;
                                }
                                if (string.Compare(mSplitTemp[4], "", true) == 0)
                                {
                                    if (string.Compare(mSplitTemp[2], "", true) == 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        mSplitTemp[4] = mSplitTemp[2];
                                    }
                                }
                            }

                            // For set address E8 the record is skipped on an Ethernet connection.
                            // A non-empty new value is sent and remembered in mPassword; an empty
                            // one is replaced once by the remembered value, which is then
                            // forgotten, or the record is skipped when nothing is remembered.
                            if (string.Compare(mLimitation.GetSetAddress(), "E8", true) == 0)
                            {

                                var selectedPrinterList = mBaseWindow.GetSelectedPrinterList();
                                if (selectedPrinterList.Count > 0 && selectedPrinterList[0].Interface == PrinterInterface.Ethernet)
                                {
                                    continue;
                                }
                                if (string.Compare(mSplitTemp[4], "", true) == 0)
                                {
                                    if (!mIsPasswordBoxEmpty)
                                    {
                                        mIsPasswordBoxEmpty = true;
                                        mSplitTemp[4] = mPassword;
                                        mPassword = "";
                                    }
                                    else
                                    {
                                        mIsPasswordBoxEmpty = true;
                                        continue;
                                    }
                                }
                                else
                                {
                                    mPassword = mSplitTemp[4];
                                    mIsPasswordBoxEmpty = false;
                                }
                            }

                            SubCommand += HeaderCommand + mLimitation.GetSetAddress();

                            // Set addresses 64, 68 and F4 also store their value under TCP, UDP
                            // and IPADDRESSSTATIC, which SendSetting and the reconnect logic read
                            // after the send.
                            if (string.Compare(mLimitation.GetSetAddress(), "64", true) == 0)
                            {
                                StoreParameter("TCP", (mSplitTemp[4]));
                            }
                            else if (string.Compare(mLimitation.GetSetAddress(), "68", true) == 0)
                            {
                                StoreParameter("UDP", (mSplitTemp[4]));
                            }
                            else if (string.Compare(mLimitation.GetSetAddress(), "F4", true) == 0)
                            {
                                StoreParameter("IPADDRESSSTATIC", (mSplitTemp[4]));
                                mEthernetInterfaceState.NewStaticIpAddress = (mSplitTemp[4]);
                            }
                            // Each character of the value is written as its character code in
                            // uppercase hex, e.g. "10" becomes "3130"; codes below 16 would give a
                            // single digit, since the "X" format does not pad.
                            string sHex = "";
                            string sValue = mSplitTemp[4];
                            foreach (char sData in sValue)
                            {
                                sHex += Convert.ToByte(sData).ToString("X");
                            }
                            // Padding depends on the record's address and is left to mLimitation.
                            sHex = mLimitation.AutoZeroPadding(mSplitTemp[1], sHex);
                            SubCommand += sHex;
                            SubCommand += mLimitation.GetAdditionalData();
                        }
                    }
                }
            }
            //setting part
            SetCommand += "FF";
            SetCommand += SubCommand;
            SetCommand += "1DFF";
            return SetCommand;
        }

        /// <summary>
        /// Sends the composed command and then, on a background task, waits for the printer to come
        /// back and checks the result. The wait has 30 plus the number of changed records steps:
        /// Ethernet steps ping the known addresses until one answers, other interfaces sleep 500 ms
        /// a step, and serial printers wait a further 20 seconds. The check runs on the UI thread:
        /// one printer is verified with IsSettingSame, several are read back here directly;
        /// afterwards the list is redrawn and the controls unlocked.
        /// </summary>
        private void SendSetting()
        {
            mBaseWindow = (BaseWindow)Application.Current.MainWindow;
            mBaseWindow.LockCommunicationMode(true);
            string ModifiedSetting = "";
            ModifiedSetting = ComposeSettingCommand();
            // Snapshot for restoring long-address values if verification fails; Add throws if two
            // such records share an address.
            StoredParameterBeforeSet.Clear();
            foreach (string Category in mLanSetupInfo.Category)
            {
                foreach (string Setting in mLanSetupInfo.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    if (mSplitTemp[1].Length > 2)
                    {
                        StoredParameterBeforeSet.Add(mSplitTemp[1], mSplitTemp[4]);
                    }
                }
            }

            int Index = 0;
            // Two hex characters per byte, so the command must have even length, e.g. "ABCD"
            // becomes {0xAB, 0xCD}.
            byte[] Command = new byte[ModifiedSetting.Length / 2];
            for (int i = 0; i < ModifiedSetting.Length; i += 2)
            {
                Command[Index] = byte.Parse(ModifiedSetting.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                Index++;
            }

            // On failure only the communication mode is released below, since list, menu and back
            // button were not disabled yet.
            if (SendData(ref Command, Index) == true)
            {
                StkPnlListView.IsEnabled = false;
                ContextMenuAction.IsEnabled = false;
                BackButton.IsEnabled = false;
                LanProgressBarText.Text = "Please wait while the printer is configuring ...";
                SetProgressBarVisibility(true);
                Task.Factory.StartNew(() =>
                {
                    // Invoke blocks the task until the UI thread has set the range.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        LanProgressBar.Minimum = 0;
                        LanProgressBar.Maximum = 30 + GetTotalModifiedItem();
                        LanProgressBar.Value = 0;
                    }));

                    var currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
                    // For Ethernet the task waits 5 seconds, calls
                    // CommonFunction.WaitWhilePingAnswered with the old address and the step
                    // count, then takes the new TCP and UDP ports from the composition.
                    if (currentSelectedPrinter[0].Interface == PrinterInterface.Ethernet)
                    {
                        Thread.Sleep(5000);
                        CommonFunction.WaitWhilePingAnswered(currentSelectedPrinter[0].EthernetInterface.EthernetInformation.IPAddress, 30 + GetTotalModifiedItem());
                        currentSelectedPrinter[0].EthernetInterface.TCPNumber = Convert.ToInt32(GetStoredParameter("TCP"));
                        currentSelectedPrinter[0].EthernetInterface.UDPNumber = Convert.ToInt32(GetStoredParameter("UDP"));
                    }

                    bool IsReconnected = false;
                    bool IsDhcpImpossibleReconnect = false;
                    bool IsReconnectFail = false;
                    int ReconnectCounter = 0;
                    for (int i = 0; i < 30 + GetTotalModifiedItem(); i++)
                    {
                        if (currentSelectedPrinter[0].Interface == PrinterInterface.Ethernet)
                        {
                            if (IsReconnected == false)
                            {
                                // Tried in order: the DHCP address if one was learned, then the
                                // current static address, then the new static address; the first
                                // that answers becomes the printer's IP address.
                                if (mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS == true)
                                {
                                    if ((IsReconnected == false) && CommonFunction.PingHost(mEthernetInterfaceState.DHCP_IP_ADDRESS))
                                    {
                                        IsReconnected = true;
                                        currentSelectedPrinter[0].EthernetInterface.EthernetInformation.IPAddress
                                                                            = mEthernetInterfaceState.DHCP_IP_ADDRESS;
                                    }
                                }
                                if ((IsReconnected == false) && CommonFunction.PingHost(mEthernetInterfaceState.CurrentStaticIpAddress))
                                {
                                    IsReconnected = true;
                                    currentSelectedPrinter[0].EthernetInterface.EthernetInformation.IPAddress
                                                                        = mEthernetInterfaceState.CurrentStaticIpAddress;
                                }
                                if ((IsReconnected == false) && CommonFunction.PingHost(mEthernetInterfaceState.NewStaticIpAddress))
                                {
                                    IsReconnected = true;
                                    currentSelectedPrinter[0].EthernetInterface.EthernetInformation.IPAddress
                                                                        = mEthernetInterfaceState.NewStaticIpAddress;
                                }
                                ReconnectCounter++;
                                // After 15 unanswered passes, about 30 seconds of sleeps plus ping
                                // time, the failure is classed: DHCP newly switched on with no
                                // DHCP address known means the new address cannot be found;
                                // anything else is a plain reconnect failure.
                                if (ReconnectCounter == 15)
                                {
                                    if (mEthernetInterfaceState.IsDhcpStatusChanged() == true
                                            && mEthernetInterfaceState.NewDHCP_state == true
                                            && mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS == false)
                                    {
                                        IsDhcpImpossibleReconnect = true;
                                    }
                                    else
                                    {
                                        IsReconnectFail = true;
                                    }
                                    i = 1000; //force become final attempt
                                }
                                if (IsReconnected == false)
                                {
                                    Thread.Sleep(2000);
                                }
                            }
                            else
                            {
                                // Once reconnected the remaining steps only advance the progress
                                // bar quickly.
                                Thread.Sleep(50);
                            }
                        }
                        else
                        {
                            // 500 ms per step, e.g. 32 steps take 16 seconds.
                            Thread.Sleep(500);
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            LanProgressBar.Value += 1;
                        }));
                    }
                    if (currentSelectedPrinter[0].Interface == PrinterInterface.Serial)
                    {
                        Thread.Sleep(20000); //delay 20 sec for serial printer
                    }

                    // Runs the result check asynchronously on the UI thread after the wait.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The selection may have changed during the wait; with none left the send
                        // counts as failed.
                        if (GetTotalSelectedPrinter() == 0)
                        {
                            MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            StkPnlListView.IsEnabled = true;
                            ContextMenuAction.IsEnabled = true;
                            BackButton.IsEnabled = true;
                            mBaseWindow.LockCommunicationMode(false);
                            SetProgressBarVisibility(false);
                            return;
                        }

                        if (IsUnknownPrinterDetected())
                        {
                            MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            StkPnlListView.IsEnabled = true;
                            ContextMenuAction.IsEnabled = true;
                            BackButton.IsEnabled = true;
                            mBaseWindow.LockCommunicationMode(false);
                            SetProgressBarVisibility(false);
                            return;
                        }

                        bool IsSettingOk = true;
                        // Single printer: an Ethernet reconnect failure deselects all printers and
                        // skips verification; otherwise IsSettingSame reads back and compares.
                        if (GetTotalSelectedPrinter() == 1)
                        {
                            currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
                            if (currentSelectedPrinter[0].Interface == PrinterInterface.Ethernet)
                            {
                                if (IsReconnectFail == true)
                                {
                                    MessageBox.Show("App can't reconnect, please reconnect the interface manually", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                    for (int x = 0; x < mBaseWindow.AllPrinterList.Count; x++)
                                    {
                                        mBaseWindow.AllPrinterList[x].IsSelected = false;
                                    }
                                    IsSettingOk = false;
                                }
                                else if (IsDhcpImpossibleReconnect == true)
                                {
                                    MessageBox.Show("App can't get DHCP IP Address, please reconnect the interface manually", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                    for (int x = 0; x < mBaseWindow.AllPrinterList.Count; x++)
                                    {
                                        mBaseWindow.AllPrinterList[x].IsSelected = false;
                                    }
                                    IsSettingOk = false;
                                }
                                // Ports are copied from the composition even after a reconnect
                                // failure.
                                currentSelectedPrinter[0].EthernetInterface.TCPNumber = Convert.ToInt32(GetStoredParameter("TCP"));
                                currentSelectedPrinter[0].EthernetInterface.UDPNumber = Convert.ToInt32(GetStoredParameter("UDP"));
                            }
                            if (IsSettingOk == true)
                            {
                                if (IsSettingSame(ModifiedSetting) == true)
                                {
                                    MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                    // Values now match the printer, so later reads may replace new
                                    // values again.
                                    mCommonFunction.ImportXmlLatch = false;
                                    ScrollViewerList.ScrollToTop();
                                }
                                else
                                {
                                    MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                    // Verification failed and IsSettingSame left the printer's
                                    // values in fields 2 and 4. For each record whose address plus
                                    // read value is not found in the sent command, field 4 is set
                                    // back to what was sent, so the row shows as modified.
                                    // Two-character addresses take the two characters after the
                                    // first occurrence of the address in the sent command; longer
                                    // ones come from the snapshot.
                                    foreach (string Category in mLanSetupInfo.Category)
                                    {
                                        int Total = 0;
                                        string SubCmd = "";
                                        // Room for at most 200 records of a category.
                                        string[] DummyArr = new string[200];
                                        foreach (string Setting in mLanSetupInfo.Setting[Category])
                                        {
                                            mSplitTemp = Setting.Split(';');
                                            SubCmd = mSplitTemp[1] + mSplitTemp[2];
                                            if (ModifiedSetting.Contains(SubCmd) == false)
                                            {
                                                if (mSplitTemp[1].Length == 2)
                                                {
                                                    // Example: sent "ABCD8101FF1DFF" and read back 00 at
                                                    // address 81; "8100" is not found, the first "81" is
                                                    // at index 4, so field 4 becomes "01".
                                                    SubCmd = ModifiedSetting.Substring(ModifiedSetting.IndexOf(mSplitTemp[1]) + 2, 2);
                                                    mSplitTemp[4] = SubCmd;
                                                }
                                                else
                                                {

                                                    mSplitTemp[4] = StoredParameterBeforeSet[mSplitTemp[1]];
                                                }
                                            }
                                            DummyArr[Total] = string.Join(";", mSplitTemp);
                                            Total++;
                                        }
                                        mLanSetupInfo.Setting[Category].Clear();
                                        for (int i = 0; i < Total; i++)
                                        {
                                            mLanSetupInfo.Setting[Category].Add(DummyArr[i]);
                                        }
                                    }

                                }
                            }

                        }
                        else
                        {
                            // Several printers: each matching printer is opened, its two-character
                            // settings are read back into fields 2 and 4, and the recomposed
                            // command must equal the sent one; the first mismatch or failure ends
                            // the loop. DummyArr holds at most 50 records per category, and more
                            // raise an exception that the catch reports as a transfer failure.
                            int Total = 0;
                            bool IsSettingOK = true;
                            string[] DummyArr = new string[50];
                            ModifiedSetting = ComposeSettingCommand();
                            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
                            currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
                            int Attempt = 0;
                            bool OpenStatus = false;
                            foreach (var PrinterInfo in currentSelectedPrinter)
                            {
                                try
                                {
                                    if (mLanSetupInfo.GetPrinterModel(PrinterInfo).CompareTo(ComboboxPrinter.Text) != 0) { continue; }
                                    Thread.Sleep(100);
                                    Attempt = 0;
                                    OpenStatus = false;
                                    // Up to three init attempts, each preceded by 500 ms and
                                    // followed on failure by 3000 ms.
                                    do
                                    {
                                        Thread.Sleep(500);
                                        if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0)
                                        {
                                            ZaldefenIf.Fini();
                                            Attempt++;
                                            Thread.Sleep(3000);
                                        }
                                        else
                                        {
                                            OpenStatus = true;
                                            break;
                                        }
                                    } while (Attempt < 3);

                                    if (OpenStatus == false)
                                    {
                                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsSettingOK = false;
                                        break; 
                                    }
                                    foreach (string Category in mLanSetupInfo.Category)
                                    {                                  
                                        Total = 0;
                                        foreach (string Setting in mLanSetupInfo.Setting[Category])
                                        {
                                            mSplitTemp = Setting.Split(';');
                                            // A setting with a four-character address isn't read
                                            // back with this one-byte query: it keeps its value.
                                            if (mSplitTemp[1].Length != 2) { DummyArr[Total] = Setting; Total++; continue; }
                                            string CheckCommand = mBaseGetCommand + mSplitTemp[1];
                                            byte Func = byte.Parse(CheckCommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                                            byte A1 = byte.Parse(CheckCommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                                            byte A2 = byte.Parse(CheckCommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                                            byte[] Data = { 0 };
                                            byte[] Cmd = { Func, A1, A2 };
                                            // The one-byte reply lands in Data; the returned
                                            // status is not checked.
                                            var Read = ZaldefenIf.Transfer(mLanSetupInfo.GetTransferType(PrinterInfo), Cmd, 3, ref Data, 200);
                                            mSplitTemp[2] = ByteArrayToString(Data);
                                            mSplitTemp[4] = ByteArrayToString(Data);
                                            DummyArr[Total] = string.Join(";", mSplitTemp);
                                            Total++;

                                        }
                                        mLanSetupInfo.Setting[Category].Clear();
                                        for (int i = 0; i < Total; i++)
                                        {
                                            mLanSetupInfo.Setting[Category].Add(DummyArr[i]);
                                        }
                                    }
                                    ZaldefenIf.Fini();

                                    // Recomposing also refreshes StoredParameter and the password
                                    // memory.
                                    string ResponseModifiedSetting = ComposeSettingCommand();
                                    if (string.Compare(ModifiedSetting, ResponseModifiedSetting, true) != 0)
                                    {
                                        MessageBox.Show("Settings Configured Unsuccessfully", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                                        IsSettingOK = false;
                                        break;
                                    }
                                    Thread.Sleep(100);
                                }
                                catch
                                {
                                    MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    ZaldefenIf.Fini();
                                    IsSettingOK = false;
                                    break;
                                }
                            }
                            if (IsSettingOK == true)
                            {
                                MessageBox.Show("Settings Configured Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                ScrollViewerList.ScrollToTop();
                            }
                        }
                        // Both branches end here: the list is redrawn from the records and every
                        // control released.
                        UpdateParameterList();
                        StkPnlListView.IsEnabled = true;
                        ContextMenuAction.IsEnabled = true;
                        BackButton.IsEnabled = true;
                        mBaseWindow.LockCommunicationMode(false);
                        SetProgressBarVisibility(false);
                        mBaseWindow.UpdatePrinterListSelection();
                        currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
                        // A single Ethernet printer's information is refreshed from the interface
                        // after the change.
                        if (currentSelectedPrinter.Count() == 1 && currentSelectedPrinter[0].Interface == PrinterInterface.Ethernet)
                        {
                            currentSelectedPrinter[0].UpdatePrinterInformation(mBaseWindow.ZALDEFENInterface);
                        }
                    }));
                });
            }
            else
            {
                // SendData has already reported a model mismatch or init failure; only the empty
                // selection is reported here.
                if (GetTotalSelectedPrinter() == 0)
                {
                    MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                mBaseWindow.LockCommunicationMode(false);
            }
        }

        /// <summary>
        /// Shows an error and returns true when any selected printer has an unknown type; an empty
        /// selection gives false.
        /// </summary>
        private bool IsUnknownPrinter()
        {
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            var currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
            foreach (var PrinterInfo in currentSelectedPrinter)
            {
                if (PrinterInfo.Type == PrinterType.UnknownPrinter)
                {
                    MessageBox.Show("Unknown printer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Worker-thread entry for a read: waits one second, then runs the checks and
        /// LoadOnePrinterData on the UI thread through BeginInvoke, so the printer traffic itself
        /// happens on the UI thread. Each exit hides the progress bar and releases the
        /// communication lock set by the caller.
        /// </summary>
        private void GetParameter()
        {
            Thread.Sleep(TimeSpan.FromSeconds(1));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsUnknownPrinter())
                {
                    SetProgressBarVisibility(false);
                    mBaseWindow.LockCommunicationMode(false);
                    StkPnlListView.IsEnabled = true;
                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    return;
                }
                if (GetTotalSelectedPrinter() == 0)
                {
                    SetProgressBarVisibility(false);
                    mBaseWindow.LockCommunicationMode(false);
                    StkPnlListView.IsEnabled = true;
                    MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    // On this path the menu and back button keep whatever state they had.
                    return;
                }
                SetProgressBarVisibility(false);
                mBaseWindow.LockCommunicationMode(false);
                StkPnlListView.IsEnabled = true;
                LoadOnePrinterData();
                ContextMenuAction.IsEnabled = true;
                BackButton.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Opens the edit popup for the record at ItemIndex and writes the chosen value into field
        /// 4. List settings (type 0) use SubListInputWindow; other types use SubTextInputWindow
        /// with optional regexp, min, max and unit, showing decimal-format values in decimal and
        /// converting the result back to hex. The record is replaced at the same index, so record
        /// order stays aligned with row keys.
        /// </summary>
        private void StoreModifiedSetting(int ItemIndex)
        {
            string SelectedRow = mLanSetupInfo.Setting[gCategory].ElementAt(ItemIndex);
            mSplitTemp = SelectedRow.Split(';');
            string SettingName = mSplitTemp[0];
            string Address = mSplitTemp[1];
            // Lowercased to match the lowercased item values passed in the sub-list.
            string CurrentValue = mSplitTemp[2].ToLower();
            string DefaultValue = mSplitTemp[3];
            string NewValue = mSplitTemp[4];
            string SettingType = mSplitTemp[5];
            string InputText = "";
            var CurrentSetting = new Dictionary<string, string>();
            if (string.Compare(SettingType, "0", true) == 0)
            {
                // Items are "value;name"; the sub-list text alternates name and lowercased value,
                // one per line, e.g. "00;Off" and "01;On" give "Off\n00\nOn\n01". At least one
                // item is needed, or the trim below throws.
                foreach (string Item in mLanSetupInfo.Item[SettingName])
                {
                    string[] Key = Item.Split(';');
                    InputText += Key[1] + "\n" + Key[0].ToLower() + "\n";
                }
                InputText = InputText.Substring(0, InputText.Length - 1); //remove last "\n"
                CurrentSetting.Add("name", SettingName);
                CurrentSetting.Add("index", Address);
                CurrentSetting.Add("type", SettingType);
                CurrentSetting.Add("default", DefaultValue);
                CurrentSetting.Add("subList", InputText);
                CurrentSetting.Add("current", CurrentValue);
                CurrentSetting.Add("new", NewValue);
                SubListInputWindow AdjustmentPopup = new SubListInputWindow(CurrentSetting, mImageColor, mTranslate);
                AdjustmentPopup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                AdjustmentPopup.ShowDialog();
                CurrentSetting = AdjustmentPopup.Setting;
            }
            else
            {
                CurrentSetting.Add("name", SettingName);
                CurrentSetting.Add("index", Address);
                CurrentSetting.Add("type", SettingType);
                CurrentSetting.Add("subList", InputText);

                // Decimal-format addresses are held in hex in the records and edited in decimal.
                if (mLimitation.IsCurrentValueDecimalFormat(Address) == true)
                {
                    DefaultValue = ConvertStrHexToStrDec(DefaultValue);
                    CurrentValue = ConvertStrHexToStrDec(CurrentValue);
                    NewValue = ConvertStrHexToStrDec(NewValue);
                }

                CurrentSetting.Add("default", DefaultValue);
                CurrentSetting.Add("current", CurrentValue);
                CurrentSetting.Add("new", NewValue);
                try
                {
                    // A setting without properties throws KeyNotFoundException here, which the
                    // empty catch swallows, leaving only the basic keys.
                    foreach (string Property in mLanSetupInfo.Property[SettingName])
                    {
                        string[] keys = Property.Split(';');
                        if (string.Compare(keys[0], "", true) != 0)
                        {
                            CurrentSetting.Add("regexp", keys[0]);
                        }

                        if (string.Compare(keys[1], "", true) != 0)
                        {
                            CurrentSetting.Add("min", keys[1]);
                        }

                        if (string.Compare(keys[2], "", true) != 0)
                        {
                            CurrentSetting.Add("max", keys[2]);
                        }

                        if (string.Compare(keys[3], "", true) != 0)
                        {
                            CurrentSetting.Add("unit", keys[3]);
                        }
                    }
                }
                catch { }

                SubTextInputWindow AdjustmentPopup = new SubTextInputWindow(CurrentSetting, mImageColor, mTranslate);
                AdjustmentPopup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                AdjustmentPopup.ShowDialog();
                CurrentSetting = AdjustmentPopup.Setting;
                if (mLimitation.IsCurrentValueDecimalFormat(Address) == true)
                {
                    CurrentSetting["new"] = ConvertStrDecToStrHex(CurrentSetting["new"]);
                }
            }
            // A null Setting from the popup leaves the record unchanged.
            if (CurrentSetting != null)
            {
                string get_current = CurrentSetting["current"];
                string get_new = CurrentSetting["new"];
                // Compared ignoring case: a new value that differs from the current one only in
                // case is stored as the current value, so the row is not marked modified.
                if (string.Compare(get_current, get_new, true) != 0)
                {
                    mSplitTemp[4] = get_new;
                }
                else
                {
                    mSplitTemp[4] = get_current;
                }
                string InsertNewSetting = string.Join(";", mSplitTemp);
                mLanSetupInfo.Setting[gCategory].Remove(SelectedRow);
                // Remove takes the first equal record; Insert puts the edited one back at
                // ItemIndex.
                mLanSetupInfo.Setting[gCategory].Insert(Convert.ToInt32(ItemIndex), InsertNewSetting);
                
            }
        }

        /// <summary>
        /// Parses hex and returns decimal text, e.g. "1F" gives "31"; text that is not hex throws
        /// FormatException.
        /// </summary>
        private string ConvertStrHexToStrDec(string Data)
        {
            Data = Convert.ToInt32(Data, 16).ToString();
            return Data.ToUpper();
        }

        /// <summary>
        /// Parses decimal and returns uppercase hex, padded only when it is one digit long, e.g.
        /// "5" gives "05", "31" gives "1F" and "300" gives "12C".
        /// </summary>
        private string ConvertStrDecToStrHex(string Data)
        {
            Data = int.Parse(Data).ToString("x");
            if (Data.Length == 1)
            {
                Data = "0" + Data;
            }
            return Data.ToUpper();
        }
        #endregion

        #region Layout related method

        /// <summary>
        /// Rebuilds the row controls from the Ethernet records and sets mIsModified when any new
        /// value differs from its current value; a modified row shows its new value. Row keys count
        /// the records in order, so a click maps back to the record index used by
        /// StoreModifiedSetting.
        /// </summary>
        private void UpdateParameterList()
        {
            bool IsDhcpExist = false;
            GeneralSettingUserControl BaseData;
            int Count = 0;
            string DeleteParameter = "";
            StkPnlListView.Children.Clear();
            mIsModified = false;
            foreach (string Category in mLanSetupInfo.Category)
            {
                if (string.Compare(Category, gCategory, true) == 0)
                {
                    string SettingName = "";
                    string Address = "";
                    string CurrentValue = "";
                    string DefaultValue = "";
                    string NewValue = "";
                    string DisplayValue = "";
                    string SettingType = "";
                    bool IsModified = false;
                    foreach (string Setting in mLanSetupInfo.Setting[Category])
                    {
                        mSplitTemp = Setting.Split(';');
                        SettingName = mSplitTemp[0];
                        Address = mSplitTemp[1];
                        CurrentValue = mSplitTemp[2];
                        DefaultValue = mSplitTemp[3];
                        NewValue = mSplitTemp[4];
                        SettingType = mSplitTemp[5];
                        // Runs for each record ahead of the IsSettingEnabled call for that row.
                        mLimitation.CheckDisabledList(Address, NewValue);

                        if (string.Compare(CurrentValue, NewValue, true) != 0)
                        {
                            IsModified = true;
                            mIsModified = true;
                            // From here CurrentValue holds what the row displays.
                            CurrentValue = NewValue;
                        }
                        else { IsModified = false; }

                        // A record at address 6360 gets an extra read-only "DHCP IP Address" row
                        // after it.
                        if (string.Compare(Address, "6360", true) == 0)
                        {
                            IsDhcpExist = true;
                        }

                        // Records at 00E8 always show their raw current field, even when modified.
                        if (string.Compare(Address, "00E8", true) == 0)
                        {
                            DisplayValue = mSplitTemp[2];
                        }
                        else
                        {
                            DisplayValue = gUndefinedSetting;
                            if (string.Compare(SettingType, "0", true) == 0)
                            {
                                // Looks the displayed value up among the "value;name" items and
                                // shows the element after the match, e.g. value 01 in "01;On"
                                // shows "On"; without a match gUndefinedSetting stays.
                                foreach (string Item in mLanSetupInfo.Item[SettingName])
                                {
                                    // mSplitTemp is reused here; the record's fields were copied
                                    // out above.
                                    mSplitTemp = Item.Split(';');
                                    for (int i = 0; i < mSplitTemp.Length; i++)
                                    {
                                        if (string.Compare(mSplitTemp[i], CurrentValue, true) == 0)
                                        {
                                            i++;
                                            DisplayValue = mSplitTemp[i];
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (string.Compare(SettingType, "10", true) == 0)
                            {
                                DisplayValue = CurrentValue;
                            }
                            else if (string.Compare(SettingType, "11", true) == 0)
                            {
                                DisplayValue = CurrentValue;
                            }

                            // Decimal-format addresses override the display with the decimal form
                            // of the hex value.
                            if (mLimitation.IsCurrentValueDecimalFormat(Address) == true)
                            {
                                DisplayValue = ConvertStrHexToStrDec(CurrentValue);
                            }
                        }
                        BaseData = new GeneralSettingUserControl(Count.ToString(), ZALDEFENCommon.Msg(SettingName, mTranslate), ZALDEFENCommon.Msg(DisplayValue, mTranslate), mLimitation.IsSettingEnabled(Address, mBaseWindow),IsModified);
                        BaseData.SettingClicked += GeneralSettingUserControl_SettingClicked;
                        StkPnlListView.Children.Add(BaseData);
                        Count++;
                        if (IsDhcpExist == true)
                        {
                            // Uses the same key as the next record's row, because Count is not
                            // incremented, so record rows keep keys equal to their index in the
                            // records; false and false stand where other rows pass the enabled and
                            // modified flags.
                            BaseData = new GeneralSettingUserControl(Count.ToString(), "DHCP IP Address", mEthernetInterfaceState.DHCP_IP_ADDRESS, false, false);
                            BaseData.SettingClicked += GeneralSettingUserControl_SettingClicked;
                            StkPnlListView.Children.Add(BaseData);
                            IsDhcpExist = false;
                        }
                    }
                }
            }
            if (string.Compare(DeleteParameter, "", true) != 0)
            {
                mLanSetupInfo.Setting["Ethernet"].Remove(DeleteParameter);
            }
            // The send menu item is re-enabled once there are rows; ReadEmbeddedXmlFile disables
            // it.
            if (StkPnlListView.Children.Count > 0)
            {
                MenuItemSetParameter.IsEnabled = true;
            }
        }

        /// <summary>
        /// ItemKey is the row's Count text; the edit is applied and the list redrawn.
        /// </summary>
        private void GeneralSettingUserControl_SettingClicked(ClickSettingArgs e)
        {
            StoreModifiedSetting(Convert.ToInt32(e.ItemKey));
            UpdateParameterList();
        }

        /// <summary>
        /// Lowercase two-digit hex per byte, e.g. {0x0A, 0xFF} gives "0aff"; callers compare such
        /// values ignoring case.
        /// </summary>
        private string ByteArrayToString(byte[] DataArray)
        {
            StringBuilder sb = new StringBuilder(DataArray.Length * 2);
            foreach (byte data in DataArray)
            {
                sb.AppendFormat("{0:x2}", data);

            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds a 5 ms pause after a transfer on Ethernet only.
        /// </summary>
        private void AddTransferDelay(PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Interface == PrinterInterface.Ethernet) { Thread.Sleep(5); }
        }


        #endregion

        #region XML

        /// <summary>
        /// Model of the first selected printer, or empty when none is selected; an exception shows
        /// a transfer message and returns empty.
        /// </summary>
        private string GetPrinterModel()
        {
            string PrinterModel = "";
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    PrinterModel = mLanSetupInfo.GetPrinterModel(PrinterInfo);
                    break;
                }
                catch
                {
                    MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }
            return PrinterModel;
        }

        /// <summary>
        /// Counts the entries of the selected-printer list.
        /// </summary>
        private int GetTotalSelectedPrinter()
        {
            int TotalConnected = 0;
            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    TotalConnected++;
                }
                catch
                {
                    MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }
            return TotalConnected;
        }

        /// <summary>
        /// Loads a definition file into mLanSetupInfo, replacing all four collections. The get and
        /// set prefixes come from the root, and only the Ethernet category is kept. Each setting
        /// becomes "name;address;value;default;value;type", so the definition's value starts as
        /// both current and new; for decimal-format addresses all three values are stored as hex.
        /// </summary>
        private void ReadXmlFile(string FilePath)
        {
            StkPnlListView.Children.Clear();
            XDocument XDoc;

            try
            {
                XDoc = XDocument.Load(FilePath);
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // On a load error the collections keep their previous content.
                return;
            }


            var XElem = XDoc.Element("PrinterConfiguration");
            mLanSetupInfo.Category.Clear();
            mLanSetupInfo.Setting.Clear();
            mLanSetupInfo.Item.Clear();
            mLanSetupInfo.Property.Clear();
            string Category = "";
            string Setting = "";
            string Value = "";
            string Default = "";
            string GetType = "";
            string NewValue = "";
            string NewGetValue = "";
            string Item = "";
            string Name = "";
            mBaseGetCommand = XElem.Attribute("getCmd").Value.ToString();
            mBaseSetCommand = XElem.Attribute("setCmd").Value.ToString();

            foreach (XElement category in XElem.Elements("Category"))
            {
                Category = category.Attribute("name").Value.ToString();
                if (string.Compare(Category, LanSetupUserControl.gCategory, true) == 0)
                {
                    mLanSetupInfo.Category.Add(Category);
                    mLanSetupInfo.Setting.Add(Category, new List<string>());
                    foreach (XElement setting in category.Elements("Setting"))
                    {
                        Setting = setting.Attribute("name").Value.ToString();
                        Value = setting.Attribute("address").Value.ToString();
                        Default = setting.Attribute("value").Value.ToString();
                        // The local names differ from their contents: GetType holds the default
                        // attribute, and NewGetValue holds the type.
                        GetType = setting.Attribute("default").Value.ToString();
                        NewGetValue = setting.Attribute("type").Value.ToString();
                        NewValue = Default;
                        if (mLimitation.IsCurrentValueDecimalFormat(Value) == true)
                        {
                            Default = ConvertStrDecToStrHex(Default);
                            GetType = ConvertStrDecToStrHex(GetType);
                            NewValue = ConvertStrDecToStrHex(NewValue);
                        }
                        mLanSetupInfo.Setting[Category].Add(Setting + ";" + Value + ";" + Default + ";" + GetType + ";" + NewValue + ";" + NewGetValue);

                        // Item.Add throws if two settings share a name.
                        mLanSetupInfo.Item.Add(Setting, new List<string>());
                        foreach (XElement Items in setting.Elements("Item"))
                        {
                            Item = Items.Attribute("value").Value.ToString();
                            Name = Items.Attribute("name").Value.ToString();
                            mLanSetupInfo.Item[Setting].Add(Item + ";" + Name);
                        }
                        foreach (XElement properties in setting.Elements("Properties"))
                        {
                            string regExp;
                            // A missing attribute makes .Value throw, which is caught and stored
                            // as an empty string; min, max and unit are read the same way.
                            try
                            {
                                regExp = properties.Attribute("regexp").Value.ToString();
                            }
                            catch
                            {
                                regExp = "";
                            }
                            string min;
                            try
                            {
                                min = properties.Attribute("min").Value.ToString();
                            }
                            catch
                            {
                                min = "";
                            }
                            string max;
                            try
                            {
                                max = properties.Attribute("max").Value.ToString();
                            }
                            catch
                            {
                                max = "";
                            }
                            string unit;
                            try
                            {
                                unit = properties.Attribute("unit").Value.ToString();
                            }
                            catch
                            {
                                unit = "";
                            }
                            // One property string per setting; a second Properties element for the
                            // same setting would throw on Add.
                            mLanSetupInfo.Property.Add(Setting, new List<string>());
                            mLanSetupInfo.Property[Setting].Add(regExp + ";" + min + ";" + max + ";" + unit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the embedded definition for the model in the combo box unless an import is in
        /// place. The text after the last ": " picks one of five resources, and any other text
        /// returns false. The resource is copied through a temporary file because ReadXmlFile loads
        /// from a path, and the file is deleted afterwards.
        /// </summary>
        private bool ReadEmbeddedXmlFile()
        {
            if (mIsImportedXmlFile == true)
            {
                return true; //already fulfill first time, return true
            }

            StkPnlListView.Children.Clear();
            // Re-enabled by UpdateParameterList once rows exist.
            MenuItemSetParameter.IsEnabled = false;
            string FilePath = "";
            // SelectedItem must be set here, or ToString throws.
            string[] PrinterModel = ComboboxPrinter.SelectedItem.ToString().Split(new string[] { ": " }, StringSplitOptions.None);
            switch (PrinterModel.Last())
            {
                case "TRST-AXX":
                    FilePath = mLanSetupInfo.GetEmbeddedXmlPath(LanSetupInfo.PrinterModel.GENT);
                    break;
                case "TRST-P1X":
                    FilePath = mLanSetupInfo.GetEmbeddedXmlPath(LanSetupInfo.PrinterModel.CLARA);
                    break;
                case "TRST-P2X":
                    FilePath = mLanSetupInfo.GetEmbeddedXmlPath(LanSetupInfo.PrinterModel.AMY);
                    break;
                case "LOP-3X":
                    FilePath = mLanSetupInfo.GetEmbeddedXmlPath(LanSetupInfo.PrinterModel.VEGAS);
                    break;
                case "KOP-3X":
                    FilePath = mLanSetupInfo.GetEmbeddedXmlPath(LanSetupInfo.PrinterModel.PONY);
                    break;
            }
            if (FilePath.CompareTo("") == 0) { return false; }

            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                var doc = new XmlDocument();
                doc.Load(asm.GetManifestResourceStream(FilePath));
                doc.Save(EcoSettingInformation.TempXml);
                ReadXmlFile(EcoSettingInformation.TempXml);
                File.Delete(EcoSettingInformation.TempXml);
                return true;
            }
            catch
            {
                MessageBox.Show("Fail to load setting file");
                return false;
            }
        }

        /// <summary>
        /// Reads settings from the first list entry whose IsSelected is true, after TCP
        /// authentication for Ethernet. An exception moves on to the next printer, while a finished
        /// attempt, good or bad, ends the loop. The finally block releases the communication lock
        /// after each attempt. The list must not be empty, since its first entry is read before the
        /// loop.
        /// </summary>
        private bool GetPrinterData()
        {
            bool Status = true;
            mBaseWindow = (BaseWindow)Application.Current.MainWindow;
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            var PrinterInfo = mBaseWindow.GetSelectedPrinterList();
            mBaseWindow.LockCommunicationMode(true);
            if (PrinterInfo[0].Interface == PrinterInterface.Ethernet)
            {
                // Authentication uses the interface of the first list entry and the main menu's
                // stored password.
                CommonFunction.TcpAuthentication(mBaseWindow, MainMenuUserControl.gEthernetPassword);
            }

            foreach (var Printer in PrinterInfo)
            {
                try
                {
                    if (Printer.IsSelected == false) { continue; }
                    if (GetPrinterData(Printer, ZaldefenIf) == false)
                    {
                        MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Status = false;
                    }
                    else
                    {
                        Status = true;
                    }
                    break;
                }
                catch
                {
                    MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Status = false;
                    continue;
                }
                finally
                {
                    mBaseWindow.LockCommunicationMode(false);
                }
            }
            return Status;
        }

        /// <summary>
        /// Reads every record's value from one printer and rebuilds the category lists.
        /// Two-character addresses use a three-byte query, the get prefix plus the address, with a
        /// one-byte reply; longer addresses use the header and get address from mLimitation and a
        /// reply of GetTotalResponse bytes. The read value always goes into field 2, and into field
        /// 4 only while the latch is clear, so pending new values survive a read. A failed init or
        /// transfer returns false before the category list is replaced.
        /// </summary>
        private bool GetPrinterData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            string BaseCommand = "";
            string Content = "";
            int Index = 0, Total = 0;
            // At most 100 records per category fit.
            var DummyArr = new string[100];
            var TempSelectedPrinterList = new List<PrinterInformation>();
            foreach (string Category in mLanSetupInfo.Category)
            {                
                Total = 0;
                foreach (string Setting in mLanSetupInfo.Setting[Category])
                {
                    mSplitTemp = Setting.Split(';');
                    if (mSplitTemp[1].Length == 2)
                    {
                        BaseCommand = mBaseGetCommand;
                        BaseCommand += mSplitTemp[1];

                        // Each query has its own init and Fini around it.
                        Index = PrinterInfo.InitAsXXXX(ZaldefenIf);
                        if (Index != 0)
                        {
                            ZaldefenIf.Fini();
                            return false;
                        }
                        byte Func = byte.Parse(BaseCommand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        byte A1 = byte.Parse(BaseCommand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        byte A2 = byte.Parse(BaseCommand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        byte[] Data = { 0 };
                        byte[] Cmd = { Func, A1, A2 };
                        // Serial transfers are tried up to five times through TransferSerialData.
                        if (PrinterInfo.Interface == PrinterInterface.Serial)
                        {
                            int Attempt = 0;
                            do
                            {
                                Attempt++;
                            } while ((TransferSerialData(ZaldefenIf, ref Cmd, 3, ref Data) == false) && (Attempt < 5));

                            if (Attempt > 4)
                            {
                                ZaldefenIf.Fini();
                                return false;
                            }
                        }
                        else
                        {
                            Index = ZaldefenIf.Transfer(mLanSetupInfo.GetTransferType(PrinterInfo), Cmd, 3, ref Data, 200);
                        }
                        AddTransferDelay(PrinterInfo);
                        // A Transfer result of -9 abandons the read.
                        if (Index == -9)
                        {
                            ZaldefenIf.Fini();
                            return false;
                        }
                        ZaldefenIf.Fini();
                        mSplitTemp[2] = ByteArrayToString(Data);
                        if (mCommonFunction.ImportXmlLatch == false)
                        {
                            mSplitTemp[4] = ByteArrayToString(Data);
                        }
                        DummyArr[Total] = string.Join(";", mSplitTemp);
                        Total++;

                        TempSelectedPrinterList = mBaseWindow.GetSelectedPrinterList();
                        // For Ethernet, the read at address 81 sets the current DHCP state, with
                        // 01 counted as on.
                        if (TempSelectedPrinterList[0].Interface == PrinterInterface.Ethernet && A2 == 0x81)
                        {
                            if (string.Compare(mSplitTemp[2], "01", true) == 0)
                            {
                                mEthernetInterfaceState.CurrentDHCP_state = true;
                            }
                            else
                            {
                                mEthernetInterfaceState.CurrentDHCP_state = false;
                            }
                        }
                    }
                    else
                    {
                        Content = mLimitation.GetHeaderCommand(mSplitTemp[1]);
                        if (string.Compare(Content, "", true) == 0)
                        {
                            MessageBox.Show(String.Format("Unknown setting address"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        // Get address 00 keeps the record unread.
                        if (string.Compare(mLimitation.GetGetAddress(), "00", true) == 0)
                        {
                            DummyArr[Total] = string.Join(";", mSplitTemp);
                            Total++;
                            continue;
                        }
                        // Get address E7 is not read over Ethernet.
                        if (string.Compare(mLimitation.GetGetAddress(), "E7", true) == 0)
                        {
                            TempSelectedPrinterList = mBaseWindow.GetSelectedPrinterList();
                            if (TempSelectedPrinterList[0].Interface == PrinterInterface.Ethernet)
                            {
                                DummyArr[Total] = string.Join(";", mSplitTemp);
                                Total++;
                                continue;
                            }
                        }

                        Content += mLimitation.GetGetAddress();

                        byte[] DataTemporary = new byte[Content.Length / 2];
                        int k = 0;
                        // Two hex characters per byte, since i advances twice per pass, e.g.
                        // "AB12" gives {0xAB, 0x12}.
                        for (int i = 0; i < Content.Length; i++)
                        {
                            DataTemporary[k] = byte.Parse(Content.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                            i++;
                            k++;
                        }
                        var Received = new byte[mLimitation.GetTotalResponse()];
                        Index = PrinterInfo.InitAsXXXX(ZaldefenIf);
                        if (Index != 0)
                        {
                            ZaldefenIf.Fini();
                            return false;
                        }
                        if (PrinterInfo.Interface == PrinterInterface.Serial)
                        {
                            bool Status = TransferSerialData(ZaldefenIf, ref DataTemporary, (uint)(Content.Length / 2), ref Received);
                            if (Status == false)
                            {
                                ZaldefenIf.Fini();
                                return false;
                            }
                        }
                        else
                        {
                            Index = ZaldefenIf.Transfer(mLanSetupInfo.GetTransferType(PrinterInfo), DataTemporary, ((uint)Content.Length / 2), ref Received, 200);
                            AddTransferDelay(PrinterInfo);
                            if (Index == -9)
                            {
                                ZaldefenIf.Fini();
                                return false;
                            }
                        }
                        ZaldefenIf.Fini();
                        mSplitTemp[2] = mLimitation.ConvertReceivedData(Received);
                        if (mCommonFunction.ImportXmlLatch == false)
                        {
                            mSplitTemp[4] = mLimitation.ConvertReceivedData(Received);
                        }
                        DummyArr[Total] = string.Join(";", mSplitTemp);
                        Total++;

                        TempSelectedPrinterList = mBaseWindow.GetSelectedPrinterList();
                        // For Ethernet, the value at get address F7 is stored as the current
                        // static IP, one of the addresses SendSetting pings.
                        if (TempSelectedPrinterList[0].Interface == PrinterInterface.Ethernet && string.Compare(mLimitation.GetGetAddress(), "F7", true) == 0)
                        {
                            mEthernetInterfaceState.CurrentStaticIpAddress = mSplitTemp[2];
                        }
                    }
                }
                mLanSetupInfo.Setting[Category].Clear();
                for (int i = 0; i < Total; i++)
                {
                    mLanSetupInfo.Setting[Category].Add(DummyArr[i]);
                }
            }
            var selectedPrinterList = mBaseWindow.GetSelectedPrinterList();
            if(selectedPrinterList[0].Interface == PrinterInterface.Ethernet)
            {
                // The connection address is taken as the DHCP address once: only when none is
                // known yet, DHCP is on, and it differs from the static address.
                if(mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS == false
                        && mEthernetInterfaceState.CurrentDHCP_state == true
                        && string.Compare(selectedPrinterList[0].EthernetInterface.EthernetInformation.IPAddress, mEthernetInterfaceState.CurrentStaticIpAddress,true) != 0)
                {
                    mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS = true;
                    mEthernetInterfaceState.DHCP_IP_ADDRESS = selectedPrinterList[0].EthernetInterface.EthernetInformation.IPAddress;
                }
            }
            else
            {
                // Non-Ethernet connections forget any DHCP address.
                mEthernetInterfaceState.IsHaveDHCP_IP_ADDRESS = false;
                mEthernetInterfaceState.DHCP_IP_ADDRESS = "0.0.0.0";
            }
            return true;
        }

        /// <summary>
        /// Refreshes the page from the printer when exactly one is selected: sets the model, loads
        /// its definition, reads values and redraws. With none selected the model box is unlocked;
        /// with more than one a message is shown and every printer is deselected.
        /// </summary>
        private void LoadOnePrinterData()
        {
            if (GetTotalSelectedPrinter() == 1)
            {
                if (IsUnknownPrinterDetected())
                {
                    mBaseWindow.LockCommunicationMode(false);
                    ContextMenuAction.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    return;
                }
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
                MessageBox.Show("Multiple interfaces selection are detected.\r\nApplication ignore the data from the printer.", 
                    "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                for (int x = 0; x < mBaseWindow.AllPrinterList.Count; x++)
                {
                    mBaseWindow.AllPrinterList[x].IsSelected = false;
                }
                mBaseWindow.UpdatePrinterListSelection();
            }
        }



        /// <summary>
        /// Builds the translation table from the embedded translation XML, copied through a
        /// temporary file that is deleted after parsing. On failure a message is shown and
        /// mTranslate keeps its previous value.
        /// </summary>
        private void ReadTranslateXml()
        {
            string xmlTranslate = PrinterConfiguration.PrinterConfigurationInformation.BaseXmlLink + "PrinterConfig_Translate.xml";
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var doc = new XmlDocument();
            doc.Load(asm.GetManifestResourceStream(xmlTranslate));
            doc.Save(PrinterConfiguration.PrinterConfigurationInformation.TempXml);

            if (ZALDEFENFile.IsExist(PrinterConfiguration.PrinterConfigurationInformation.TempXml) == false)
            {
                MessageBox.Show("No Translate File", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            XDocument XDoc;
            try
            {
                XDoc = XDocument.Load(PrinterConfiguration.PrinterConfigurationInformation.TempXml);
            }
            catch (Exception Exc)
            {

                MessageBox.Show(Exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            mTranslate = ZALDEFENCommon.ParseTranslateXML(XDoc.Element("Translate"));

            File.Delete(PrinterConfiguration.PrinterConfigurationInformation.TempXml);
        }
        #endregion

        /// <summary>
        /// Same check as IsUnknownPrinter with a different message.
        /// </summary>
        private bool IsUnknownPrinterDetected()
        {
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            var currentSelectedPrinter = mBaseWindow.GetSelectedPrinterList();
            foreach (var PrinterInfo in currentSelectedPrinter)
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
        /// Guard for the read menu item: false when nothing is selected, with a message, or when
        /// the single connected printer has an unknown type.
        /// </summary>
        private bool GetParamHandling()
        {
            if (IsNoPrinterSelected()) { return false; }
            if (GetTotalConnectedPrinter() == 1)
            {
                if (IsUnknownPrinterDetected())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts selected printers and returns in PrinterModel the model of the last one counted;
        /// an exception from the model lookup stops counting with a message.
        /// </summary>
        private int GetTotalConnectedPrinter(ref string PrinterModel)
        {
            int TotalConnected = 0;
            PrinterModel = "";
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            foreach (var PrinterInfo in mBaseWindow.GetSelectedPrinterList())
            {
                try
                {
                    PrinterModel = mLanSetupInfo.GetPrinterModel(PrinterInfo);
                    TotalConnected++;
                }
                catch
                {
                    MessageBox.Show(String.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }
            return TotalConnected;
        }

        private int GetTotalConnectedPrinter()
        {
            string PrinterModel = "";
            return GetTotalConnectedPrinter(ref PrinterModel);
        }

        /// <summary>
        /// Shows a message and returns true when the selection is empty.
        /// </summary>
        private bool IsNoPrinterSelected()
        {
            var ZaldefenIf = mBaseWindow.ZALDEFENInterface;
            if(mBaseWindow.GetSelectedPrinterList().Count == 0)
            {
                MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        #region Event Handling
        /// <summary>
        /// Opens the image's context menu on a left-button release, anchored to that image.
        /// </summary>
        private void ContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                ContextMenu MenuItem = (sender as Image).ContextMenu;
                MenuItem.PlacementTarget = (sender as Image);
                MenuItem.IsOpen = true;
            }
        }

        /// <summary>
        /// Dispatches the context menu by item name: read, send, import, export as XML, export as
        /// binary, and reset to defaults.
        /// </summary>
        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Name.Equals("MenuItemGetParameter"))
            {
                // Nothing is locked until the guard passes.
                if (GetParamHandling() == false) { return; }
                StkPnlListView.IsEnabled = false;
                mBaseWindow = (BaseWindow)Application.Current.MainWindow;
                mBaseWindow.LockCommunicationMode(true);
                // true asks before pending new values are overwritten.
                StartGetPrinterDataThread(true);
            }
            else if ((sender as MenuItem).Name.Equals("MenuItemSetParameter"))
            {
                if (IsNoPrinterSelected()) { return; }
                SendSetting();
            }
            else if ((sender as MenuItem).Name.Equals("MenuImportFromFile"))
            {
                OpenFileDialog OpenFileDialog = new OpenFileDialog();
                OpenFileDialog.Filter = "XML (*.xml)|*.xml";
                bool? result = OpenFileDialog.ShowDialog();
                if (result == true)
                {
                    // The latch is set only after a successful import, so later reads keep the
                    // imported values as new values.
                    if (ImportSettingXmlFile(OpenFileDialog.FileName) == true)
                    {
                        mCommonFunction.ImportXmlLatch = true;
                        MessageBox.Show("Settings Imported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportToFile"))
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                SaveFileDialog.Filter = "XML (*.xml)|*.xml";
                bool? result = SaveFileDialog.ShowDialog();
                if (result == true)
                {
                    if (ExportSettingsXmlFile(SaveFileDialog.FileName) == true)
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
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                SaveFileDialog.Filter = "bin (*.bin)|*.bin";
                bool? result = SaveFileDialog.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        string Command = "";
                        // The same bytes a send would use, two hex characters per byte.
                        Command = ComposeSettingCommand();
                        int Index = 0;
                        byte[] Cmd = new byte[Command.Length / 2];
                        for (int i = 0; i < Command.Length; i += 2)
                        {
                            Cmd[Index] = byte.Parse(Command.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                            Index++;
                        }
                        ZALDEFENFile.WriteBinary(SaveFileDialog.FileName, Cmd, false);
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
                // A reset needs the same confirmation as a read.
                if (CommonFunction.OverwriteSettingValuesInformation(ref mCommonFunction.ImportXmlLatch) == false) { return; }
                foreach (string Category in mLanSetupInfo.Category)
                {                    
                    int Total = 0;                    
                    string[] DummyArr = new string[50];
                    foreach (string Setting in mLanSetupInfo.Setting[Category])
                    {
                        mSplitTemp = Setting.Split(';');

                        // Copies field 3 (default) into field 4 (new) for every record except
                        // E7E4; DummyArr holds at most 50 records per category.
                        if(string.Compare(mSplitTemp[1], "E7E4", true) != 0)
                        {
                            mSplitTemp[4] = mSplitTemp[3];
                        }
                        DummyArr[Total] = string.Join(";", mSplitTemp);
                        Total++;
                    }                   
                    mLanSetupInfo.Setting[Category].Clear();
                    for (int i = 0; i < Total; i++)
                    {
                        mLanSetupInfo.Setting[Category].Add(DummyArr[i]);
                    }
                }
                UpdateParameterList();
                // The reset is flagged in the main menu at once rather than in BackMainPage.
                MainMenuUserControl.SetModificationIndicator(2);
            }
        }

        /// <summary>
        /// Shows or hides the progress bar and its text, passing false to
        /// CommonFunction.DisableCloseButton while busy and true when idle.
        /// </summary>
        private void SetProgressBarVisibility(bool IsVisible)
        {
            if (IsVisible)
            {
                LanProgressBar.Visibility = Visibility.Visible;
                LanProgressBarText.Visibility = Visibility.Visible;
                CommonFunction.DisableCloseButton(mBaseWindow,false);
            }
            else
            {
                LanProgressBar.Visibility = Visibility.Hidden;
                LanProgressBarText.Visibility = Visibility.Hidden;
                CommonFunction.DisableCloseButton(mBaseWindow, true);
            }
        }

        /// <summary>
        /// Values are published for export-all before asking, so they are kept even when the user
        /// stays on the page.
        /// </summary>
        private void BackImgClicked(object sender, MouseButtonEventArgs e)
        {
            StoreSettingsForExportAllSettings();
            if(GetTotalModifiedItem() != 0)
            {
                if (MessageBox.Show("There is modified printer settings.\r\nDo you want to close this page?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                    == MessageBoxResult.Yes)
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
        /// Only two models are offered, although ReadEmbeddedXmlFile handles five.
        /// </summary>
        private void LoadComboBoxPrinterModel()
        {
            ComboboxPrinter.Items.Add(mLanSetupInfo.GetPrinterModel(LanSetupInfo.PrinterModel.CLARA));
            ComboboxPrinter.Items.Add(mLanSetupInfo.GetPrinterModel(LanSetupInfo.PrinterModel.AMY));
        }

        /// <summary>
        /// Reloads the definition for the chosen model and redraws, or clears the rows when it
        /// cannot; while an import is in place ReadEmbeddedXmlFile returns true without reloading,
        /// so the list is only redrawn.
        /// </summary>
        private void ComboboxPrinter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReadEmbeddedXmlFile() == true)
            {
                UpdateParameterList();
                ScrollViewerList.ScrollToTop();
            }
            else
            {
                StkPnlListView.Children.Clear();
            }
        }

        #endregion


    }
}
