/*
 * Code-behind for the project create/edit form; the newest instance is stored statically so
 * CreateCommand can run its view model's create command from outside.
 */
using MelneTec.ViewModels;

namespace MelneTec
{
    public partial class CreateEditProjectView
    {
        private static CreateEditProjectView Current;

        public CreateEditProjectView()
        {
            InitializeComponent();
            Current = this;
        }

        public static void CreateCommand()
        {
            ((CreateEditProjectViewModel)Current.DataContext).CreateCommand.Execute();
        }

    }
}
