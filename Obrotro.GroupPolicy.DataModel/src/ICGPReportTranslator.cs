/*
 * COM-visible contract whose two methods each take a report string and return a translated one,
 * for GPO and RSoP reports.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Obrotro.GroupPolicy.DataModel
{
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CGP")]
    [ComVisible(true)]
    [Guid("6F62AAD9-0B80-4d1b-BC7B-6494BAEE1FE5")]
    public interface ICGPReportTranslator
    {
        string TranslateGpoReport(string report);

        string TranslateRsopReport(string report);
    }
}
