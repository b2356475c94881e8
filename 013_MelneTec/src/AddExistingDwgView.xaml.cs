/*
 * Code-behind for the add-existing-DWG form. The newest instance is kept in a static field, so a
 * static entry point can run its view model's create command. Closing either first-ratio drop-down
 * makes the view model rebuild the matching second-ratio list.
 */
using MelneTec.ViewModels;

namespace MelneTec
{
    public partial class AddExistingDwgView
    {
        private static AddExistingDwgView Current;

        public AddExistingDwgView()
        {
            InitializeComponent();
            Current = this;
        }

        /// <summary>
        /// Needs a constructed view, since Current is null until the first constructor runs.
        /// </summary>
        public static void CreateCommand()
        {
            ((AddExistingDwgViewModel) Current.DataContext).CreateCommand.Execute();
        }

        // Picking the first value of a scale rebuilds the list of its second value.
        private void DrawingRatioFrom_OnDropDownClosed(object sender, System.EventArgs e)
        {
            ((AddExistingDwgViewModel) DataContext).SetListCommand.Execute();
        }

        private void PrintRatioFrom_OnDropDownClosed(object sender, System.EventArgs e)
        {
            ((AddExistingDwgViewModel) DataContext).SetListPrintCommand.Execute();
        }

    }
}
