using System;
using System.Xml;

namespace CDRSettings
{
	/// <summary>
	/// Edits the settings document that frmMain holds in memory. Categories are flat category
	/// elements under the root whose name attribute is the full backslash path; each holds
	/// setting elements with name, type and value attributes. Saving is left to the caller.
	/// </summary>
	public class CDRXMLFile
	{
		private XmlDocument m_xmlDoc;	//the caller's document, changed in place

		public CDRXMLFile(ref XmlDocument xmlDoc)
		{
			m_xmlDoc = xmlDoc;
		}

		/// <summary>
		/// Find the setting of that name in the category, creating the category and the setting
		/// when missing, and set its type and value
		/// </summary>
		/// <returns>the setting element</returns>
		public XmlNode SetSetting(string strCategory, string strName, string strType, string strValue)
		{
			//the first category of that name anywhere in the document, as frmMain selects it
			XmlElement ndCategory = null;
			foreach(XmlElement nd in m_xmlDoc.GetElementsByTagName("category"))
			{
				if(nd.GetAttribute("name") == strCategory)
				{
					ndCategory = nd;
					break;
				}
			}
			if(ndCategory == null)
			{
				ndCategory = m_xmlDoc.CreateElement("category");
				ndCategory.SetAttribute("name",strCategory);
				m_xmlDoc.DocumentElement.AppendChild(ndCategory);
			}
			//then the setting among its children
			XmlElement ndSetting = null;
			foreach(XmlNode nd in ndCategory.ChildNodes)
			{
				if(nd.Name == "setting" && ((XmlElement)nd).GetAttribute("name") == strName)
				{
					ndSetting = (XmlElement)nd;
					break;
				}
			}
			if(ndSetting == null)
			{
				ndSetting = m_xmlDoc.CreateElement("setting");
				ndSetting.SetAttribute("name",strName);
				ndCategory.AppendChild(ndSetting);
			}
			ndSetting.SetAttribute("type",strType);
			ndSetting.SetAttribute("value",strValue);
			return ndSetting;
		}
	}
}
