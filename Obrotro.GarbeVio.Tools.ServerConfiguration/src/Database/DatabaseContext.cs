using System;
using System.ComponentModel;
using System.Data.Odbc;
using System.Runtime.CompilerServices;
using Obrotro.GarbeVio.Tools.PresentationModel.Collections;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// The farm datastore the server is configured for: its DSN, its IMA driver and, for a
    /// database engine owned by Obrotro, the engine and catalog files the configuration manages.
    /// </summary>
    public abstract class DatabaseContext : INotifyPropertyChanged
    {
        private readonly ConcurrentPropertyBag _propertyBag = new ConcurrentPropertyBag();

        protected DatabaseContext(IUnityContainer container, string imaDriverName, bool isDbmsOwnedByObrotro)
        {
            Container = container;
            Logger = container.Resolve<ILogger>();
            ImaDatabaseDriverName = imaDriverName;
            IsDbmsOwnedByObrotro = isDbmsOwnedByObrotro;
            _propertyBag.PropertyChanged += (sender, args) => OnPropertyChanged(args.PropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected IUnityContainer Container { get; private set; }

        protected ILogger Logger { get; private set; }

        /// <summary>
        /// The IMA datastore driver written to the server's settings.
        /// </summary>
        public string ImaDatabaseDriverName { get; private set; }

        /// <summary>
        /// True when the configuration installs the engine and creates the catalog itself.
        /// </summary>
        public bool IsDbmsOwnedByObrotro { get; private set; }

        public CredentialBlob CredentialBlob
        {
            get { return Get<CredentialBlob>(); }
            set { Set(value); }
        }

        /// <summary>
        /// How long engine start-up and catalog operations may take.
        /// </summary>
        public TimeSpan OperationalTimeout
        {
            get { return Get<TimeSpan>(); }
            set { Set(value); }
        }

        internal virtual bool IsDatabaseManagementSystemInstalled
        {
            get { return true; }
        }

        internal virtual void InstallDatabaseManagementSystem()
        {
        }

        internal virtual bool DoesObrotroDatabaseCatalogFilesExist()
        {
            return false;
        }

        internal virtual void CreateObrotroDatabaseCatalogFiles()
        {
        }

        internal virtual void BackupObrotroDatabaseCatalogFiles()
        {
        }

        internal virtual void RestoreBackupDatabaseCatalogFiles()
        {
        }

        internal virtual void DeleteBackupDatabaseCatalogFiles()
        {
        }

        /// <summary>
        /// The text of the DSN file IMA connects through.
        /// </summary>
        internal abstract string CreateDsnContent();

        /// <summary>
        /// Throws a TestConnectionException when the datastore cannot be reached with the
        /// credentials.
        /// </summary>
        internal virtual void TestConnection()
        {
        }

        /// <summary>
        /// Opens an ODBC connection with the datastore credentials added to the builder's keywords;
        /// the driver's error becomes a TestConnectionException.
        /// </summary>
        protected void TestOdbcConnection(OdbcConnectionStringBuilder builder)
        {
            builder["UID"] = CredentialBlob.UserName;
            builder["PWD"] = CredentialBlob.GetClearTextPassword;
            try
            {
                using (var connection = new OdbcConnection(builder.ConnectionString))
                {
                    connection.Open();
                }
            }
            catch (OdbcException exception)
            {
                var exceptionToThrow = new TestConnectionException(exception.Message, exception);
                Logger.LogException(exceptionToThrow);
                throw exceptionToThrow;
            }
        }

        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            return _propertyBag.Get<T>(propertyName);
        }

        protected bool Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            return _propertyBag.Set(propertyName, value);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
