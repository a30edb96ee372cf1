using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BaseWindowSystem.WindowComponents
{
	public class ClickItemEventArgs : EventArgs
	{
		public Dictionary<string, string> Setting { get; set; }

		public ClickItemEventArgs(Dictionary<string, string> Setting)
		{
			this.Setting = Setting;
		}
	}

	/// <summary>
	/// Interaction logic for GeneralListUserControl.xaml
	/// </summary>
	public partial class GeneralListUserControl : UserControl
	{
		public delegate void ListItemClickEventHandler(ClickItemEventArgs e);
		public event ListItemClickEventHandler ListItemClicked; 

		#region Attributes

		private Dictionary<string, List<GeneralSettingUserControl>> mSettingUCDict;

		#endregion Attributes

		#region Property

		public GeneralListSettings AllSettings { get; set; }
		public string PageName { get; set; }
		public bool IsSectionSwitchEnable { get; set; }
		public Dictionary<string, string> TranslateDictionary { get; set; }

		#endregion Property

		#region Constructor

		/// <summary>
		/// Builds every section of PageName at once; AllSettings must hold PageName in SectionOrder
		/// and SectionIsEnable, or the dictionary lookups throw.
		/// </summary>
		public GeneralListUserControl(string PageName, bool IsSectionSwitchEnable, GeneralListSettings AllSettings, Dictionary<string, string> TranslateDictionary = null) {
			InitializeComponent();

			this.PageName = PageName;
			this.AllSettings = AllSettings;
			this.IsSectionSwitchEnable = IsSectionSwitchEnable;
			this.TranslateDictionary = TranslateDictionary;

			this.mSettingUCDict = new Dictionary<string, List<GeneralSettingUserControl>>();
			UpdateComponent();
		}

		#endregion Constructor

		#region Method

		public void UpdateListView(string PageName, GeneralListSettings AllSettings) {
			this.PageName = PageName;
			this.AllSettings = AllSettings;
			UpdateComponent();
		}
		
		/// <summary>
		/// A null argument keeps the current settings and only rebuilds the rows.
		/// </summary>
		public void UpdateListView(GeneralListSettings AllSettings = null) {
			if(AllSettings != null) {
				this.AllSettings = AllSettings;
			}
			UpdateComponent();
		}

		private void GeneralSettingUserControl_SettingClicked(ClickSettingArgs e) {
			if(ListItemClicked == null) return;
			// ItemKey is the setting's "name" value, so this lookup assumes SettingDict is keyed
			// by that same name.
			ListItemClicked(new ClickItemEventArgs(AllSettings.SettingDict[e.ItemKey]));
		}
		
		private void GeneralSectionUserControl_SectionClicked(ClickSectionArgs e) {
			// Toggles navigation on the already built rows of that section only; it does not
			// change SectionIsEnable, so a later rebuild restores the stored state.
			foreach(GeneralSettingUserControl singleSettingUserControl in mSettingUCDict[e.ItemKey]) {
				singleSettingUserControl.SetNextFlag(e.IsChecked);
			}
		}

		private void UpdateComponent() {
			// Both the panel and the key map are cleared first, because section keys are added to
			// the map and a second Add with the same key would throw.
			StkPnlListView.Children.Clear();
			mSettingUCDict.Clear();

			for(int sectionIndex = 0; sectionIndex < AllSettings.SectionOrder[this.PageName].Count; sectionIndex++) {
				string sectionKey = AllSettings.SectionOrder[this.PageName][sectionIndex];
				// SectionIsEnable is read by position, so it must stay the same length and order
				// as SectionOrder for the page.
				bool sectionIsEnable = AllSettings.SectionIsEnable[PageName][sectionIndex];

				GeneralSectionUserControl singleSectionUserControl = new GeneralSectionUserControl(sectionKey, ZALDEFENCommon.Msg(sectionKey, null), IsSectionSwitchEnable, sectionIsEnable);
				singleSectionUserControl.SectionClicked += GeneralSectionUserControl_SectionClicked;
				StkPnlListView.Children.Add(singleSectionUserControl);

				mSettingUCDict.Add(sectionKey, new List<GeneralSettingUserControl>());
				foreach(string settingKey in AllSettings.SettingOrder[sectionKey]) {
					Dictionary<string, string> settingDict = AllSettings.SettingDict[settingKey];
					// Navigation needs the section to be on, or switching to be off altogether,
					// and the setting to lack "readonly" or have it not equal to "true".
					bool settingIsNextWindow = (sectionIsEnable || (IsSectionSwitchEnable == false)) && ((settingDict.ContainsKey("readonly") == false) || !settingDict["readonly"].Equals("true"));
					// "new" and "current" must both be present; a row counts as changed whenever
					// the two strings differ.
					bool settingIsChanged = !settingDict["new"].Equals(settingDict["current"]);

					GeneralSettingUserControl singleSettingUserControl = new GeneralSettingUserControl(settingDict["name"], ZALDEFENCommon.Msg(settingDict["name"], this.TranslateDictionary), GetItemValue(settingDict), settingIsNextWindow, settingIsChanged);
					singleSettingUserControl.SettingClicked += GeneralSettingUserControl_SettingClicked;
					StkPnlListView.Children.Add(singleSettingUserControl);
					mSettingUCDict[sectionKey].Add(singleSettingUserControl);
				}
			}
		}

		/// <summary>
		/// Builds the shown text as value + " (unit)" + default marker, e.g. "10 (ms)" followed by
		/// the translated "default" when new equals default.
		/// </summary>
		private string GetItemValue(Dictionary<string, string> Setting) {
			string unit = !Setting.ContainsKey("unit")? "" : " (" + (ZALDEFENCommon.Msg(Setting["unit"], TranslateDictionary)) + ")";
			string defaultPrefix = ZALDEFENCommon.Msg("default", TranslateDictionary);
			if(!(Setting.ContainsKey("default") && Setting["new"].Equals(Setting["default"]))) {
				defaultPrefix = "";
			}

			string itemShowText = Setting["new"];
			// Types 0, 2, 4 and 5 show the one sub-list entry matching the new value.
			if(System.Text.RegularExpressions.Regex.IsMatch(Setting["type"], "^[0245]$")) {
				itemShowText = ZALDEFENCommon.Msg(this.AllSettings.GetSubListKey(Setting["new"], Setting["subList"]), TranslateDictionary);
			}
			else if(Setting["type"].Equals("1")) {
				List<string> subListArray = new List<string>(Setting["subList"].Split('\n'));
				itemShowText = "";
				foreach(string subListKey in subListArray) {
					// Type 1 is a hex bit mask: an entry is listed when all bits of the entry
					// are set in the new value, e.g. entry 1 with new 3 matches since 1 & 3 == 1.
					if((long.Parse(subListKey, System.Globalization.NumberStyles.HexNumber) & long.Parse(Setting["new"], System.Globalization.NumberStyles.HexNumber)) == long.Parse(subListKey, System.Globalization.NumberStyles.HexNumber)) {
						itemShowText += ZALDEFENCommon.Msg(this.AllSettings.GetSubListKey(subListKey, Setting["subList"]), TranslateDictionary) + ", ";
					}
				}
				// Removes the trailing ", "; with no match the text stays empty.
				if(itemShowText.Length >= 2) {
					itemShowText = itemShowText.Substring(0, itemShowText.Length - 2);
				}
			}
			else if(Setting["type"].Equals("3")) {
				// Type 3 lists every sub-list entry regardless of the new value.
				List<string> subListArray = new List<string>(Setting["subList"].Split('\n'));
				itemShowText = "";
				foreach(string subListKey in subListArray) {
					itemShowText += ZALDEFENCommon.Msg(this.AllSettings.GetSubListKey(subListKey, Setting["subList"]), TranslateDictionary) + ", ";
				}
				// Runs unguarded, relying on Split always giving at least one entry so the text
				// ends in ", ".
				itemShowText = itemShowText.Substring(0, itemShowText.Length - 2);
			}
			return itemShowText + unit + defaultPrefix;
		}

		#endregion Method
	}
}
