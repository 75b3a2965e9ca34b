/*
 * Provides the read-only text that an About view binds to. Most values are fixed strings. Version
 * is read from the assembly metadata and Description includes the stored year. Creator and For
 * return a new nested object on each read, but those objects hold only constant strings, so no
 * state is shared or changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace DORRENO.Revit.COBie.COBieExtension
{
    public class AboutVM
    {
        public string AppName
        {
            get { return _name; }
        }
        
        private string _name = "COBie Extension";
        
        public string Description
        {
            get
            {
                // The year text is inserted between fixed phrases, so changing rvtYear changes the
                // sentence without any other edit.
                return "This Autodesk® Revit® " + rvtYear + " add-in allows for the accurate capture and exporting of COBie v2.4 data that a Revit model would hold.";
            }
        }
        
        private string rvtYear = "2016";
        
        public string Version
        {
            get
            {
                return typeof(AboutVM).Assembly.GetName().Version.ToString();
            }
        }
        
        public string Copyright
        {
            get { return _copy; }
        }
        
        private string _copy = "©  2014";
        
        public CreatedBy Creator
        {
            // A fresh object is built on every get, which is harmless because all of its members
            // return constants.
            get { return new CreatedBy(); }
        }
        
        public class CreatedBy
        {
            public string Company
            {
                get { return "Contoso Consulting Group"; }
            }
            
            public string Site
            {
                get { return "www.contoso-consulting.example"; }
            }
            
            /// <summary>
            /// Site and Email are text for display, while SiteLink and EmailLink carry the same
            /// targets with a scheme prefix for use as hyperlinks.
            /// </summary>
            public string SiteLink
            {
                get { return "http://www.contoso-consulting.example"; }
            }
            
            public string Email
            {
                get { return "feedback@contoso-consulting.example"; }
            }
            
            public string EmailLink
            {
                get { return "mailto:feedback@contoso-consulting.example"; }
            }
            
            /// <summary>
            /// Prefix, AssistantName and Suffix are meant to be shown in order; joined, they form a
            /// phrase in parentheses that names the assistant.
            /// </summary>
            public string AssistantPrefix
            {
                get { return "(with assistance from "; }
            }
            
            public string AssistantName
            {
                get { return "Fabrikam Partners"; }
            }
            
            public string AssistantSuffix
            {
                get { return ")"; }
            }
            
            public string AssistantLink
            {
                get { return "http://www.fabrikam-partners.example"; }
            }
        }
        
        public CreatedFor For
        {
            get { return new CreatedFor(); }
        }
        
        /// <summary>
        /// Mirrors the company, site and link trio of CreatedBy for the organisation the add-in was
        /// made for.
        /// </summary>
        public class CreatedFor
        {
            public string Company
            {
                get { return "Woodgrove Software"; }
            }
            
            public string Site
            {
                get { return "www.woodgrove-software.example"; }
            }
            
            public string SiteLink
            {
                get { return "http://www.woodgrove-software.example"; }
            }
        }
    }
}
