using System;
using System.Windows;
using System.Windows.Controls;
namespace BaseWindowSystem.WindowComponents
{
	public class ClickSectionArgs : EventArgs
	{
		public string ItemKey { get; set; }
		public bool IsChecked { get; set; }
	}

	/// <summary>
	/// Interaction logic for GeneralSectionUserControl.xaml
	/// </summary>
	public partial class GeneralSectionUserControl : UserControl
	{
		public delegate void SectionClickEventHandler(ClickSectionArgs e);
		public event SectionClickEventHandler SectionClicked;

		#region Attributes

		private string mItemKey;

		#endregion Attributes
		
		#region Constructor

		public GeneralSectionUserControl(string ItemKey, string SectionName, bool IsSectionSwitchEnable, bool IsSectionSwitchStatus) {
			InitializeComponent();

			this.mItemKey = ItemKey;
			LblSection.Content = SectionName;
			// Hidden rather than Collapsed, so the label layout keeps the same width whether or
			// not switching is allowed.
			ChkBoxSection.Visibility = IsSectionSwitchEnable? Visibility.Visible : Visibility.Hidden;
			ChkBoxSection.IsChecked = IsSectionSwitchStatus;
		}

		#endregion Constructor

		#region Method

		private void ChkBoxSection_Clicked(object sender, RoutedEventArgs e) {
			if(SectionClicked != null) {
				ClickSectionArgs arg = new ClickSectionArgs();
				arg.ItemKey = this.mItemKey;
				// The box is a two-state CheckBox set from a bool, so IsChecked is taken as not
				// null here.
				arg.IsChecked = (bool)ChkBoxSection.IsChecked;
				SectionClicked(arg);
			}
		}

		#endregion Method
	}
}
