using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace BaseWindowSystem.WindowComponents
{
	/// <summary>
	/// Interaction logic for GeneralPageUserConntrol.xaml
	/// </summary>
	public partial class GeneralPageUserConntrol : UserControl
	{
		public delegate void ListItemClickEventHandler(ClickItemEventArgs e);
		public event ListItemClickEventHandler ListItemClicked;

		private List<GeneralListUserControl> mGeneralListUCList;

		#region Property

		public Dictionary<string, string> TranslateDictionary { get; set; }
		public bool IsSectionSwitch { get; set; }

		#endregion Property

		#region Constructor

		/// <summary>
		/// One tab per entry of PageOrder, each tab holding a list built for that page; the page
		/// name also becomes the tab's Name, so it must be a valid element name.
		/// </summary>
		public GeneralPageUserConntrol(GeneralListSettings AllSettings, bool IsSectionSwitch, Dictionary<string, string> TranslateDictionary = null) {
			InitializeComponent();

			this.TranslateDictionary = TranslateDictionary;
			this.IsSectionSwitch = IsSectionSwitch;

			mGeneralListUCList = new List<GeneralListUserControl>();
			foreach(string pageName in AllSettings.PageOrder) {
				TabItem singleTabItem = new TabItem();
				singleTabItem.Header = ZALDEFENCommon.Msg(pageName, this.TranslateDictionary);
				singleTabItem.Name = pageName;
				GeneralListUserControl generalListUC = new GeneralListUserControl(pageName, IsSectionSwitch, AllSettings, this.TranslateDictionary);
				generalListUC.ListItemClicked += GeneralListUserControl_ListItemClicked;
				singleTabItem.Content = generalListUC;
				mGeneralListUCList.Add(generalListUC);
				this.TabCtrlPage.Items.Add(singleTabItem);
			}
		}

		#endregion Constructor

		#region Method

		public void UpdateList(GeneralListSettings AllSettings) {
			// With no pages the existing tabs are left unchanged.
			if(AllSettings.PageOrder.Count == 0) return;
			// Only refreshes the lists made in the constructor; pages added to AllSettings later
			// get no tab, and each list must still find its own page in the new settings.
			foreach(GeneralListUserControl singleListUC in mGeneralListUCList) {
				singleListUC.UpdateListView(singleListUC.PageName, AllSettings);
			}
		}

		/// <summary>
		/// Passes a setting click from any tab up to the page's own listeners unchanged.
		/// </summary>
		private void GeneralListUserControl_ListItemClicked(ClickItemEventArgs e) {
			if(ListItemClicked == null) return;
			ListItemClicked(e);
		}

		#endregion Method
	}
}
