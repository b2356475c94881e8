namespace MelneTec
{
    /// <summary>
    /// Screen of the open project: its drawings and the project commands.
    /// </summary>
    public partial class OpenProjectView
    {
        public OpenProjectView()
        {
            InitializeComponent();
        }
    }
}
