/*
 * Progress window whose bar value and step text can be set from any thread: UpdateProgress passes
 * each new value through the window's dispatcher.
 */
namespace DORRENO.Revit.COBie.COBieExtension
{
    public partial class Dlg_Progress : System.Windows.Window
    {
        private UpdateProgressBarDelegate updatePB;

        private UpdateCurrentStepDelegate updateCS;

        public Dlg_Progress()
        {
            this.InitializeComponent();
            // Binding these delegates to each control's SetValue lets Dispatcher.Invoke set a
            // dependency property, given the property and the value as arguments.
            this.updatePB = new UpdateProgressBarDelegate(this.PB_Main.SetValue);
            this.updateCS = new UpdateCurrentStepDelegate(this.Tbl_CurrentStep.SetValue);
        }

        public void UpdateProgress(double stepPct, string curStep)
        {
            // Invoke waits until each update has run on the UI thread, and Background priority
            // ranks it below input and rendering work.
            this.Dispatcher.Invoke(this.updatePB, System.Windows.Threading.DispatcherPriority.Background,
                new object[] {System.Windows.Controls.Primitives.RangeBase.ValueProperty, stepPct});
            this.Dispatcher.Invoke(this.updateCS, System.Windows.Threading.DispatcherPriority.Background,
                new object[] {System.Windows.Controls.TextBlock.TextProperty, curStep});
        }

        private delegate void UpdateCurrentStepDelegate(System.Windows.DependencyProperty dp, object value);

        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, object value);
    }
}
