using System.Windows;

namespace medicine
{
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow has no parameterless constructor. It returns early, without
        /// InitializeComponent, when the start is refused, and is then not shown.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var main = new MainWindow(e.Args);
            if (main.IsInitialized)
            {
                main.Show();
            }
        }
    }
}
