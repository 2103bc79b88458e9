using System;
using System.Linq;
using System.IO;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    /// <summary>
    /// Provides a mechanism for backing up and restoring files.
    /// </summary>
    internal class FileBackupUtil
    {
        /// <summary>
        /// A full filename + path to the original file
        /// </summary>
        private readonly string _originalFullFilename;

        /// <summary>
        /// A full filename + path to a new backup file
        /// </summary>
        private readonly string _backupFullFilename;
        
        /// <summary>
        /// The extention to add to all backed up files.
        /// </summary>
        public static string BackupExtension = ".bak";


        /// <summary>
        /// The backup path is the original path plus BackupExtension, so "a.cfg" becomes
        /// "a.cfg.bak". The extension is static and read only here, so changing it affects only
        /// objects created afterwards.
        /// </summary>
        public FileBackupUtil(string fullFilename)
        {
            if (fullFilename == null)
                throw new ArgumentNullException("fullFilename");

            _originalFullFilename = fullFilename;
            _backupFullFilename = fullFilename + BackupExtension;

            // A backup left by an earlier run counts as backed up, so Restore can roll it back
            // even though this object never called Backup.
            IsBackedup = File.Exists(_backupFullFilename);
        }

        /// <summary>
        /// Determines if the file currently exists or was backed up.
        /// </summary>
        public bool DoesExist
        {
            get { return File.Exists(_originalFullFilename) ||  File.Exists(_backupFullFilename); }
        }

        /// <summary>
        /// Determines if the file was backed up.
        /// </summary>
        public bool IsBackedup
        {
            get;private set;
        }

        /// <summary>
        /// Backs up the original file with the extension given by <see cref="BackupExtension"/>
        /// </summary>
        public void Backup()
        {
            if (!File.Exists(_originalFullFilename))
                return;

            // A stale backup is replaced by the current file. Without the delete, File.Move throws
            // when the target exists.
            if (File.Exists(_backupFullFilename))
                File.Delete(_backupFullFilename);

            // Moving rather than copying leaves the original path empty until Restore runs.
            File.Move(_originalFullFilename, _backupFullFilename);
            IsBackedup = true;
        }


        /// <summary>
        /// Restores the file from a backup if it existed.
        /// </summary>
        public void Restore()
        {
            if (!IsBackedup)
                return;
            

            // If the backup file has disappeared, the flag is still cleared and nothing is
            // restored.
            if (File.Exists(_backupFullFilename))
            {
                // The current file is overwritten by the backup, since File.Move will not replace
                // an existing file.
                if (File.Exists(_originalFullFilename))
                    File.Delete(_originalFullFilename);

                File.Move(_backupFullFilename, _originalFullFilename);
            }

            IsBackedup = false;
        }

        /// <summary>
        /// Deletes the file if one was backed up.
        /// </summary>
        public void DeleteBackup()
        {
            if (!IsBackedup)
                return;

            if (File.Exists(_backupFullFilename))
                File.Delete(_backupFullFilename);

            IsBackedup = false;
        }
    }
}
