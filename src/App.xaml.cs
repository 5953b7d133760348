using System.Windows;

namespace KatekizamCitalica {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
    }

}
