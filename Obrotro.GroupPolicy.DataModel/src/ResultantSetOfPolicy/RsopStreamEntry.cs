/*
 * Pairs a private GPO stream with the GPF format bits used to load it.
 */
using System.IO;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ResultantSetOfPolicy
{
    public class RsopStreamEntry
    {
        public Stream Stream { get; set; }

        public GPFDocumentOptions DocumentType { get; set; }
    }
}
