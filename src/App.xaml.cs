using System.Windows;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Core.Instance.PreviewWindowObject.Show();
        }
    }
}
