/*
 * Builds the provider's drives, dynamic parameters and user and computer Scope objects by calling
 * public static members that descriptor types expose under fixed names, through reflection.
 * Descriptor types are matched by full name in the extension assemblies, using names from the
 * registry or three built-in defaults. The parameter set of the parameters the caller set picks
 * one owning type. Each of that type's methods receives the whole parameter dictionary. A member a
 * descriptor lacks is skipped or replaced by a default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Security;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.Filters;
using ContainerData = Obrotro.GroupPolicy.DataModel.ContainerData;
using Microsoft.Win32.SafeHandles;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    internal static partial class GpoDescriptors
    {
        /// <summary>
        /// Maps each parameter set name to the descriptor type that declares it. It is filled on
        /// the first read of ParameterSets.
        /// </summary>
        private static IDictionary<string, Type> _parameterSets;

        /// <summary>
        /// Holds the deferred query from LoadTypes, so each enumeration scans the assemblies again.
        /// </summary>
        private static IEnumerable<Type> _descriptorTypes;

        /// <summary>
        /// Each descriptor with an InitializeDefaultDrives method adds one drive per parameter
        /// dictionary it returns. A descriptor that throws is traced and skipped, so the others
        /// still add their drives.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static IEnumerable<PSDriveInfo> InitializeDefaultDrives(ProviderInfo provider)
        {
            var driveInfos = new List<PSDriveInfo>();
            var mis = DescriptorTypes.Select(t => t.GetMethod("InitializeDefaultDrives")).Where(m => m != null);
            foreach (var mi in mis)
            {
                try
                {
                    // Passing null invokes the method with no arguments. A result of any other
                    // type adds no drives.
                    if (!(Invoke(mi, null) is IEnumerable<RuntimeDefinedParameterDictionary> dictionaries)) continue;
                    // Missing keys fall back to an empty name and description, root \ and no
                    // credential. The dictionary is kept with its drive in a DriveInfo.
                    driveInfos.AddRange(dictionaries.Select(dict => new DriveInfo(new PSDriveInfo(ValueIfSet(dict, "Name", string.Empty), provider, ValueIfSet(dict, "Root", @"\"), ValueIfSet(dict, "Description", string.Empty), ValueIfSet<PSCredential>(dict, "Credential", null)), dict)));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
            return driveInfos;
        }

        /// <summary>
        /// Reads the entry whenever the key exists, whether or not IsSet is true. The cast fails
        /// when the stored value has another type.
        /// </summary>
        private static T ValueIfSet<T>(RuntimeDefinedParameterDictionary paramDict, string key, T defaultValue) =>
            paramDict.ContainsKey(key) ? (T)paramDict[key].Value : defaultValue;

        /// <summary>
        /// Merges every descriptor's static Parameters dictionary into one, rebuilt on each read.
        /// Add throws ArgumentException when two descriptors share a parameter name.
        /// </summary>
        internal static RuntimeDefinedParameterDictionary Parameters
        {
            get
            {
                var paramArray = (from type in DescriptorTypes
                         select new { type, prop = type.GetProperty("Parameters") }
                into a where a.prop != null && a.prop.CanRead
                         select new { a.type, dict = a.prop.GetValue(null, null) as RuntimeDefinedParameterDictionary }
                into a where a.dict != null
                         from param in a.dict.Values
                         select param).ToArray();

                var paramDict = new RuntimeDefinedParameterDictionary();
                foreach (var param in paramArray)
                {
                    paramDict.Add(param.Name, param);
                }
                return paramDict;
            }
        }

        /// <summary>
        /// Both scopes are built immediately, user first. A phase whose GPO method returns null is
        /// left out.
        /// </summary>
        internal static IEnumerable<Scope> CreateModel(RuntimeDefinedParameterDictionary diParams)
        {
            var owner = GetOwner(diParams);
            return (new[]
                {
                    CreateScope(diParams, owner, "GetUserType", "GetUserGpo", Phase.User),
                    CreateScope(diParams, owner, "GetMachineType", "GetMachineGpo", Phase.Computer)
                }).Where(s => s != null);
        }

        /// <summary>
        /// The owner's optional Refresh receives the dictionary as its only argument.
        /// </summary>
        internal static void Refresh(RuntimeDefinedParameterDictionary diParams)
        {
            var owner = GetOwner(diParams);
            var refresh = owner.GetMethod("Refresh");
            if (refresh == null) return;
            Invoke(refresh, diParams);
        }

        /// <summary>
        /// Collects the distinct non-empty set names of the parameters that were set. If none are
        /// set, or one parameter from set A and one from set B are both set, it throws
        /// ParameterBindingException.
        /// </summary>
        private static Type GetOwner(RuntimeDefinedParameterDictionary diParams)
        {
            var sets = (from r in diParams.Values where r.IsSet select GetParameterSet(r)).Distinct().Where(s => s != null);
            if (sets.Count() != 1)
            {
                throw new ParameterBindingException();
            }
            return ParameterSets[sets.First()];
        }

        /// <summary>
        /// A null GPO value means no scope for this phase, and a Stream gives a stream-backed
        /// scope. Any other value must be a string, which is paired with the GpoType. If the owner
        /// has Save, it runs with the same parameters once the scope raises SaveFinished.
        /// </summary>
        private static Scope CreateScope(RuntimeDefinedParameterDictionary diParams, Type owner, string typeMethod, string gpoMethod, Phase phase)
        {
            var type = GetValue(owner, diParams, typeMethod, GpoType.LocalFolder);
            var useXml = GetValue(owner, diParams, "UseXml", false);
            var obj = GetValue<object>(owner, diParams, gpoMethod, null);
            if (obj == null) return null;
            Scope scope = (obj is Stream stream) ? new Scope(stream, phase, useXml) : new Scope(type, (string)obj, phase, useXml);
            var save = owner.GetMethod("Save");
            if (save != null)
            {
                scope.SaveFinished += (s, e) => Invoke(save, diParams);
            }
            return scope;
        }

        /// <summary>
        /// Returns defaultValue when the owner lacks the method or the method returns null.
        /// Otherwise it casts the result to T.
        /// </summary>
        private static T GetValue<T>(Type owner, RuntimeDefinedParameterDictionary diParams, string method, T defaultValue)
        {
            var mi = owner.GetMethod(method);
            if (mi == null) return defaultValue;
            var obj = Invoke(mi, diParams);
            return obj == null ? defaultValue : (T)obj;
        }

        /// <summary>
        /// Registry names take precedence, and an empty or absent list falls back to the three
        /// built-in descriptors. Names match full type names case-insensitively across every
        /// extension assembly.
        /// </summary>
        private static IEnumerable<Type> LoadTypes()
        {
            var toFind = ReadDescriptorTypes();
            if (toFind == null || !toFind.Any())
            {
                toFind = new[] {
                    "Obrotro.GroupPolicy.Schema.GpoDescriptors.DomainGpo",
                    "Obrotro.GroupPolicy.Schema.GpoDescriptors.LocalGpo",
                    "Obrotro.GroupPolicy.Schema.GpoDescriptors.FileGpo"
                };
            }
            var types = from asm in ContainerData.ExtensionAssemblies.Assemblies
                        from type in asm.GetTypes()
                        where toFind.Contains(type.FullName, StringComparer.OrdinalIgnoreCase)
                        select type;
            return types;
        }

        /// <summary>
        /// Distinct drops repeats when one type has several parameters in the same set.
        /// ToDictionary throws if two types claim one set name.
        /// </summary>
        private static IDictionary<string, Type> ParameterSets
        {
            get
            {
                if (_parameterSets == null)
                {
                    var paramArray = (from type in DescriptorTypes
                             select new { type, prop = type.GetProperty("Parameters") }
                    into a where a.prop != null && a.prop.CanRead
                             select new { a.type, dict = a.prop.GetValue(null, null) as RuntimeDefinedParameterDictionary }
                    into a where a.dict != null
                             from param in a.dict.Values
                             select new { a.type, param }).ToArray();

                    _parameterSets = (from x in paramArray select new { x.type, set = GetParameterSet(x.param) }).Where(x => x.set != null).Distinct().ToDictionary(x => x.set, x => x.type);
                }
                return _parameterSets;
            }
        }

        private static string GetParameterSet(RuntimeDefinedParameter param)
         {
            // SingleOrDefault throws when a parameter carries more than one ParameterAttribute. A
            // missing attribute or an empty set name gives null.
            var attr = param.Attributes.SingleOrDefault(a => a is ParameterAttribute) as ParameterAttribute;
            if (attr != null && !string.IsNullOrEmpty(attr.ParameterSetName))
            {
                return attr.ParameterSetName;
            }
            return null;
        }

        /// <summary>
        /// Rethrows the exception the target itself threw rather than the TargetInvocationException
        /// wrapper.
        /// </summary>
        private static object Invoke(MethodInfo methodInfo, params object[] parameters)
        {
            try
            {
                return methodInfo.Invoke(null, parameters);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static IEnumerable<Type> DescriptorTypes
        {
            get
            {
                if (_descriptorTypes == null)
                {
                    _descriptorTypes = LoadTypes();
                }
                return _descriptorTypes;
            }
        }
    }
}
