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
        /// Does nothing if the last view's DataContext is not a CreateEditDwgFileViewModel, and
        /// throws if no view was ever constructed.
        /// </summary>
        public static void CreateSaveCommand()
        {
            (Current.DataContext as CreateEditDwgFileViewModel)?.CreateSaveCommand.Execute();
        }


    }
}
