/*
 * Describes one page of a settings wizard. The constructor uses a page enum value to pick the
 * page's title, description, button label and WPF content control, then binds that control to the
 * matching section of the settings manager. The selection flag raises PropertyChanged so bound
 * views can follow which page is current. Text and content are set once and are read-only from
 * outside.
 */
using System.Windows;
using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    [System.Diagnostics.DebuggerDisplay("{Title}")]
    public class SettingPage : INotifyPropertyChanged
    {
        public string Title { get; private set; }

        public string Description { get; private set; }

        public string ButtonText { get; private set; }

        /// <summary>
        /// Starts false, so only pages whose constructor sets it begin selected.
        /// </summary>
        private bool _select = false;

        public bool isSelected
        {
            get { return _select; }
            set
            {
                // Raising only on a real change keeps bindings from refreshing or echoing writes
                // back when the same value is assigned again.
                if (_select != value)
                {
                    _select = value;
                    // The string must match the property name exactly, including the lowercase
                    // first letter, or bound views will not refresh.
                    OnPropertyChanged("isSelected");
                }
            }
        }

        public SharedData.Pages Page { get; private set; }

        private FrameworkElement _content;
        /// <summary>
        /// Stays null for a page value not handled by the constructor's switch.
        /// </summary>
        public FrameworkElement WizardContent { get { return _content; } }

        public SettingPage(SharedData.Pages pageType, SettingManager mgr)
        {
            this.Page = pageType;

            // Every case except Finalize reads a section from mgr, so a null manager throws for
            // those pages.
            switch(this.Page)
            {
                case SharedData.Pages.General:
                    this.Title = "General";
                    this.Description = "These settings affect all elements across multiple COBie worksheets.";
                    this.ButtonText = "General";
                    // General is the only page that starts selected. No handler can be attached
                    // yet during construction, so no change event is observed here.
                    this.isSelected = true;

                    this._content = new UC_General();
                    // Each section object becomes the binding source for the controls inside its
                    // user control.
                    this._content.DataContext = mgr.General;
                    break;
                case SharedData.Pages.Units:
                    this.Title = "Units";
                    this.Description = "Specify which units will be used when you export to a COBie spreadsheet.";
                    this.ButtonText = "Units";

                    this._content = new UC_Units();
                    this._content.DataContext = mgr.Units;
                    break;
                case SharedData.Pages.Names:
                    this.Title = "Names";
                    this.Description = "Choose how the 'Name' column, which allows each row to be unique in a COBie spreadsheet, is defined for the different items.";
                    this.ButtonText = "Names";

                    this._content = new UC_Names();
                    this._content.DataContext = mgr.Names;
                    break;
                case SharedData.Pages.Spaces:
                    this.Title = "Spaces";
                    this.Description = "Choose whether or not Revit elements are located by Rooms or Spaces.";
                    this.ButtonText = "Spaces";

                    this._content = new UC_Spaces();
                    this._content.DataContext = mgr.Spaces;
                    break;
                case SharedData.Pages.Schedules:
                    this.Title = "Schedules";
                    this.Description = "Choose which Revit schedules to create in your model to help with editing individual COBie fields.";
                    this.ButtonText = "Schedules";

                    this._content = new UC_Schedules();
                    this._content.DataContext = mgr.Schedules;
                    break;
                case SharedData.Pages.Coords:
                    this.Title = "Coordinates";
                    this.Description = "Specify the data used when documenting the coordinates of items in a COBie spreadsheet.";
                    this.ButtonText = "Coords";

                    this._content = new UC_Coords();
                    this._content.DataContext = mgr.Coords;
                    break;
                case SharedData.Pages.Attributes:
                    this.Title = "Attributes";
                    this.Description = "Choose other Revit parameters to export to the COBie Attributes worksheet.";
                    this.ButtonText = "Attributes";

                    this._content = new UC_Attributes();
                    this._content.DataContext = mgr.Attributes;
                    break;
                case SharedData.Pages.Finalize:
                    this.Title = "Finalize";
                    this.Description = "Perform any final tasks before setting up your model for COBie.";
                    this.ButtonText = "Finalize";

                    // This control comes from SharedData instead of being created here, and no
                    // DataContext is set, so it keeps whatever context it already has.
                    this._content = SharedData.FinalizeControl;
                    break;
                // An unhandled value leaves Title, Description, ButtonText and WizardContent null.
                default:
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            // The event is null until something subscribes, so raising it without this check would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
