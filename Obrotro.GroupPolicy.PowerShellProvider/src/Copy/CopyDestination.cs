using System;
using System.IO;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    internal class CopyDestination<TParent, TChild> : IDisposable
        where TParent : class
        where TChild : class
    {
        #region Constructor
        public CopyDestination(CopyContext context)
        {
            // Keep the drive in memory if not already for the duration of the copy
            try
            {
                // If the drive lookup throws DirectoryNotFoundException, Drive stays null and
                // Dispose skips RemoveVisitor, so visitor counts stay balanced.
                Drive = context.Provider.GetDrive(context.DestinationPath);
                Drive.AddVisitor();
            }
            catch (DirectoryNotFoundException)
            {
            }

            // See if the destination path is to a container or a child
            try
            {
                // Not found here means that the DestinationPath may only match if we strip off the last segment of path
                object destination = context.Provider.GetMatchingObject(context.DestinationPath);
                DestinationParent = destination as TParent;
                if (DestinationParent != null)
                {
                    // Copying directly to a parent, so no need to strip back on the destination path
                    DestinationParentPath = context.DestinationPath;
                    DestinationFileName = null;
                    return;
                }

                // An existing child does not return early: it also falls through to get the parent
                // and name by stripping the last segment.
                ExactMatch = destination as TChild;
            }
            catch (FileNotFoundException)
            {
            }

            // Copying up one more level to a parent and need to strip back on the destination path
            DestinationParentPath = Path.GetDirectoryName(context.DestinationPath);
            // For example, "Policies\A\B" gives parent path "Policies\A" and file name "B".
            DestinationFileName = Path.GetFileName(context.DestinationPath);
            // This lookup is outside the try, so a FileNotFoundException reaches the caller.
            DestinationParent = context.Provider.GetMatchingObject(DestinationParentPath) as TParent;
        }
        #endregion

        #region Public Properties
        public TParent DestinationParent { get; private set; }

        public TChild ExactMatch { get; private set; }

        public string DestinationParentPath { get; private set; }

        public string DestinationFileName { get; private set; }
        #endregion

        #region Private Properties
        private DriveInfo Drive { get; set; }
        #endregion

        #region Public Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Drive != null)
            {
                // Only an explicit Dispose releases the visitor added in the constructor; the
                // finalizer path passes false and leaves the drive count unchanged.
                Drive.RemoveVisitor();
            }
        }
        #endregion

        #region Destructor
        ~CopyDestination()
        {
            Dispose(false);
        }
        #endregion
    }
}
