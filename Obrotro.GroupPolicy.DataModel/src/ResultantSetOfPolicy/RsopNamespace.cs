/*
 * String helpers for WMI namespace paths of the form \\server\path. ChangeServer swaps the server
 * part, and Append joins two parts with exactly one added backslash when neither side supplies
 * one. RsopEngine uses them to redirect provider-returned namespaces and to reach section child
 * namespaces.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.GroupPolicy.DataModel.ResultantSetOfPolicy
{
    [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.EndsWith(System.String)")]
    public static class RsopNamespace
    {
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "nameSpace")]
        public static string ChangeServer(string nameSpace, string newServerName)
        {
            if (!nameSpace.StartsWith(@"\\", StringComparison.Ordinal))
            {
                throw new ArgumentException(@"nameSpace must start with \\", nameSpace);
            }

            int serverEnd = nameSpace.IndexOf('\\', 2);
            if (serverEnd == -1)
            {
                serverEnd = nameSpace.Length;
            }

            string nameSpaceAfterServer = nameSpace.Substring(serverEnd);

            return @"\\" + newServerName + (nameSpaceAfterServer.StartsWith(@"\", StringComparison.Ordinal) || newServerName.EndsWith(@"\", StringComparison.Ordinal) ? string.Empty : @"\") + nameSpaceAfterServer;
        }

        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "nameSpace")]
        public static string Append(string nameSpace, string suffix)
        {
            return nameSpace + (suffix.StartsWith(@"\", StringComparison.Ordinal) || nameSpace.EndsWith(@"\", StringComparison.Ordinal) ? string.Empty : @"\") + suffix;
        }
    }
}
