namespace MelneTec
{
    /// <summary>
    /// Start screen: recent projects, open and create.
    /// </summary>
    public partial class MainWindowView
    {
        public MainWindowView()
        {
            InitializeComponent();
        }
    }
}
