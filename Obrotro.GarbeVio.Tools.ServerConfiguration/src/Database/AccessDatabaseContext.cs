using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Utils;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// The local host cache: an Access database and its DSN, created through IMA's native helper.
    /// </summary>
    public sealed class AccessDatabaseContext : DatabaseContext
    {
        private const string ClassName = "AccessDatabaseContext";

        public AccessDatabaseContext(IUnityContainer container)
            : base(container, Strings.DatabaseContext_AccessImaDriverName, true)
        {
        }

        public string DriverName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string DatabaseFileName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string DsnName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string PathToDsn
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        private FileBackupUtil DatabaseBackup
        {
            // A new helper is built on each access from the current DatabaseFileName, so it
            // follows changes to the property.
            get { return new FileBackupUtil(DatabaseFileName); }
        }

        private FileBackupUtil DsnBackup
        {
            get { return new FileBackupUtil(DsnName); }
        }

        internal override bool DoesObrotroDatabaseCatalogFilesExist()
        {
            // The catalogue counts as present if either file exists, so a half-created pair is
            // still detected.
            return DatabaseBackup.DoesExist || DsnBackup.DoesExist;
        }

        internal override void CreateObrotroDatabaseCatalogFiles()
        {
            using (Logger.LogFunction(ClassName))
            {
                Container.Resolve<UnsafeNativeImaMethods>().CreateAccessDatabase(DriverName, DatabaseFileName, PathToDsn, DsnName);
            }
        }

        internal override void BackupObrotroDatabaseCatalogFiles()
        {
            // The database file and the DSN are always backed up, restored and deleted together,
            // database first.
            DatabaseBackup.Backup();
            DsnBackup.Backup();
        }

        internal override void RestoreBackupDatabaseCatalogFiles()
        {
            DatabaseBackup.Restore();
            DsnBackup.Restore();
        }

        internal override void DeleteBackupDatabaseCatalogFiles()
        {
            DatabaseBackup.DeleteBackup();
            DsnBackup.DeleteBackup();
        }

        internal override string CreateDsnContent()
        {
            // For example, driver "D" and file "C:\db.mdb" give
            // "[ODBC]\r\nDRIVER=D\r\nDBQ=C:\db.mdb\r\n".
            return "[ODBC]\r\nDRIVER=" + DriverName + "\r\nDBQ=" + DatabaseFileName + "\r\n";
        }
    }
}
