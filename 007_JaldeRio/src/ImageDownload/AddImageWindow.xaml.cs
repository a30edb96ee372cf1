using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using BaseWindowSystem;
using ValviRia;
using EvveNex;

namespace JaldeRio.ImageDownload
{
	public partial class AddImageWindow : Window
	{
		private DownloadLogoParameter mParameter { get; set; }
		private string mFileName { get; set; }
		private List<int[]> mOccupiedKeyCodes { get; set; }
		private bool mIsAddMode { get; set; }
		private bool mIsCommunication { get; set; }  // 通信状態

		private BaseWindowSystem.PrinterInformation mPrinterInfo { get; set; }
		private ValviRia.ZALDEFENInterface mZaldefenIf { get; set; }
		private Limitation mLimitation { get; set;}

		private uint mLastKc1Value = 32;
		private uint mLastKc2Value = 32;
		private uint mLastTHValue = 128;

		public DownloadLogoParameter LogoParameter
		{
			get { return mParameter; }
		}
		public MessageBoxResult Result
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AddImageWindow(DownloadLogoParameter LogoParameter, string FileName, List<Int32[]> OccupiedKeyCodes, Boolean IsAddMode, PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ZALDEFENLog ZaldefenLog)
		{
			InitializeComponent();

			mParameter = LogoParameter;
			mFileName = FileName;
			mOccupiedKeyCodes = OccupiedKeyCodes;
			mIsAddMode = IsAddMode;
			PrintButton.IsEnabled = ((mPrinterInfo = PrinterInfo) != null);
			mZaldefenIf = ZaldefenIf;
			mLimitation = new Limitation(ZaldefenLog);

		}

