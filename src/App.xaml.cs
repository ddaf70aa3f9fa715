/*
 * Installs an application-wide handler that turns any exception left unhandled on the UI
 * dispatcher into an error message box, then marks it handled so the application keeps running.
 */
using System.Windows;

namespace CubesRolesConfigurator
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
        }
        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            e.Handled = true;
        }
    }
}
