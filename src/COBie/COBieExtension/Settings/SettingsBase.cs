using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Shared base of the settings sections: the unsaved-changes flag that Save and the close
    /// prompt read, and the change notice the setting pages bind to.
    /// </summary>
    public class SettingsBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by each setter that changes a saved value, cleared by SettingManager.Clean. Sections
        /// that keep their flags on their entries override it.
        /// </summary>
        public virtual bool isDirty { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
