using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace BaseWindowSystem
{
    /// <summary>
    /// Holds one parsed settings definition: page order, section order per page, setting order per
    /// section, and a flat attribute map per setting. Section and setting names are dictionary
    /// keys, so they must be unique across the whole definition.
    /// </summary>
    public class GeneralListSettings
    {
        //Tab Order List
        public List<string> PageOrder { get; set; }

        //Section Order Dictionary. key: TabName value: SectionList
        public Dictionary<string, List<string>> SectionOrder { get; set; }

        //Section Is Enable Dictionary. key: TabName value: isEnable list per section
        public Dictionary<string, List<bool>> SectionIsEnable { get; set; }

        //Setting Order Dictionary. key: SectionName value: SettingList
        public Dictionary<string, List<string>> SettingOrder { get; set; }

        //Setting Detail Dictionary. key: Setting Name value: Detail(name, des, type, default, current)
        public Dictionary<string, Dictionary<string, string>> SettingDict { get; set; }


        /// <summary>
        /// With no element, every collection is empty rather than null. Any parse error, such as a
        /// missing name attribute or a duplicate page or section name, discards everything read so
        /// far and leaves the object empty.
        /// </summary>
        public GeneralListSettings(XElement ParentElement = null)
        {
            try
            {
                InitializeAllData();

                if (null == ParentElement) return;

                // Document order of Page, Section and Setting elements is kept in the lists,
                // because the dictionaries alone do not keep display order.
                foreach (var pageElement in ParentElement.Elements("Page"))
                {
                    string pageName = pageElement.Attribute("name").Value.ToString();       //Page Name 
                    PageOrder.Add(pageName);

                    SectionOrder.Add(pageName, new List<string>());
                    SectionIsEnable.Add(pageName, new List<bool>());

                    foreach (var sectionElement in pageElement.Elements("Section"))
                    {
                        string sectionName = sectionElement.Attribute("name").Value.ToString();   //Section Name 
                        SectionOrder[pageName].Add(sectionName);
                        // Every section starts disabled, and its flag sits at the same index as
                        // its name in SectionOrder.
                        SectionIsEnable[pageName].Add(false);

                        // A section name seen twice, even under different pages, makes Add throw,
                        // and the whole definition is then dropped.
                        SettingOrder.Add(sectionName, new List<string>());

                        foreach (var settingElement in sectionElement.Elements("Setting"))
                        {
                            string settingName = settingElement.Attribute("name").Value.ToString();   //Setting Name 
                            SettingOrder[sectionName].Add(settingName);

                            Dictionary<string, string> setting = new Dictionary<string, string>();

                            foreach (var attr in settingElement.Attributes())
                            {
                                // Every attribute is copied, so a setting with no type attribute
                                // makes the type lookups below throw and empties the whole
                                // definition.
                                setting[attr.Name.ToString()] = attr.Value.ToString();    //ex. Setting List(name, des, type, default(option))
                            }

                            //Input List Parsing
                            if (Regex.IsMatch(setting["type"], "^[0-9]$"))                  //List Input Type  
                            {
                                string subList = "";

                                foreach (var item in settingElement.Elements("Item"))      //ex. List Item 
                                {
                                    var itemName = item.Attribute("name").Value.ToString();
                                    var itemValue = item.Attribute("value").Value.ToString();

                                    // Names and values alternate, one per line. For example, items
                                    // A=1 and B=2 build "A\n1\nB\n2\n".
                                    subList += itemName + "\n" + itemValue + "\n";                                   
                                }

                                // Drops the trailing newline, giving "A\n1\nB\n2". A list setting
                                // with no Item children has an empty string here, so Substring(0,
                                // -1) throws and the whole definition is dropped.
                                setting["subList"] = subList.Substring(0, subList.Length - 1);
                            }

                            //Input Text Parsing
                            else if (Regex.IsMatch(setting["type"], "^1[0-9]$"))        //Text Input Type
                            {
                                // A text-type setting must have a Properties child. Without it
                                // this throws and the whole definition is dropped. Its attributes
                                // overwrite any Setting attribute of the same name.
                                foreach (var attr in settingElement.Element("Properties").Attributes()) //ex. Text Input Properties(maxLength, placeHolder, inputRegex)
                                {
                                    setting[attr.Name.ToString()] = attr.Value.ToString();
                                }
                            }

                            // "current" and "new" both start from the default, or from an empty
                            // string when there is none. Callers can compare the two to see
                            // whether a value was edited.
                            setting["current"] = (!setting.ContainsKey("default") || null == setting["default"]) ? "" : setting["default"];
                            setting["new"] = setting["current"];
                            // Unlike the section keys, a repeated setting name replaces the
                            // earlier detail without an error. Its name still appears in both
                            // sections' order lists.
                            SettingDict[settingName] = setting;
                        }
                    }
                }
            }
            catch (Exception)
            {
                InitializeAllData();
            }
        }

        /// <summary>
        /// Returns null when the setting is in no section. When a name is listed more than once,
        /// the first matching entry in dictionary enumeration order wins.
        /// </summary>
        public string GetPageNameBySetting(string SettingName)
        {
            string sectionName = this.GetSectionName(SettingName);
            if (null != sectionName) return this.GetPageNameBySection(sectionName);
            else return null;
        }

        public string GetPageNameBySection(string SectionName)
        {
            foreach (var item in SectionOrder)
            {
                if (item.Value.Contains(SectionName)) return item.Key;
            }

            return null;
        }

        public string GetSectionName(string SettingName)
        {
            foreach (var item in SettingOrder)
            {
                if (item.Value.Contains(SettingName)) return item.Key;
            }

            return null;
        }

        /// <summary>
        /// Reverse lookup in the name/value string from GetSubListString: finds the value and
        /// returns the name before it. For "A\n1\nB\n2", the value "2" gives "B". A match on the
        /// first element has no name before it, so index -1 throws.
        /// </summary>
        public string GetSubListKey(string Value, string SubListString)
        {
            string[] subList = SubListString.Split('\n');

            for (int i = 0; i < subList.Length; i++)
            {
                if (subList[i].Equals(Value)) return subList[i - 1];
            }

            return null;
        }

        /// <summary>
        /// Forward lookup: for "A\n1\nB\n2", the key "A" gives "1". Matching is by position, so a
        /// key equal to some value can match that value's slot. A match on the last element reads
        /// past the end and throws.
        /// </summary>
        public string GetSubListValue(string Key, string SubListString)
        {
            string[] subList = SubListString.Split('\n');

            for (int i = 0; i < subList.Length; i++)
            {
                if (subList[i].Equals(Key)) return subList[i + 1];
            }

            return null;
        }

        /// <summary>
        /// Replaces the whole entry keyed by the "name" value, so the passed dictionary must carry
        /// "name". A name not seen yet becomes a new key but does not enter any order list.
        /// </summary>
        public void UpdateSetting(Dictionary<string, string> Setting)
        {
            SettingDict[Setting["name"]] = Setting;
        }

        /// <summary>
        /// Builds the same alternating format the parser writes into "subList". Arrays of unequal
        /// length give an empty string. Two empty arrays also reach Substring(0, -1), which throws.
        /// </summary>
        public static string GetSubListString(string[] NameList, string[] ValueList)
        {
            if (NameList.Length != ValueList.Length) return "";

            string result = "";

            for (int i = 0; i < NameList.Length; i++)
            {
                result += NameList[i] + '\n' + ValueList[i] + '\n';
            }

            return result.Substring(0, result.Length - 1);
        }
        /// <summary>
        /// Also called from the catch block, so a failed parse never leaves partly filled
        /// collections behind.
        /// </summary>
        private void InitializeAllData()
        {
            PageOrder = new List<string>();
            SectionOrder = new Dictionary<string, List<string>>();
            SectionIsEnable = new Dictionary<string, List<bool>>();
            SettingOrder = new Dictionary<string, List<string>>();
            SettingDict = new Dictionary<string, Dictionary<string, string>>();
        }
    }
}
