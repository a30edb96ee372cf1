using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BaseWindowSystem.WindowComponents
{
    /// <summary>
    /// SubTextInputWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SubTextInputWindow : Window
    {
        public Dictionary<string, string> Setting { get; set; }
        public Dictionary<string, string> TranslateDictionary { get; set; }

        /// <summary>
        /// Setting is shared with the caller and must hold "name"; "new" is written back into it
        /// only when OK is pressed with a valid value.
        /// </summary>
        public SubTextInputWindow(Dictionary<string, string> Setting, SolidColorBrush OKBtnBGColor, Dictionary<string, string> TranslateDictionary = null)
        {
            InitializeComponent();

            this.Setting = Setting;
            this.TranslateDictionary = TranslateDictionary;

            Title = ZALDEFENCommon.Msg(Setting["name"], TranslateDictionary);
            BtnOK.Background = OKBtnBGColor;

            string Unit = Setting.ContainsKey("unit") ? " (" + ZALDEFENCommon.Msg(Setting["unit"], TranslateDictionary) + ")" : "";
            LblDefault.Content += Unit;
            LblCurrent.Content += Unit;

            // The range is shown only when both min and max exist, matching the condition under
            // which the check applies it.
            string RangeInfo = Setting.ContainsKey("min") && Setting.ContainsKey("max") ? " [" + Setting["min"] + " - " + Setting["max"] + "]" : "";
            LblNew.Content += RangeInfo + Unit;

            TxtBlkDefault.Text = Setting.ContainsKey("default") ? Setting["default"] : "";
            TxtBlkCurrent.Text = Setting.ContainsKey("current") ? Setting["current"] : "";
            TxtBoxNew.Text = Setting.ContainsKey("new") ? Setting["new"] : "";
            // Hooked after the initial text is set, so a preloaded invalid "new" value is not
            // coloured red until edited.
            TxtBoxNew.TextChanged += TxtBoxNew_TextChanged;
        }

        // ユーザーが入力した時の検査
        private void TxtBoxNew_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox TxtBox = sender as TextBox;
            TxtBox.Foreground = IsValidInputValue(TxtBox.Text) ? ZALDEFENCommon.BlackBrush : ZALDEFENCommon.RedBrush;
        }

        // 클릭되었을 때의 처리
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).Equals(BtnOK))
            {
                // 입력이 제대로 되었으면 저장해 놓는 변수에 보존
                if (IsValidInputValue(TxtBoxNew.Text))
                {
                    Setting["new"] = TxtBoxNew.Text;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Invalid Value", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        // 입력값 검사용 기능
        private bool IsValidInputValue(string InputText)
        {
            // A regexp failure rejects at once; a match still falls through to the range check.
            if (Setting.ContainsKey("regexp") && !Regex.IsMatch(InputText, Setting["regexp"]))
            {
                return false;    // 正規表現が指定されている場合、合致しているか検査
            }
            else if (Setting.ContainsKey("max") && Setting.ContainsKey("min"))
            {
                try
                {
                    // Types 11 and 13 compare as integers, 12 and 14 as doubles, 15 as hex, e.g.
                    // min "0A" and max "FF" give 10 to 255.
                    if (Regex.IsMatch(Setting["type"], "^1(1|3)$"))
                    {
                        int min = int.Parse(Setting["min"]);
                        int max = int.Parse(Setting["max"]);
                        return ZALDEFENCommon.IsWithInRange(min, InputText, max);
                    }
                    else if (Regex.IsMatch(Setting["type"], "^1(2|4)$"))
                    {
                        double min = double.Parse(Setting["min"]);
                        double max = double.Parse(Setting["max"]);
                        return ZALDEFENCommon.IsWithInRange(min, InputText, max);
                    }
                    else if (Setting["type"].Equals("15"))
                    {
                        int min = int.Parse(Setting["min"], System.Globalization.NumberStyles.HexNumber);
                        int max = int.Parse(Setting["max"], System.Globalization.NumberStyles.HexNumber);
                        return ZALDEFENCommon.IsWithInRange(min, InputText, max);
                    }
                }
                catch(Exception) { }
            }
            // 上記すべてに一致しない入力値であれば、有効と判断。
            return true;
        }
    }
}
