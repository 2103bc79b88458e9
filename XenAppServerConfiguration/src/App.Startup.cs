using System.Windows;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// The start, as the console's Main makes it: one instance only and an administrator only, then
    /// the container with the core components, this application, a message box and the UI components
    /// (taking the command line), then the main window showing the wizard's view with its view
    /// model. OnExit releases the instance and disposes the container.
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A second instance leaves at once, with the console's exit code for it.
            if (!SingleApplicationInstance.IsFirstInstance())
            {
                Shutdown(1);
                return;
            }

            try
            {
                MainDataModel.VerifyCurrentUserIsAnAdministrator();
            }
            catch (ServerConfigurationException exception)
            {
                MessageBox.Show(exception.Message, UiStrings.TextBlock_MainViewTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(-1);
                return;
            }

            Container = new UnityContainer();
            Container.RegisterCoreComponents();
            Container.RegisterInstance<IApplication>(this);
            Container.RegisterType<IMessageBox, SystemMessageBox>();
            Container.RegisterUiComponents(e.Args);

            // The window is the main window before the view model is made, so IApplication
            // reaches it from the start.
            var window = new MainWindow { Title = UiStrings.TextBlock_MainViewTitle };
            MainWindow = window;
            window.View = new MainView { DataContext = Container.Resolve<MainViewModel>() };
            window.Show();
        }
    }
}
