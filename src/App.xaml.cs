using System.Windows;

namespace TalbeRia
{
    /// <summary>
    /// Interaction logic for App.xaml: starts MainWindow, which builds everything through
    /// CompositionRoot.
    /// </summary>
    public partial class App : Application
    {
    }
}
