using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALDEFENCommon = BaseWindowSystem.ZALDEFENCommon;

namespace BaseWindowSystem.WindowComponents
{
    /// <summary>
    /// SubListInputWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SubListInputWindow : Window
    {
        #region メンバ変数
        private List<SectionGroup> mSectionGroupList;
        #endregion

        /// <summary>
        /// One heading with its items: NewValue is the current selection and DefaultValue the value
        /// marked as default, both in the format Setting["type"] selects.
        /// </summary>
        private class SectionGroup
        {
            public string SectionName
            {
                get;
                set;
            }
            public string NewValue
            {
                get;
                set;
            }
            public string DefaultValue
            {
                get;
                set;
            }
            public List<GeneralItemUserControl> ItemUserControlList
            {
                get;
                set;
            }
        }

        #region プロパティ
        public Dictionary<string, string> Setting
        {
            get;
            set;
        }

        public Dictionary<string, string> TranslateDictionary
        {
            get;
            set;
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="Setting">キーと値のペアで指定</param>
        /// <param name="OKBtnBGColor"></param>
        public SubListInputWindow(Dictionary<string, string> Setting, SolidColorBrush OKBtnBGColor,
            Dictionary<string, string> TranslateDictionary = null)
        {
            InitializeComponent();

            this.Setting = Setting;
            this.TranslateDictionary = TranslateDictionary;

            BtnOK.Background = OKBtnBGColor;

            #region UI作成
            mSectionGroupList = new List<SectionGroup>();
            try
            {
                // Setting keys are suffixed per section: section 0 uses no suffix ("name"),
                // section 1 uses "name1", and so on. With no "section" key there is one section.
                int section = Setting.ContainsKey("section") ? int.Parse(Setting["section"]) : 1;

                for (int i = 0; i < section; i++)
                {
                    SectionGroup sectionGroup = new SectionGroup();
                    sectionGroup.ItemUserControlList = new List<GeneralItemUserControl>();

                    // Section 0 has no suffix and the others use their number, matching the keys
                    // written back in Buttons_Click.
                    string index = (i == 0) ? "" : i.ToString();

                    //見出し
                    sectionGroup.SectionName = Setting["name" + index];
                    GeneralSectionUserControl gsuc = new GeneralSectionUserControl("", ZALDEFENCommon.Msg(sectionGroup.SectionName, TranslateDictionary), false, false);
                    this.StkPnlListView.Children.Add(gsuc);

                    // 値取得
                    sectionGroup.NewValue = Setting["new" + index];
                    sectionGroup.DefaultValue = Setting.ContainsKey("default" + index) ? Setting["default" + index] : "";

                    //sublistを＼nで分割し、各要素（項目名、値のペア）
                    string[] subList = Setting["subList" + index].Split('\n');
                    // subList alternates name and value, e.g. "A\n1\nB\n2" gives items A=1 and
                    // B=2. An odd count throws at j + 1, and the catch then clears the whole list.
                    for (int j = 0; j < subList.Length; j += 2)
                    {
                        string itemName = subList[j];
                        string itemValue = subList[j + 1];

                        //ユーザーコントロールにデータを設定
                        //キーを「分離したキー＼n値」に変更
                        string value = ZALDEFENCommon.Msg(itemName, TranslateDictionary) +
                            (IsDefault(sectionGroup.DefaultValue, itemValue) ? ZALDEFENCommon.Msg("default", TranslateDictionary) : "");
                        // The item key is "section\nvalue", which the click handler splits back
                        // apart. A newline in the section name would break that split.
                        GeneralItemUserControl giuc = new GeneralItemUserControl(sectionGroup.SectionName + '\n' + itemValue, value,
                            IsTicked(sectionGroup.NewValue, itemValue));

                        giuc.ItemClicked += GeneralItemUserControl_ItemClicked;
                        sectionGroup.ItemUserControlList.Add(giuc);
                        this.StkPnlListView.Children.Add(giuc);
                    }
                    mSectionGroupList.Add(sectionGroup);
                }
            }
            //失敗時は空にする
            catch (Exception)
            {
                mSectionGroupList.Clear();
                StkPnlListView.Children.Clear();
            }
            #endregion
        }
        #endregion

        #region GeneralItemUserControl_ItemClicked
        /// <summary>
        /// アイテムクリック時のコールバック
        /// </summary>
        /// <param name="e"></param>
        private void GeneralItemUserControl_ItemClicked(ClickSettingArgs e)
        {
            string[] sectionItemPair = e.ItemKey.Split('\n');
            string section = sectionItemPair[0];
            string item = sectionItemPair[1];

            UpdateNewValue(section, item);

            // After a click every item in the section is re-ticked, because one choice can untick
            // others (single choice) or change several flags at once.
            foreach (SectionGroup sectionGroup in mSectionGroupList)
            {
                if (sectionGroup.SectionName.Equals(section))
                {
                    foreach (GeneralItemUserControl giuc in sectionGroup.ItemUserControlList)
                    {
                        giuc.SetTicked(IsTicked(sectionGroup.NewValue, giuc.ItemKey.Split('\n')[1]));
                    }
                }
            }
        }
        #endregion

        #region ボタンクリック
        /// <summary>
        /// OKボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).Equals(BtnOK))
            {
                for (int i = 0; i < mSectionGroupList.Count; i++)
                {
                    // OK is the only path that writes back to the caller's dictionary; closing the
                    // window any other way leaves Setting unchanged.
                    Setting["new" + ((i == 0) ? "" : i.ToString())] = mSectionGroupList[i].NewValue;
                }
                Close();
            }
        }
        #endregion

        #region UpdateNewValue
        private void UpdateNewValue(string Section, string Value)
        {
            foreach (SectionGroup sectionGroup in mSectionGroupList)
            {
                if (sectionGroup.SectionName.Equals(Section))
                {
                    // Types 0, 2, 4 and 5 are single choice: the clicked value replaces the
                    // selection.
                    if (Regex.IsMatch(Setting["type"], @"^[0245]$"))
                    {
                        sectionGroup.NewValue = Value;
                    }
                    else if (Setting["type"].Equals("1"))
                    {
                        // Type 1 treats the values as hex bit masks and toggles them: for example
                        // NewValue "5" and a click on "4" gives 1, and a click on "2" gives 7. The
                        // result is written in upper-case hex with no padding.
                        long nv = long.Parse(sectionGroup.NewValue, System.Globalization.NumberStyles.HexNumber);
                        long v = long.Parse(Value, System.Globalization.NumberStyles.HexNumber);
                        // A mask counts as set only when all of its bits are set. A partly set
                        // multi-bit mask has its value added, which can carry into other bits.
                        if ((nv & v) == v) nv -= v;
                        else nv += v;
                        sectionGroup.NewValue = string.Format("{0:X}", nv);
                    }
                    else if (Setting["type"].Equals("3"))
                    {
                        // Type 3 is multiple choice, stored as newline-joined values. An empty
                        // NewValue gives an empty list.
                        List<string> nv = (sectionGroup.NewValue.Length > 0) ? new List<string>(sectionGroup.NewValue.Split('\n')) : new List<string>();
                        if (nv.Contains(Value))
                        {
                            nv.Remove(Value);
                        }
                        else
                        {
                            nv.Add(Value);
                            // Sorting after an add keeps the stored string in a stable order no
                            // matter what order the items were clicked in.
                            nv.Sort();
                        }
                        string newValue = "";
                        foreach (string v in nv)
                            newValue += v + '\n';
                        // Drops the trailing newline; an empty list gives "".
                        sectionGroup.NewValue = (newValue.Length > 0) ? newValue.Substring(0, newValue.Length - 1) : "";
                    }
                }
            }
        }
        #endregion

        #region IsTicked
        /// <summary>
        /// Uses the same type rules as UpdateNewValue, so the tick shown always matches the stored
        /// value. Unknown types never tick.
        /// </summary>
        private bool IsTicked(string NewValue, string Value)
        {
            if (Regex.IsMatch(Setting["type"], @"^[0245]$"))
            {
                return NewValue.Equals(Value);
            }
            else if (Setting["type"].Equals("1"))
            {
                long nv = long.Parse(NewValue, System.Globalization.NumberStyles.HexNumber);
                long v = long.Parse(Value, System.Globalization.NumberStyles.HexNumber);

                return (nv & v) == v;
            }
            else if (Setting["type"].Equals("3"))
            {
                List<string> nv = new List<string>(NewValue.Split('\n'));

                return nv.Contains(Value);
            }
            return false;
        }
        #endregion

        private bool IsDefault(string Default, string Value)
        {
            // An empty default marks no item, even for types where "" could parse or match.
            if (Default.Equals("")) return false;

            if (Regex.IsMatch(Setting["type"], @"^[0245]$"))
            {
                return Default.Equals(Value);
            }
            else if (Setting["type"].Equals("1"))
            {
                long dl = long.Parse(Default, System.Globalization.NumberStyles.HexNumber);
                long v = long.Parse(Value, System.Globalization.NumberStyles.HexNumber);

                return (dl & v) == v;
            }
            else if (Setting["type"].Equals("3"))
            {
                List<string> dl = new List<string>(Default.Split('\n'));

                return dl.Contains(Value);
            }
            return false;
        }
    }
}
