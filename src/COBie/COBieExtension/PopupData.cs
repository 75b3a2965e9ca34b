using System;
using System.Collections.Generic;
using System.Xml;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Help text shown for one field of a window. Settings popups are found by SettingPage and
    /// SettingField, export and zone popups by FieldName, contact popups by DataField.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{SettingPage} : {FieldName} : {DataField}")]
    public class PopupData
    {
        public string SettingPage { get; set; }
        public string SettingField { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// The contact field the text belongs to; Nothing for popups that are not contact fields.
        /// </summary>
        public ContactField.FieldType DataField { get; set; }
        /// <summary>
        /// The help text shown to the user.
        /// </summary>
        public string PopupText { get; set; }
    }

    /// <summary>
    /// Reads the popup data file shipped beside the add-in. Each group element (Setting, Export,
    /// ZoneManager, Contact) holds the text of one popup, with the Page, Field and DataField
    /// attributes that find it. A file that cannot be read leaves the lists empty and its
    /// exception in LoadError, so every lookup then returns null.
    /// </summary>
    public class PopupReader
    {
        public List<PopupData> SettingPopups { get; private set; }
        public List<PopupData> ExportPopups { get; private set; }
        public List<PopupData> ZoneManagerPopups { get; private set; }
        public List<PopupData> ContactPopups { get; private set; }
        public Exception LoadError { get; private set; }

        public PopupReader(string filePath)
        {
            SettingPopups = new List<PopupData>();
            ExportPopups = new List<PopupData>();
            ZoneManagerPopups = new List<PopupData>();
            ContactPopups = new List<PopupData>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                foreach (XmlNode nd in doc.DocumentElement.ChildNodes)
                {
                    if (nd.NodeType != XmlNodeType.Element) continue;

                    PopupData pu = new PopupData();
                    pu.SettingPage = GetAttribute(nd, "Page");
                    pu.SettingField = GetAttribute(nd, "Field");
                    pu.FieldName = pu.SettingField;
                    pu.DataField = ContactField.FieldType.Nothing;
                    if (!string.IsNullOrEmpty(GetAttribute(nd, "DataField")))
                    {
                        pu.DataField = (ContactField.FieldType)Enum.Parse(typeof(ContactField.FieldType), GetAttribute(nd, "DataField"));
                    }
                    pu.PopupText = nd.InnerText.Trim();

                    switch (nd.Name)
                    {
                        case "Setting": SettingPopups.Add(pu); break;
                        case "Export": ExportPopups.Add(pu); break;
                        case "ZoneManager": ZoneManagerPopups.Add(pu); break;
                        case "Contact": ContactPopups.Add(pu); break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoadError = ex;
            }
        }

        private static string GetAttribute(XmlNode nd, string name)
        {
            return nd.Attributes[name] == null ? string.Empty : nd.Attributes[name].Value;
        }
    }
}