		/// <summary>
		/// An empty string counts as digits only, so empty key and threshold text get through the
		/// digit checks.
		/// </summary>
		private Boolean IsDigitsOnly(String Str)
		{
			foreach (char ch in Str)
			{
				if (ch < '0' || ch > '9')
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 入力された文字列を比較
		/// </summary>
		private Boolean IsKeyCodeAlreadyReserved(String Key1, String Key2)
		{
			Boolean hasConflict = false; // 文字列が存在しているかどうか？

			foreach (int[] array in mOccupiedKeyCodes)
			{
				if (array[0].ToString() == Key1 && array[1].ToString() == Key2)
				{
					hasConflict = true;
					break;
				}
			}

			return hasConflict;
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Add mode resets both key parts to 32, the bottom of the 32..126 range offered in the
			// key lists.
			mParameter.Key1 = mIsAddMode ? 32u : mParameter.Key1;
			mParameter.Key2 = mIsAddMode ? 32u : mParameter.Key2;

			for (int i = 32; i <= 126; i++)
			{
				this.Key1ComboBox.Items.Add(i);
				this.Key2ComboBox.Items.Add(i);
			}

			this.Key1ComboBox.Text = mParameter.Key1.ToString();
			this.Key2ComboBox.Text = mParameter.Key2.ToString();

			this.DestinationComboBox.ItemsSource = new String[] { "Flash Memory", "RAM Memory" };
			this.DestinationComboBox.SelectedIndex = (int)mParameter.Memory;

			this.ConversionComboBox.ItemsSource = new String[] {
				"Grayscale",
				"Dispersed Ordered Dither",
				"Clustered Ordered Dither",
				"Error Diffusion",
				"Threshold"
			};
			this.ConversionComboBox.SelectedIndex = (int)mParameter.Conversion;

			// Preview conversion width is fixed at 576 here and in the other preview handlers;
			// only the print path picks 512 for the SA_T10_FA type.
			var converter = new ZALDEFENImageConvertor(mFileName, 576);

			// 画像ファイル参照
			PreviewImage.Source = converter.GetConvertImage(mParameter.Conversion, 128); 
			KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Hidden;

			ThresholdSlider.Value = mParameter.MonoConvTHValue;

			Boolean isKeyCodeFound = false;

			// Scans key pairs in order 32-32, 32-33 ... 126-126 and takes the first pair not in
			// mOccupiedKeyCodes. Setting the combo text fires ComboBox_Text_Changed, which redoes
			// the occupied check.
			if (mIsAddMode)
			{
				foreach (int v1 in this.Key1ComboBox.Items)
				{
					foreach (int v2 in this.Key2ComboBox.Items)
					{
						if (!IsKeyCodeAlreadyReserved(v1.ToString(), v2.ToString()))
						{
							this.Key1ComboBox.Text = v1.ToString();
							this.Key2ComboBox.Text = v2.ToString();
							isKeyCodeFound = true;
							break;
						}
					}
					if (isKeyCodeFound)
					{
						break;
					}
				}
				// Every one of the 95 x 95 pairs is occupied, so adding is blocked.
				if(!isKeyCodeFound)
				{
					KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Visible;
					this.OkButton.IsEnabled = false;	// OKボタン
				}
			}

			this.OkButton.Content = (mIsAddMode ? "Add" : "Set");
		}

		/// <summary>
		/// ボタン押下
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// 通信中は何もしない
			if (mIsCommunication)
			{
				return;
			}

			if ((sender as Button).Equals(OkButton))		// OKボタン
			{
				try
				{
					// An empty or non-numeric key text throws here and ends in the "Invalid
					// parameter" message.
					mParameter.Key1 = Convert.ToUInt16(Key1ComboBox.Text);
					mParameter.Key2 = Convert.ToUInt16(Key2ComboBox.Text);

					// The label is the only record of a clash when OK is pressed, so the
					// text-change and lost-focus handlers must keep it current.
					if(KeyCodeInformationLabel.Visibility == System.Windows.Visibility.Visible)
					{
						MessageBox.Show("Key Code is already occupied. Please select other key.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					mParameter.Memory = (MemoryDestination)this.DestinationComboBox.SelectedIndex;
					mParameter.Conversion = (RegisterColor)this.ConversionComboBox.SelectedIndex;
					// Thresholdが選択されている場合のみスライダーの値を参照する
					mParameter.MonoConvTHValue = (this.ConversionComboBox.SelectedIndex == 4 ? (Byte)ThresholdSlider.Value : (Byte)128);
					Result = MessageBoxResult.OK;
					Close();
				}
				catch
				{
					MessageBox.Show("Invalid parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else if ((sender as Button).Equals(PrintButton))	// プリントボタン
			{
				RegisterColor currentConversion = (RegisterColor)this.ConversionComboBox.SelectedIndex;
				// Set before the worker starts so repeat clicks return at the top; it is cleared
				// in the finally block, and also in the unsupported-command branch.
				mIsCommunication = true;
				// Slider and combo values are read on the UI thread, because the worker cannot
				// touch controls.
				Byte threshold = (Byte)this.ThresholdSlider.Value;
				_ = Task.Run(() =>
				{
					try
					{
						ZALDEFENImageConvertor converter = null;

						Int32 limit = (mPrinterInfo.Type == PrinterType.Clara) ? 512 : 576;
						converter = new ZALDEFENImageConvertor(mFileName, limit);
						// 取得するだけでよい
						_ = converter.GetConvertImage(currentConversion, threshold);

						/************************************************************************/
						/* 登録画像のプリント														*/
						/************************************************************************/
						ParameterOption registerConfigration = new ParameterOption();
						registerConfigration.PrintImageBufferParameters = new PrintImageBufferParameter();

						Byte[] outputCommand = mLimitation.GetOutputCommand(MethodType.PrintImage, mPrinterInfo.Type, converter, registerConfigration);
						if (outputCommand == null)
						{
							this.Dispatcher.Invoke(new Action(() =>
							{
								MessageBox.Show("This feature is not supported", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
								mIsCommunication = false;
								return;
							}));
							return;
						}

						// 送信数を取得
						Int32 predictedCount = mLimitation.GetPredictedSendingCount(mPrinterInfo, outputCommand);
						// Zero sends is treated as a communication failure and reported through
						// the catch block.
						if (predictedCount == 0)
						{
							throw new Exception("Unable to communicate with the printer");
						}

						this.Dispatcher.Invoke(new Action(() =>
						{
							return;
						}));

						// Sends one part per index from 0 to predictedCount - 1, in order.
						for (Int32 i = 0; i < predictedCount; i++)
						{
							mLimitation.SendProcedure(mPrinterInfo, mZaldefenIf, i, outputCommand);
							this.Dispatcher.Invoke(new Action(() =>
							{
								return;
							}));
						}
						return;
					}
					catch (Exception err)
					{
						this.Dispatcher.Invoke(new Action(() =>
						{
							MessageBox.Show(this.Owner, err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}));
					}
					finally
					{
						// Runs on success, on failure and after the unsupported-command return
						// alike.
						mZaldefenIf.Fini();
						mIsCommunication = false;
					}
				});
			}
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 変換方法が選択されたらプレビュー更新
			if ((sender as ComboBox).Equals(ConversionComboBox) && ConversionComboBox.SelectedIndex != -1)
			{
				this.ThresholdSlider.Visibility = (this.ConversionComboBox.SelectedIndex == 4 ? Visibility.Visible : Visibility.Hidden);
				this.ThresholdTextBox.Visibility = (this.ConversionComboBox.SelectedIndex == 4 ? Visibility.Visible : Visibility.Hidden);

				Byte threshold = (ConversionComboBox.SelectedIndex == 4 ? Convert.ToByte(this.ThresholdSlider.Value) : (Byte)128);
				var converter = new ZALDEFENImageConvertor(mFileName, 576);
				PreviewImage.Source = converter.GetConvertImage((RegisterColor)this.ConversionComboBox.SelectedIndex, threshold);
			}
		}




		/// <summary>
		/// Key1 and Key2 branches are the same apart from which last-good value they use.
		/// </summary>
		private void ComboBox_Text_Changed(object sender, TextChangedEventArgs e)
		{
			ComboBox c = sender as ComboBox;
			if (c == null)
			{
				return;
			}
			// 文字入力の手入力の場合に制御
			if (c.Name.Equals("Key1ComboBox"))
			{
				// Over three characters is past any value in 32..126, so the text goes back to the
				// last good value with the caret at the end.
				if (c.Text.Length > 3)
				{
					// 保存済み数値を入力属性に設定
					c.Text = mLastKc1Value.ToString();
					TextBox tb1 = c.Template.FindName("PART_EditableTextBox", c) as TextBox;
					tb1.CaretIndex = c.Text.Length;
					return;   
				}

				if (!IsDigitsOnly(c.Text))
				{
					// 保存済み数値を入力属性に設定
					c.Text = mLastKc1Value.ToString();
				}
				// 空文字は除き、数値の入力範囲チェック（範囲外値は最大値または最小値をそれぞれ設定し属性更新）
				else if (c.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(32, Convert.ToUInt32(c.Text), 126))
				{
					if (Convert.ToUInt32(c.Text) < 32)
					{
						mLastKc1Value = 32;
					}
					else
					{
						mLastKc1Value = 126;
					}
				}
				else
				{
					try
					{
						mLastKc1Value = Convert.ToUInt32(c.Text);
					}
					catch
					{
						mLastKc1Value = 32;
					}
				}

				c.Text = c.Text.Replace(" ", "");

				TextBox tb = c.Template.FindName("PART_EditableTextBox", c) as TextBox;
				tb.CaretIndex = c.Text.Length;

				KeyCodeInformationLabel.Visibility = Visibility.Hidden;
				OkButton.IsEnabled = true;
				// Empty text skips the clash check, because Convert.ToInt16 would throw on it.
				if(this.Key1ComboBox.Text == String.Empty || this.Key2ComboBox.Text == String.Empty)
				{
					return;
				}
				foreach (int[] occupiedKeyCode in mOccupiedKeyCodes)
				{
					// Checks the pair formed by both combos, whichever one changed.
					if (occupiedKeyCode[0] == Convert.ToInt16(this.Key1ComboBox.Text) && occupiedKeyCode[1] == Convert.ToInt16(this.Key2ComboBox.Text))
					{
						KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Visible;
						OkButton.IsEnabled = false;
						break;
					}
				}
			}
			else if (c.Name.Equals("Key2ComboBox"))
			{
				if (c.Text.Length > 3)
				{
					// 保存済み数値を入力属性に設定
					c.Text = mLastKc2Value.ToString();
					TextBox tb1 = c.Template.FindName("PART_EditableTextBox", c) as TextBox;
					tb1.CaretIndex = c.Text.Length;
					return;   
				}

				if (!IsDigitsOnly(c.Text))
				{
					// 保存済み数値を入力属性に設定
					c.Text = mLastKc2Value.ToString();
				}
				// 空文字は除き、数値の入力範囲チェック（範囲外値は最大値または最小値をそれぞれ設定し属性更新）
				else if (c.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(32, Convert.ToUInt32(c.Text), 126))
				{
					if (Convert.ToUInt32(c.Text) < 32)
					{
						mLastKc2Value = 32;
					}
					else
					{
						mLastKc2Value = 126;
					}
				}
				else
				{
					try
					{
						mLastKc2Value = Convert.ToUInt32(c.Text);
					}
					catch
					{
						mLastKc2Value = 32;
					}
				}

				c.Text = c.Text.Replace(" ", "");

				TextBox tb = c.Template.FindName("PART_EditableTextBox", c) as TextBox;
				tb.CaretIndex = c.Text.Length;

				KeyCodeInformationLabel.Visibility = Visibility.Hidden;
				OkButton.IsEnabled = true;
				if (this.Key1ComboBox.Text == String.Empty || this.Key2ComboBox.Text == String.Empty)
				{
					return;
				}
				foreach (int[] occupiedKeyCode in mOccupiedKeyCodes)
				{
					if (occupiedKeyCode[0] == Convert.ToInt16(this.Key1ComboBox.Text) && occupiedKeyCode[1] == Convert.ToInt16(this.Key2ComboBox.Text))
					{
						KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Visible;
						OkButton.IsEnabled = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Unlike typing, losing focus puts the last good value back into the box when the text is
		/// out of range.
		/// </summary>
		private void CB_Control_Lost_Focus(object sender, RoutedEventArgs e)
		{
			ComboBox c = sender as ComboBox;
			if (c != null)
			{
				if (c.Name.Equals("Key1ComboBox"))
				{
					if ( !IsDigitsOnly(c.Text) )
					{
						// 保存済み数値を入力属性に設定
						c.Text = mLastKc1Value.ToString();
					}
					// 空文字は除き、数値の入力範囲チェック
					else if (c.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(32, Convert.ToUInt32(c.Text), 126))
					{
						// 保存済み数値を入力属性に設定
						c.Text = mLastKc1Value.ToString();
					}
					else
					{
						try
						{
							mLastKc1Value = Convert.ToUInt32(c.Text);
						}
						catch
						{
							mLastKc1Value = 32;
							c.Text = mLastKc1Value.ToString();
						}
					}

					c.Text = c.Text.Replace(" ", "");

					KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Hidden;
					OkButton.IsEnabled = true;
					foreach (int[] occupiedKeyCode in mOccupiedKeyCodes)
					{
						if (occupiedKeyCode[0] == Convert.ToInt16(this.Key1ComboBox.Text) && occupiedKeyCode[1] == Convert.ToInt16(this.Key2ComboBox.Text))
						{
							KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Visible;
							OkButton.IsEnabled = false;
							break;
						}
					}
				}
				else if (c.Name.Equals("Key2ComboBox"))
				{
					if (!IsDigitsOnly(c.Text))
					{
						// 保存済み数値を入力属性に設定
						c.Text = mLastKc2Value.ToString();
					}
					// 空文字は除き、数値の入力範囲チェック
					else if (c.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(32, Convert.ToUInt32(c.Text), 126))
					{
						// 保存済み数値を入力属性に設定
						c.Text = mLastKc2Value.ToString();
					}
					else
					{
						try
						{
							mLastKc2Value = Convert.ToUInt32(c.Text);
						}
						catch
						{
							mLastKc2Value = 32;
							c.Text = mLastKc2Value.ToString();
						}
					}

					c.Text = c.Text.Replace(" ", "");

					KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Hidden;
					OkButton.IsEnabled = true;
					foreach (int[] occupiedKeyCode in mOccupiedKeyCodes)
					{
						if (occupiedKeyCode[0] == Convert.ToInt16(this.Key1ComboBox.Text) && occupiedKeyCode[1] == Convert.ToInt16(this.Key2ComboBox.Text))
						{
							KeyCodeInformationLabel.Visibility = System.Windows.Visibility.Visible;
							OkButton.IsEnabled = false;
							break;
						}
					}
				}
			}
		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			try
			{
				// The slider only affects the preview when Threshold is selected; errors from the
				// conversion are ignored.
				Byte threshold = (this.ConversionComboBox.SelectedIndex == 4 ? Convert.ToByte(this.ThresholdSlider.Value) : (Byte)128);
				var converter = new ZALDEFENImageConvertor(mFileName, 576);
				PreviewImage.Source = converter.GetConvertImage((RegisterColor)this.ConversionComboBox.SelectedIndex, threshold);
			}
			catch
			{
			}
		}

		private void TextBox_Text_Changed(object sender, TextChangedEventArgs e)
		{
			TextBox t = sender as TextBox;
			if(t == null)
			{
				return;
			}
			// 文字入力の手入力の場合に制御
			if (t.Name.Equals("ThresholdTextBox"))
			{
				// Three characters cover the 1..255 range; longer text goes back to the last good
				// value.
				if(t.Text.Length > 3)
				{
					// 保存済み数値を入力属性に設定
					t.Text = mLastTHValue.ToString();
					t.CaretIndex = t.Text.Length;
					return;	// リターン
				}

				if (!IsDigitsOnly(t.Text))
				{
					// 保存済み数値を入力属性に設定
					t.Text = mLastTHValue.ToString();
				}
				// 空文字は除き、数値の入力範囲チェック（範囲外値は最大値または最小値をそれぞれ設定し属性更新）
				else if (t.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(1, Convert.ToUInt32(t.Text), 255))
				{
					if (Convert.ToUInt32(t.Text) < 1)
					{
						mLastTHValue = 1;
					}
					else
					{
						mLastTHValue = 255;
					}
				}
				else
				{
					try
					{
						mLastTHValue = Convert.ToUInt32(t.Text);
					}
					catch
					{
						mLastTHValue = 128;
					}
				}

				t.Text = t.Text.Replace(" ", "");

				t.CaretIndex = t.Text.Length;

				// Thresholdの場合はスライダーに表示
				try
				{
					// Pushing the value back to the slider refreshes the preview through
					// Slider_ValueChanged. The text box is bound to the slider value, so both stay
					// in step.
					Byte threshold = (this.ConversionComboBox.SelectedIndex == 4 ? Convert.ToByte(this.ThresholdTextBox.Text) : (Byte)128);
					this.ThresholdSlider.Value = threshold;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Restores the last good threshold when the text is non-numeric or outside 1..255.
		/// </summary>
		private void TB_Control_Lost_Focus(object sender, RoutedEventArgs e)
		{
			TextBox t = sender as TextBox;
			if (t != null)
			{
				if (t.Name.Equals("ThresholdTextBox"))
				{
					if (!IsDigitsOnly(t.Text))
					{
						// 保存済み数値を入力属性に設定
						t.Text = mLastTHValue.ToString();
					}
					// 空文字は除き、数値の入力範囲チェック
					else if (t.Text != String.Empty && !BaseWindowSystem.ZALDEFENCommon.IsWithInRange(1, Convert.ToUInt32(t.Text), 255))
					{
						t.Text = mLastTHValue.ToString();
					}
					else
					{
						try
						{
							mLastTHValue = Convert.ToUInt32(t.Text);
						}
						catch
						{
							mLastTHValue = 128;
							t.Text = mLastTHValue.ToString();
						}
					}

					t.Text = t.Text.Replace(" ", "");
				}
			}
		}
	}
}
