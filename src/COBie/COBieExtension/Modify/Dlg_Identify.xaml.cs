/*
 * A dialog that shows a document's categories with their types and instances so types can be
 * checked, driven by IdentifyVM. The constructor resolves two parameter names through
 * SharedData.ParamMap and passes them with the document to IdentifyVM, which supplies the bound
 * Categories. The buttons set flags on that view model's CategoryData and TypeData items in bulk.
 * OK and Cancel close with a matching DialogResult.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Interaction logic for Dlg_Identify.xaml
    /// </summary>
    public partial class Dlg_Identify : Window
    {
        //Properties
        public IdentifyVM myContext { get; set; }
        public Dlg_Identify(UIDocument Doc)
        {
            InitializeComponent();
            List<string> myParams = new List<string>();
            // The parameter names come from the shared map by key and are passed to IdentifyVM in
            // this order, "COBie" first and "COBie.Type" second.
            myParams.Add(SharedData.ParamMap.GetParamName("COBie"));
            myParams.Add(SharedData.ParamMap.GetParamName("COBie.Type"));

            myContext= new IdentifyVM(Doc, myParams);
            this.DataContext = myContext;
        }

        //Controls
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void Btn_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Every type in every category is changed; a category with no types simply leaves the
            // inner loop empty.
            foreach (CategoryData myCatData in this.myContext.Categories)
            {
                foreach (TypeData myTypeData in myCatData.Types)
                {
                    myTypeData.isChecked = true;
                }
            }
        }
        private void Btn_UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CategoryData myCatData in this.myContext.Categories)
            {
                foreach (TypeData myTypeData in myCatData.Types)
                {
                    myTypeData.isChecked = false;
                }
            }
        }
        private void Btn_ExpandAll_Click(object sender, RoutedEventArgs e) { ChangeExpansion(true); }
        private void Btn_CollapseAll_Click(object sender, RoutedEventArgs e) { ChangeExpansion(false); }

        //Functions
        private void ChangeExpansion(bool Expand)
        {
            // Only categories with types and types with instances are touched, so nodes with
            // nothing beneath them keep their expansion state.
            foreach (CategoryData mycd in myContext.Categories.Where(x => x.HasTypes == true))
            {
                mycd.IsExpanded = Expand;
                foreach (TypeData myTd in mycd.Types.Where(x => x.HasInstances == true))
                {
                    myTd.IsExpanded = Expand;
                }
            }
        }
    }
}
