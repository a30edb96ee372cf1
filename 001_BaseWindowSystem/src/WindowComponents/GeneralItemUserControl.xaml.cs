using System.Windows;
using System.Windows.Controls;
namespace BaseWindowSystem.WindowComponents
{
	/// <summary>
	/// Interaction logic for GeneralItemUserControl.xaml
	/// </summary>
	public partial class GeneralItemUserControl : UserControl
	{
		public delegate void ItemClickEventHandler(ClickSettingArgs e);
		public event ItemClickEventHandler ItemClicked;


		#region Property

		public string ItemKey { get; set; }

		#endregion Property


		#region Constructor

		/// <summary>
		/// One tick-able row; clicks are reported with ItemKey only, so the listener must map the
		/// key back to its own data.
		/// </summary>
		public GeneralItemUserControl(string ItemKey, string ItemName, bool IsTicked)
		{
			InitializeComponent();

			this.ItemKey = ItemKey;
			LblItemName.Content = ItemName;
			SetTicked(IsTicked);
		}

		#endregion Constructor


		#region Method
		
		public void SetTicked(bool IsTicked) {
			ImgTick.Visibility = IsTicked ? Visibility.Visible : Visibility.Hidden;
		}

		private void BorderItem_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// Without a subscriber the click is dropped silently.
			if(ItemClicked == null) return;
			ItemClicked(new ClickSettingArgs(this.ItemKey));
		}

		#endregion Method
	}
}
