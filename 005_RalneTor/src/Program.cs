using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RalneTor
{
	/// <summary>
	/// Reads the tool list from ApplicationXML.xml next to the launcher, expected under
	/// Launcher/Application, with one child element per tool.
	/// </summary>
	public class XmlParsing
	{
		/// <summary>
		/// Holds the reason for the last null result of GetListOfAppInfo and stays empty while
		/// parsing succeeds.
		/// </summary>
		private string mLastErrorMessage = "";

		/// <summary>
		/// This function parses the xml file to fetch details of the applications.
		/// </summary>
		/// <returns>List of applications</returns>
		public List<ApplicationData> GetListOfAppInfo()
		{
			List<ApplicationData> outputApps = new List<ApplicationData>();

			XDocument xdoc = new XDocument();
            
            // Open setting xml file and get the root element
            try
            {
                // BaseDirectory already ends with a separator, so the path holds a doubled slash,
                // which Windows accepts.
                xdoc = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + @"/ApplicationXML.xml");
            }
            catch (System.Exception)
            {
                mLastErrorMessage = "Could not find or open the ApplicationXML.xml file";
                // A missing or unreadable file gives null rather than an empty list, so the caller
                // can tell failure from a file with no tools.
                return null;
            }
            
            var root = xdoc.Element("Launcher");

            if(root == null)
            {
                mLastErrorMessage = "Launcher tag is not found. Please make sure the ApplicationXML.xml file format is correct.";
                return null;
            }

            // get the Application element
            XElement settingsElement = null;
            try
            {
                // Element returns null when the tag is absent, so the null check below is what
                // catches a missing Application tag.
                settingsElement = root.Element("Application");
            }
            catch
            {
                mLastErrorMessage = "Application tag is not found. Please make sure the ApplicationXML.xml file format is correct.";
                return null;
            }

            if (settingsElement == null)
            {
                mLastErrorMessage = "Application tag is not found. Please make sure the ApplicationXML.xml file format is correct.";
                return null;
            }

            // get all child elements from the Application element
            foreach (var item in settingsElement.Elements())
			{
				// Child elements without a Name attribute are skipped without an error, since the
				// window matches buttons to entries by name.
				ApplicationData appData = new ApplicationData();

				// get the application name
				if (item.Attribute("Name") != null)
				{
					// check and report duplication
					if (outputApps.FindIndex(p => p.Name == item.Attribute("Name").Value.ToString()) >= 0)
					{
						// One duplicate name fails the whole file, because every later lookup by
						// name would hit the first match only.
						mLastErrorMessage = "Duplicate name in ApplicationXML.xml";
						return null;
					}
					appData.Name = item.Attribute("Name").Value;

					// product name of the executable
					if (item.Attribute("ProductName") == null)
                    {
						// Missing optional attributes become empty strings, never null, so the
						// window can show and join them without checks.
						appData.ProductName = "";
					}
					else
                    {
						appData.ProductName = item.Attribute("ProductName").Value;
					}

					// path of executable file
					if (item.Attribute("Path") == null)
					{
						appData.Path = "";
					}
					else
					{
						appData.Path = item.Attribute("Path").Value;
					}

					// product version of executable file
					try
					{
						// With an empty Path this points at the base directory itself and throws,
						// which ends in "Not Recognized".
						FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + appData.Path);
						appData.ProductVersion = myFileVersionInfo.ProductVersion;
					}
					catch
					{
						appData.ProductVersion = "Not Recognized";
					}

					// icon for the application button
					if (item.Attribute("Image") == null)
					{
						appData.IconName = "";
					}
					else
					{
						appData.IconName = item.Attribute("Image").Value;
					}

                    // description
                    try
                    {
                        // Throws when Information or its Description attribute is missing, and
                        // both cases give an empty description.
                        appData.Description = item.Element("Information").Attribute("Description").Value;
                    }
                    catch
                    {
                        appData.Description = "";
                    }

                    // adding to output list
                    outputApps.Add(appData);
				}
			}
			// An Application element with no valid children gives an empty list, not null.
			return outputApps;

		}
		/// <summary>
		/// returns the last error
		/// </summary>
		/// <returns>string</returns>
		public string GetLastError()
		{
			return mLastErrorMessage;
		}
	}
}
