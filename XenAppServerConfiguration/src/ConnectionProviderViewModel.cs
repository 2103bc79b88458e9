using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// A database the farm's datastore can be kept in, as the connection-provider pages list it:
    /// its name and description, the database context it configures and the result of its last
    /// connection test. A change in the context is reported as a change of Context.
    /// </summary>
    public abstract class ConnectionProviderViewModel : ViewModelBase
    {
        protected ConnectionProviderViewModel(ConnectionType connectionType, string name, string description, DatabaseContext context)
        {
            ConnectionType = connectionType;
            Name = name;
            Description = description;
            Context = context;
            Context.PropertyChanged += (sender, args) => OnPropertyChanged("Context");
            ClearTestConnectionStatus();
        }

        public ConnectionType ConnectionType { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public DatabaseContext Context { get; private set; }

        public string TestConnectionHeader
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string TestConnectionMessage
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Back to "not tested", e.g. when the credentials change.
        /// </summary>
        public void ClearTestConnectionStatus()
        {
            TestConnectionHeader = Strings.TestConnection_NotTested;
            TestConnectionMessage = string.Empty;
        }
    }
}
