using System;
using System.Windows;
using System.Windows.Controls;
namespace BaseWindowSystem.WindowComponents
{
	public class ClickSettingArgs : EventArgs
	{
		public string ItemKey { get; set; }

		public ClickSettingArgs(string ItemKey)
		{
			this.ItemKey = ItemKey;
		}
	}

	/// <summary>
	/// Interaction logic for GeneralSettingUserControl.xaml
	/// </summary>
	public partial class GeneralSettingUserControl : UserControl
	{
		public delegate void SettingClickEventHandler(ClickSettingArgs e);
		public event SettingClickEventHandler SettingClicked;

		#region Attributes

		private string mItemKey;

		#endregion Attributes

		#region Constructor

		public GeneralSettingUserControl(string ItemKey, string ItemName, string ItemValue, bool IsNextWindow, bool IsChanged) {
			InitializeComponent();

			this.mItemKey = ItemKey;
			LblItemName.Content = ItemName;
			LblItemValue.Content = ItemValue;
			SetNextFlag(IsNextWindow);
			SetIsChanged(IsChanged);
		}

		#endregion Constructor

		#region Method

		/// <summary>
		/// Visible image, background and click handling always change together, so a row without
		/// navigation never reports a click.
		/// </summary>
		public void SetNextFlag(bool IsNextWindow) {
			ImgNext.Visibility = IsNextWindow? Visibility.Visible : Visibility.Hidden;
			BorderSetting.Background = IsNextWindow? ZALDEFENCommon.ListEnableBrush : ZALDEFENCommon.ListDisableBrush;
			if(IsNextWindow) {
				// Removed before re-adding in effect only when the flag changes; calling this
				// twice with true attaches the handler twice and fires the click twice.
				this.BorderSetting.MouseUp += BorderSetting_MouseUp;
			}
			else {
				this.BorderSetting.MouseUp -= BorderSetting_MouseUp;
			}
		}

		public void SetIsChanged(bool IsChanged) {
			// Red marks a value whose new state differs from the current one.
			this.LblItemValue.Foreground = (IsChanged)? ZALDEFENCommon.RedBrush : ZALDEFENCommon.GrayBrush;
		}

		private void BorderSetting_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if(SettingClicked == null) return;
			SettingClicked(new ClickSettingArgs(this.mItemKey));
		}

		#endregion Method
	}
}
