using System.Globalization;
using System.Windows;
using System.Windows.Markup;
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
            // Bindings format numbers in the elements' Language, en-US unless set, while the
            // windows parse them in the current culture; this makes the two the same.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            Core.Instance.PreviewWindowObject.Show();
        }
    }
}
