/*
 * Code-behind for the DWG create/edit form. It keeps the newest instance statically so a static
 * call can run the view model's save command. Closing a first-ratio drop-down rebuilds the
 * matching second-ratio list.
 */
using System.Windows.Controls;
using MelneTec.ViewModels;

namespace MelneTec
{
    public partial class CreateEditDwgFileView : UserControl
    {
        static CreateEditDwgFileView Current { get; set; }

        public CreateEditDwgFileView()
        {
            InitializeComponent();
            Current = this;
        }

        /// <summary>
        /// The as cast with ?. makes this a no-op when DataContext is not a
        /// CreateEditDwgFileViewModel, but Current must already be set.
        /// </summary>
        public static void CreateSaveCommand()
        {
            (Current.DataContext as CreateEditDwgFileViewModel)?.CreateSaveCommand.Execute();
        }

        // Picking the first value of a scale rebuilds the list of its second value.
        private void DrawingRatioFrom_OnDropDownClosed(object sender, System.EventArgs e)
        {
            ((CreateEditDwgFileViewModel)DataContext).SetListCommand.Execute();
        }

        private void PrintRatioFrom_OnDropDownClosed(object sender, System.EventArgs e)
        {
            ((CreateEditDwgFileViewModel)DataContext).SetListPrintCommand.Execute();
        }


    }
}
