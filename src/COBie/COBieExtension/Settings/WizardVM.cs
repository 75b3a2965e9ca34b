/*
 * View model for a multi-step settings wizard. It builds a SettingManager from a Revit document
 * and optional XML, then creates one SettingPage per wizard step that shares that manager. The
 * current page is whichever page has isSelected set, and Back/Forward/Finish availability is
 * worked out from that page's enum value. Selection changes raise property notifications so bound
 * buttons refresh. The parameterless constructor leaves AllPages and SettingMgr null, so
 * Initialize must run before any navigation member is used.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    public class WizardVM : INotifyPropertyChanged
    {
        public ObservableCollection<SettingPage> AllPages { get; set; }
        public SettingManager SettingMgr { get; set; }
        /// <summary>
        /// Current Page.
        /// </summary>
        public SettingPage CurrentPage
        {
            // The current page is the first page flagged isSelected, or null when no page is
            // flagged.
            get { return AllPages.Where(x => x.isSelected).FirstOrDefault(); }
            set
            {
                // A null value is ignored, so the previous selection stays.
                if (value != null)
                {
                    // Clears the flag on every page except the given one, so at most that one page
                    // stays selected.
                    foreach (var page in AllPages)
                    {
                        if (page == value)
                            page.isSelected = true;
                        else
                            page.isSelected = false;
                    }
                    OnPropertyChanged("CurrentPage");
                    OnPropertyChanged("BackAvailable");
                    OnPropertyChanged("ForwardAvailable");
                    OnPropertyChanged("FinishAvailable");
                }
            }
        }
        /// <summary>
        /// Back Button Availability.
        /// </summary>
        public bool BackAvailable
        {
            get
            {
                if (CurrentPage == null) return false;
                // Back is only disabled on the page whose enum value is 0.
                int index = (int)CurrentPage.Page;
                if (index == 0) return false;
                return true;
            }
        }
        /// <summary>
        /// Forward button availability.
        /// </summary>
        public bool ForwardAvailable
        {
            get
            {
                if (CurrentPage == null) return false;
                int index = (int)CurrentPage.Page;

                // Forward depends on the next integer being a defined Pages value, so steps must
                // use consecutive enum values; for example, from value 3 Forward is enabled only
                // if 4 is defined.
                if (Enum.IsDefined(typeof(SharedData.Pages), index + 1))
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Finish button availability.
        /// </summary>
        public bool FinishAvailable
        {
            // Finish is the exact inverse of Forward, so it is also true when no page is selected.
            get { return !ForwardAvailable; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Doc"></param>
        public WizardVM(UIDocument Doc)
        {
            // Settings must be built before pages because each page is constructed with
            // SettingMgr.
            InitializeSettings(String.Empty, Doc);
            InitializePages();
        }
        /// <summary>
        /// SEtup Constructor.
        /// </summary>
        public WizardVM()
        {

        }
        /// <summary>
        /// Initialize the Settings and pages.
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="settingXML">xml string or null.</param>
        public void Initialize(UIDocument Doc, string settingXML)
        {
            InitializeSettings(settingXML, Doc);
            InitializePages();
        }
        /// <summary>
        /// Move tot he next page.
        /// </summary>
        public void NextPage()
        {
            // Assumes a page is selected; on the last step the index is undefined and the
            // selection stays as it is.
            int index = (int)CurrentPage.Page + 1;
            if (Enum.IsDefined(typeof(SharedData.Pages), index))
            {
                // Enum.Parse accepts the numeric string and returns the member with that value.
                SharedData.Pages value = (SharedData.Pages)Enum.Parse(typeof(SharedData.Pages), index.ToString());
                SelectPage(value);
            }
        }
        /// <summary>
        /// Move to the previouspage.
        /// </summary>
        public void PreviousPage()
        {
            int index = (int)CurrentPage.Page - 1;
            if (Enum.IsDefined(typeof(SharedData.Pages), index))
            {
                SharedData.Pages value = (SharedData.Pages)Enum.Parse(typeof(SharedData.Pages), index.ToString());
                SelectPage(value);
            }
        }
        /// <summary>
        /// Select a page.
        /// </summary>
        /// <param name="pg"></param>
        public void SelectPage(SharedData.Pages pg)
        {
            // If no page matches, null is passed and the setter leaves the selection unchanged.
            CurrentPage = AllPages.Where(x => x.Page == pg).FirstOrDefault();
        }
        /// <summary>
        /// Event handler for selection change on the pages.
        /// </summary>
        public void selectChange(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes the bindings when a page's flag is changed directly, for example by a
            // bound control, rather than through CurrentPage.
            if (e.PropertyName == "isSelected")
            {
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("BackAvailable");
                OnPropertyChanged("ForwardAvailable");
                OnPropertyChanged("FinishAvailable");
            }
        }
        #region Initializers.
        /// <summary>
        /// Initialize the pages.
        /// </summary>
        private void InitializePages()
        {
            // The order pages are added in is the order they appear in AllPages; no page is
            // selected yet.
            AllPages = new ObservableCollection<SettingPage>();
            AllPages.Add(new SettingPage(SharedData.Pages.General, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Units, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Names, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Spaces, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Attributes, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Coords, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Schedules, SettingMgr));
            AllPages.Add(new SettingPage(SharedData.Pages.Finalize, SettingMgr));
            foreach(var page in AllPages)
            {
                // Subscribing here routes every page's isSelected change through selectChange.
                page.PropertyChanged += selectChange;
            }
        }
        /// <summary>
        /// Initialize Settings.
        /// </summary>
        /// <param name="xmlSettings"></param>
        private void InitializeSettings(string xmlSettings, UIDocument Doc)
        {
            SettingMgr = new SettingManager();
            SettingMgr.InitializeAttributes(Doc);
            // With no XML supplied, the manager's own XML, taken after InitializeAttributes, is
            // fed back in, so SetFromXml and Clean run the same way in both cases.
            if (string.IsNullOrEmpty(xmlSettings))
            {
                xmlSettings = SettingMgr.GetXml().OuterXml;
            }
            SettingMgr.SetFromXml(xmlSettings);
            SettingMgr.Clean();
        }
        #endregion
        #region INotifyPropertyChanged
        /// <summary>
        /// Event used for binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property changed event.
        /// </summary>
        /// <param name="propName">String representing the property being changed.</param>
        public void OnPropertyChanged(String propName)
        {
            // Raises nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }

}
