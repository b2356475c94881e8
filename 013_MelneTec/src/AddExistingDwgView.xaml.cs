using MelneTec.ViewModels;

namespace MelneTec
{
    public partial class AddExistingDwgView
    {
        private static AddExistingDwgView Current;

        public AddExistingDwgView()
        {
            InitializeComponent();
            // Static CreateCommand acts on the most recently constructed view; each new instance
            // replaces the previous one.
            Current = this;
        }

        public static void CreateCommand()
        {
            ((AddExistingDwgViewModel) Current.DataContext).CreateCommand.Execute();
        }

    }
}
