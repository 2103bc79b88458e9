/*
 * Extends the scripting library's document, group, setting and input objects with get-or-create
 * helpers and a reversible encoding of group names. Each Ensure method looks up an item by name in
 * the owning collection, creates it only when the lookup gives null, and registers both the
 * collection and the result with the caller's ComDisposer. Group names are stored as "ctxgroup_",
 * a two-digit depth, an underscore and the lowercase hex of the name's UTF-8 bytes, and DecodeName
 * reverses this by taking the text after the last underscore. EnsureGroupPriority places a group
 * at an index in the document's top-level group list.
 */
namespace Obrotro.GroupPolicy.DataModel
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Obrotro.GroupPolicy.Utilities;
    using ScriptingLib;

    internal static class SelbeVelExtensions
    {
        public static IGPFGroup EnsureGroup(this IGPFDocument doc, ComDisposer com, string name)
        {
            // Top-level groups always use depth 0, so a set named "abc" is looked up and stored as
            // "ctxgroup_00_616263".
            var encoded = EncodeName(name, 0);
            IGPFGroupCollection groups = com.Add(doc.Groups);
            // The indexer is expected to return null when no group has that name, and a new group
            // is created only then.
            return com.Add(groups[encoded] ?? doc.CreateGroup(encoded));
        }

        public static IGPFGroup EnsureGroup(this IGPFGroup parent, ComDisposer com, string name, int depth)
        {
            // The depth is part of the key, so one name at depth 1 and at depth 2 gives two
            // distinct groups, "ctxgroup_01_..." and "ctxgroup_02_...".
            var encoded = EncodeName(name, depth);
            IGPFGroupCollection groups = com.Add(parent.Groups);
            return com.Add(groups[encoded] ?? parent.CreateGroup(encoded));
        }

        public static void EnsureMetaData(this IGPFDocument doc, ComDisposer com, string name, string value)
        {
            IGPFMetaDataStringCollection metas = com.Add(doc.MetaData);
            // A missing entry is created with empty text and then filled, so the same assignment
            // also overwrites the text of an entry that already exists.
            var meta = com.Add(metas[name] ?? doc.CreateMetaDataString(name, string.Empty));
            meta.Text = value;
        }

        public static void EnsureMetaData(this IGPFGroup group, ComDisposer com, string name, string value)
        {
            IGPFMetaDataStringCollection metas = com.Add(group.MetaData);
            var meta = com.Add(metas[name] ?? group.CreateMetaDataString(name, string.Empty));
            meta.Text = value;
        }

        public static void EnsureMetaData(this IGPFSetting setting, ComDisposer com, string name, string value)
        {
            IGPFMetaDataStringCollection metas = com.Add(setting.MetaData);
            var meta = com.Add(metas[name] ?? setting.CreateMetaDataString(name, string.Empty));
            meta.Text = value;
        }

        public static IGPFSetting EnsureSetting(this IGPFGroup group, ComDisposer com, string name, IGPFObjectType type)
        {
            IGPFSettingCollection settings = com.Add(group.Settings);
            // The type is used only when creating; an existing setting with this name is returned
            // whatever its type.
            return com.Add(settings[name] ?? group.CreateSetting(name, type));
        }

        public static IGPFParameter EnsureParameter(this IGPFInput input, ComDisposer com, string name)
        {
            IGPFParameterCollection parameters = com.Add(input.Parameters);
            return com.Add(parameters[name] ?? input.CreateParameter(name));
        }

        public static void EnsureGroupPriority(this IGPFDocument doc, ComDisposer com, IGPFGroup group, int priority)
        {
            var groups = com.Add(doc.Groups);
            var existing = com.Add(groups[priority]);
            // The group is inserted only when a different group occupies that index.
            if (existing.Name != group.Name)
            {
                groups.Insert(priority, group);
            }
        }

        public static string ExternalName(this IGPFObjectType objectType)
        {
            using (var com = new ComDisposer())
            {
                foreach (var meta in com.Unwrap<IGPFMetaDataString>(objectType.MetaData))
                {
                    // An "ExternalName" metadata entry overrides the type's own name. The lookup
                    // ignores case.
                    if (meta.Name.Equals("ExternalName", StringComparison.OrdinalIgnoreCase))
                    {
                        return meta.Text;
                    }
                }

                // This fallback also covers a type with no metadata at all.
                return objectType.Name;
            }
        }

        public static string GetBaseEncodedName(this IGPFGroup group)
        {
            var grpName = group.Name;
            // Only the hex part after the last underscore is kept. "ctxgroup_00_616263" yields
            // "616263".
            return grpName.Substring(grpName.LastIndexOf('_') + 1);
        }

        public static string DecodeName(this IGPFGroup parent)
        {
            return DecodeName(parent.GetBaseEncodedName());
        }

        internal static string DecodeName(string encoded)
        {
            return Encoding.UTF8.GetString(FromHex(encoded));
        }

        internal static string EncodeName(string name, int depth)
        {
            // D2 pads the depth to two digits, so 7 gives "07". Because the name is hex-encoded,
            // it never adds an underscore, and a name such as "a_b" still decodes correctly after
            // the last-underscore cut.
            return string.Format(
                CultureInfo.InvariantCulture, "ctxgroup_{0:D2}_{1}", depth, ToHex(Encoding.UTF8.GetBytes(name)));
        }

        private static string ToHex(byte[] bytes)
        {
            // "x2" writes each byte as exactly two lowercase digits, so 10 becomes "0a" and not
            // "a". FromHex depends on this fixed width.
            return string.Join(string.Empty, bytes.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)).ToArray());
        }

        private static byte[] FromHex(string s)
        {
            // This expects an even-length string. An odd length leaves a lone last character, and
            // Substring then throws.
            var bytes = new byte[s.Length / 2];
            int i = 0;
            for (int j = 0; i < s.Length; j++)
            {
                // i moves two characters per step while j fills one byte per pair. For "616263"
                // this gives 0x61, 0x62 and 0x63, which UTF-8 decodes to "abc".
                bytes[j] = byte.Parse(s.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                i += 2;
            }

            return bytes;
        }
    }
}
