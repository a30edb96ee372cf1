using System.Xml.Linq;
using BaseWindowSystem;
using Xunit;

namespace PrinterUtilities.Tests
{
    public class BaseWindowSystemTests
    {
        private const string Page =
            "<Settings><Page name='Print'>" +
            "<Section name='Density'>" +
            "<Setting name='Level' type='1' default='2'><Item name='Light' value='1'/><Item name='Dark' value='2'/></Setting>" +
            "<Setting name='Title' type='10'><Properties maxLength='8' inputRegex='^[A-Z]*$'/></Setting>" +
            "</Section></Page></Settings>";

        [Fact]
        public void GeneralListSettingsReadsPageSectionsAndSettings()
        {
            // Items become one string of alternating name and value lines in document order, and
            // "current" starts from the default attribute.
            var settings = new GeneralListSettings(XElement.Parse(Page));

            Assert.Equal(new[] { "Print" }, settings.PageOrder);
            Assert.Equal(new[] { "Density" }, settings.SectionOrder["Print"]);
            Assert.Equal(new[] { "Level", "Title" }, settings.SettingOrder["Density"]);
            Assert.Equal("Light\n1\nDark\n2", settings.SettingDict["Level"]["subList"]);
            Assert.Equal("2", settings.SettingDict["Level"]["current"]);
            Assert.Equal("8", settings.SettingDict["Title"]["maxLength"]);
            // A text setting with no default attribute starts with an empty "new" value.
            Assert.Equal("", settings.SettingDict["Title"]["new"]);
            // GetSubListKey looks a value up in that string and returns the name paired with it.
            Assert.Equal("Dark", settings.GetSubListKey("2", settings.SettingDict["Level"]["subList"]));
            Assert.Equal("Print", settings.GetPageNameBySetting("Title"));
        }

        [Fact]
        public void GeneralListSettingsDropsAPageWithARepeatedSection()
        {
            // The added section repeats the name "Density" within the same page.
            string repeated = Page.Replace("</Page>", "<Section name='Density'/></Page>");

            var settings = new GeneralListSettings(XElement.Parse(repeated));

            // A repeated section name rejects the whole page, so neither the page nor any of its
            // settings are kept.
            Assert.Empty(settings.PageOrder);
            Assert.Empty(settings.SettingDict);
        }
    }
}
