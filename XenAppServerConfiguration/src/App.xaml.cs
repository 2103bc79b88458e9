namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// <see cref="System.Windows.Application"/> entry point.
    /// Defines a new application based on MVP architecture.
    /// </summary>
    public partial class App : IApplication
    {
        /// <summary>
        /// On application exit, any forced container service
        /// cleanup will be handled from here.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            // Released before the container is disposed, so the single-instance hold is freed even
            // if disposal below throws.
            SingleApplicationInstance.ReleaseInstance();

            // On exit, make sure the container is disposed.
            // This allows it to dispose the singleton
            // services it instantiated.
            if (this.Container != null)
            {
                this.Container.Dispose();
            }

            // Called last, so Exit event handlers run only after the instance is released and the
            // container disposed.
            base.OnExit(e);
        }

        #region IApplication Interface

        /// <summary>
        /// Gets or sets the application title.
        /// IApplication "proxy".
        /// </summary>
        public string Title
        {
            get
            {
                // Reads through the main window, so a main window must be set; before that, this
                // throws.
                return Current.MainWindow.Title;
            }
            set
            {
                Current.MainWindow.Title = value;
            }
        }

        /// <summary>
        /// Close the current application.
        /// IApplication "proxy".
        /// </summary>
        public void Close()
        {
            // Closes only the main window rather than calling Shutdown.
            Current.MainWindow.Close();
        }

        /// <summary>
        /// Gets or sets the cursor to display while the application is open.
        /// IApplication "proxy".
        /// </summary>
        public System.Windows.Input.Cursor Cursor
        {
            get
            {
                return Current.MainWindow.Cursor;
            }
            set
            {
                // Affects only the main window, not other windows.
                Current.MainWindow.Cursor = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets and sets the Unity container used for dependency
        /// injection across the "shell" of the application.
        /// IOC container.
        /// </summary>
        private Unity.IUnityContainer Container { get; set; }
    }
}
