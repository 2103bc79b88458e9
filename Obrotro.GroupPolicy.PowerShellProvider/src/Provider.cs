/*
 * Most provider operations in this file build a ModelVisitor, give it handlers keyed by model type
 * (Scope, FilterSet, FilterCollection, FilterType, FilterNode, SettingNode, IList, IDictionary)
 * plus a default handler, and pass it to the drive that owns the path, which walks the matching
 * objects and calls those handlers. The model objects are Group Policy scopes, filter sets,
 * filters and settings, exposed through PowerShell's navigation, item and property cmdlets.
 * Operations that create, remove, copy or move children resolve the parent directory and match the
 * leaf name there; operations on an item resolve the path itself. Mutating operations set a
 * ShouldProcess action name and use Save as the finished action, which writes back the visited
 * scopes. Objects that own lists or dictionaries can supply new-item values, dynamic parameters
 * and help through methods found by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Provider;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.PowerShellProvider.Copy;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;
using Obrotro.GroupPolicy.Utilities;
using Obrotro.GroupPolicy.Utilities.Transactions;
using DataModel = Obrotro.GroupPolicy.DataModel;
using ContainerData = Obrotro.GroupPolicy.DataModel.ContainerData;
using PathWalking = Obrotro.GroupPolicy.PowerShellProvider.PathWalking;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    /// <summary>
    /// Registers the provider under the name "ObrotroGroupPolicy". It declares support for
    /// -WhatIf/-Confirm, -Filter, -Include and -Exclude; the Include and Exclude values are handed
    /// to each visitor built by CreateVisitor.
    /// </summary>
    [CmdletProvider("ObrotroGroupPolicy", ProviderCapabilities.ShouldProcess | ProviderCapabilities.Filter | ProviderCapabilities.Include | ProviderCapabilities.Exclude)]
    public class Provider : NavigationCmdletProvider, IPropertyCmdletProvider, ICmdletProviderSupportsHelp
    {
        /// <summary>
        /// Matches a path with a drive prefix and at least two segments before a "Filters" segment,
        /// followed by at least two more segments. For example, "GP:\Domain\Set\Filters\Type\Name"
        /// matches, while "GP:\Domain\Set\Filters\Type" does not. Paths that match are treated as
        /// leaf filter items; every other path counts as a container.
        /// </summary>
        private static readonly Regex s_filterRegex = new Regex(@"^.*:[/\\].*?[/\\].*?[/\\]Filters[/\\].*?[/\\].+$", RegexOptions.Compiled);

        /// <summary>
        /// Ensures MapStateEnums scans the extension assemblies only once per provider instance.
        /// </summary>
        private bool _enumsMapped;

        protected override void GetChildNames(string path, ReturnContainers returnContainers)
        {
            // Uses the ExternalObject target with a read-only visitor, because only names are
            // written here and nothing is saved.
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ExternalObject);
            visitor.ReadOnly = true;
            visitor.DefaultHandler = (item, itemPath) =>
            {
                // Only the leaf segment is written as the child name. The full path is still
                // passed so PowerShell can tell whether the child is a container.
                WriteItemObject(Path.GetFileName(itemPath), itemPath, IsContainer(itemPath));
                return true;
            };
            // Appending "*" to the path makes the drive enumerate every child of the path instead
            // of resolving the path itself.
            ResolvePath(MakePath(path, "*"), visitor);
        }

        protected override Collection<PSDriveInfo> InitializeDefaultDrives()
        {
            // The drives come from GpoDescriptors. The state converters are registered once the
            // drive list has been built, so later property conversions on those drives can use
            // them.
            var drives = new Collection<PSDriveInfo>(GpoDescriptors.InitializeDefaultDrives(ProviderInfo).ToList());
            MapStateEnums();
            return drives;
        }

        protected override bool ItemExists(string path)
        {
            try
            {
                // Any object reached by the resolve counts as existing.
                return GetMatchingObject(path) != null;
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            // A missing drive, scope or segment surfaces as one of the two not-found exceptions,
            // and both mean the item does not exist.
            return false;
        }

        protected override bool HasChildItems(string path)
        {
            var match = false;
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ExternalObject);
            visitor.ReadOnly = true;
            visitor.DefaultHandler = (item, itemPath) =>
            {
                // Throwing stops the walk at the first child found, because only whether a child
                // exists matters. The flag is set before the throw so the result survives the
                // break.
                match = true;
                throw new UserBreakException();
            };
            try
            {
                ResolvePath(MakePath(path, "*"), visitor);
            }
            catch (FileNotFoundException)
            {
                match = false;
            }
            catch (DirectoryNotFoundException)
            {
                match = false;
            }
            return match;
        }

        protected override bool IsValidPath(string path)
        {
            // A path containing wildcard characters cannot name one concrete item, so it is
            // rejected before the drive is consulted.
            if (WildcardPattern.ContainsWildcardCharacters(path))
            {
                return false;
            }
            // GetDrive throws DirectoryNotFoundException when no drive of this provider matches
            // the path's drive name.
            return GetDrive(path).IsValidPath(path);
        }

        protected override bool IsItemContainer(string path)
        {
            return IsContainer(path);
        }

        internal static bool IsContainer(string path)
        {
            // Inverts the filter-leaf pattern: only paths under a Filters type folder, like
            // "...\Filters\Type\Name", are leaves.
            return !s_filterRegex.IsMatch(path);
        }

        protected override void GetChildItems(string path, bool recurse)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ExternalObject);
            // Recursion is done iteratively. Each visited item pushes "its path\*" onto this
            // stack, and the loop resolves pending patterns until none remain or the pipeline is
            // stopping.
            var collectedPaths = new Stack<string>();
            collectedPaths.Push(MakePath(path, "*"));
            visitor.DefaultHandler = (item, itemPath) =>
            {
                WriteItemObject(item, itemPath, IsContainer(itemPath));
                if (recurse)
                {
                    collectedPaths.Push(MakePath(itemPath, "*"));
                }
                return true;
            };
            // Checking Stopping before each pop lets Ctrl+C end a deep -Recurse listing between
            // levels.
            while (!Stopping && collectedPaths.Count > 0)
            {
                ResolvePath(collectedPaths.Pop(), visitor);
            }
        }

        protected override void GetItem(string path)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ExternalObject);
            visitor.ReadOnly = true;
            visitor.DefaultHandler = (item, itemPath) =>
            {
                WriteItemObject(item, itemPath, IsContainer(itemPath));
                return true;
            };
            ResolvePath(path, visitor);
        }

        protected override void NewItem(string path, string itemTypeName, object newItemValue)
        {
            // The new item's name is the leaf of the path. The handlers below act on the parent
            // container, which is resolved from the directory part of the path at the end of this
            // method.
            string newName = Path.GetFileName(path);
            if (WildcardPattern.ContainsWildcardCharacters(newName))
            {
                ThrowTerminatingError(new ErrorRecord(new ArgumentException(Strings.ErrorNewItemInvalidName, "path"),
                                                      "InvalidName", ErrorCategory.InvalidArgument, newName));
            }
            // ModelObject is used because the handlers need the live model objects to add to.
            // FilterItems is off so that Include/Exclude do not hide the parent container itself.
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.DefaultHandler = NotSupportedHandler;
            visitor.ShouldProcessAction = "NewItem";
            visitor.FilterItems = false;
            visitor.FinishedAction = Save;
            // Under a scope, the new item is a filter set. The value may be a FilterSet, or
            // something that converts to one, to copy from; with no value, an empty set is
            // created.
            visitor.AssignHandler<Scope>((scope, scopePath) =>
            {
                if (!visitor.AcceptItem(scopePath, newName))
                {
                    return false;
                }

                // The value is converted to at most one FilterSet; SingleOrDefault throws if the
                // value yields more than one element.
                var filterSet = ConvertPSObjects<FilterSet>(newItemValue).SingleOrDefault();
                if (newItemValue != null && filterSet == null)
                {
                    WriteError(new ErrorRecord(new ArgumentException(Strings.ErrorNewItemInvalidValueFilterSet),
                                               "InvalidNewItemValue", ErrorCategory.InvalidArgument, newItemValue));
                    return false;
                }

                if (filterSet != null)
                {
                    // Settings whose type is not installed on this machine each need confirmation
                    // before they are copied into the new set.
                    var settingsToCopy =
                        filterSet.Settings().Where(s => !s.InstalledSettingType);

                    // Answering No, or No to All, abandons the whole creation. Yes to All ends the
                    // prompting and copies everything.
                    bool yesToAll = false, noToAll = false;
                    foreach (var setting in settingsToCopy)
                    {
                        if (!ShouldContinue(Strings.CopyUninstalledSetting(setting.Name), "NewItem", ref yesToAll, ref noToAll))
                        {
                            return false;
                        }
                        if (yesToAll)
                        {
                            break;
                        }
                        if (noToAll)
                        {
                            return false;
                        }
                    }
                }

                // The new set is created from the scope, filled from the source set if there is
                // one, named, and then committed, in that order.
                FilterSet newFilterSet = scope.CreateFilterSet();
                if (filterSet != null)
                {
                    newFilterSet.CopyFrom(filterSet);
                }
                newFilterSet.Name = newName;
                newFilterSet.Commit();

                // The set written to the pipeline is looked up again by name in the scope. Single
                // requires exactly one set with that name once the commit is done.
                WriteItemObject(scope.FilterSets.Single(f => f.Name == newName), MakePath(scopePath, newName), true);
                return true;
            });
            visitor.AssignHandler<FilterCollection>((filters, filtersPath) =>
            {
                if (!visitor.AcceptItem(filtersPath, newName))
                {
                    return false;
                }

                // If the value converts to an IFilter, that filter is cloned under the new name.
                // Otherwise a filter of the type named by itemTypeName is created from the dynamic
                // parameters.
                IFilter toClone = ConvertPSObjects<IFilter>(newItemValue).SingleOrDefault();
                FilterNode newFilter = toClone == null
                                           ? NewItemCreateFilter(filters, itemTypeName, newItemValue, newName)
                                           : NewItemAdoptFilter(filters, toClone, newName);

                if (newFilter == null)
                {
                    return false;
                }
                // The output path puts the filter's type name between the Filters folder and the
                // new name, for example "Filters\AccessControl\name".
                WriteItemObject(newFilter.Filter, MakePath(MakePath(filtersPath, newFilter.Attribute.Name), newName),
                                false);
                return true;
            });
            visitor.AssignHandler<FilterType>((filterType, filterTypePath) =>
            {
                if (!visitor.AcceptItem(filterTypePath, newName))
                {
                    return false;
                }
                // The type folder fixes the filter type, so filterType.Name is used in place of
                // itemTypeName and the filter is added to the collection that owns the folder.
                IFilter toClone = ConvertPSObjects<IFilter>(newItemValue).SingleOrDefault();
                FilterNode newFilter = toClone == null
                                           ? NewItemCreateFilter(filterType.ParentCollection, filterType.Name,
                                                                 newItemValue, newName)
                                           : NewItemAdoptFilter(filterType.ParentCollection, toClone, newName);

                if (newFilter == null)
                {
                    return false;
                }
                WriteItemObject(newFilter.Filter, MakePath(filterTypePath, newName), false);
                return true;
            });
            visitor.AssignHandler<IList>((list, listPath) =>
            {
                if (!visitor.AcceptItem(listPath, newName))
                {
                    return false;
                }

                // The owner of the list gets a chance to build the new value. It is also switched
                // to its enabled state first, so that adding an entry to a setting's list turns
                // the setting on.
                object currentOwner = FindOwner(listPath);
                EnableOwner(currentOwner);

                // The value is chosen in this order: whatever the owner's CreateNewItem returns,
                // then the value passed by the user, and last the new name itself.
                object newValue = NewItemByOwner(currentOwner, listPath, newName, itemTypeName, newItemValue) ??
                                  newItemValue ?? newName;

                int index;
                // A numeric name is read as an external index and a non-numeric name appends, as
                // the external index after the last item. Either way it is shifted by one before
                // insertion. The returned index is used for the output, in case the list placed the
                // item somewhere else.
                if (!int.TryParse(newName, out index))
                {
                    // Example: with 3 items and the name "x", the index becomes 4, the insertion
                    // happens at 3, and the item is appended. The name "2" inserts at position 1.
                    index = list.Count + 1;
                }

                index = list.InsertPSObject(index - 1, newValue);
                WriteItemObject(list.ExternalObject(index), MakePath(listPath, ListExtensions.ExternalIndex(index)),
                                true);
                return true;
            });
            visitor.AssignHandler<IDictionary>((dictionary, dictionaryPath) =>
            {
                // A duplicate key stops the command with a terminating error before any
                // confirmation is asked.
                if (dictionary.ContainsKey(newName))
                {
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException(Strings.ErrorItemExists(newName)),
                                                          "DuplicatedName", ErrorCategory.InvalidArgument, path));
                }

                if (!visitor.AcceptItem(dictionaryPath, newName))
                {
                    return false;
                }

                object currentOwner = FindOwner(dictionaryPath);
                EnableOwner(currentOwner);

                // Unlike lists, there is no fallback to the name here, so a missing value stays
                // null when it is added under the key.
                object newValue = NewItemByOwner(currentOwner, dictionaryPath, newName, itemTypeName, newItemValue) ??
                                  newItemValue;

                dictionary.ConvertAndAdd(newName, newValue);
                WriteItemObject(dictionary.ExternalObject(newName), MakePath(dictionaryPath, newName), true);
                return true;
            });
            // Resolves the parent container, which is the directory part of the path, so exactly
            // one of the handlers above receives it along with its own path.
            ResolvePath(Path.GetDirectoryName(path), visitor);
        }

        /// <summary>
        /// Returns null when there is no owner, or when the owner has no public
        /// CreateNewItem(string, string, string, object, RuntimeDefinedParameterDictionary). Null
        /// makes the caller fall back to the user's value.
        /// </summary>
        private object NewItemByOwner(object owner, string path, string name, string itemTypeName, object newItemValue)
        {
            if (owner == null)
            {
                return null;
            }
            MethodInfo newItemMethod = owner.GetType().GetMethod("CreateNewItem",
                                                                  new[]
                                                                  {
                                                                      typeof (string),
                                                                      typeof (string),
                                                                      typeof (string),
                                                                      typeof (object),
                                                                      typeof (RuntimeDefinedParameterDictionary)
                                                                  });
            if (newItemMethod == null)
            {
                return null;
            }

            // The first argument is the leaf of the container path, which is the name under which
            // the owner exposes the collection. The current dynamic parameters are passed through
            // unchanged.
            return newItemMethod.Invoke(owner,
                                        new[] {Path.GetFileName(path), name, itemTypeName, newItemValue, DynamicParameters});
        }

        private FilterNode NewItemAdoptFilter(FilterCollection newParent, IFilter toClone, string newName)
        {
            // The cloned filter's type must be one the target collection accepts. Otherwise a
            // non-terminating error is written and nothing is added.
            if (!newParent.AvailableFilters.Contains(newParent.GetAttribute(toClone)))
            {
                WriteError(
                    new ErrorRecord(
                        new ArgumentException(Strings.ErrorCopyInvalidFilterType(newParent.GetAttribute(toClone).LocalizedName)),
                        "InvalidFilterType", ErrorCategory.InvalidArgument, toClone));
                return null;
            }

            // The source filter is cloned rather than moved, so it keeps its own name and place.
            IFilter copy = toClone.Clone();
            copy.Name = newName;
            return newParent.Add(copy);
        }

        private FilterNode NewItemCreateFilter(FilterCollection newParent, string itemTypeName, object newItemValue,
                                               string newName)
        {
            // Type names are matched by case-insensitive prefix, so "Acc" selects a type whose
            // name starts with it. If more than one type matches the prefix, SingleOrDefault
            // throws InvalidOperationException.
            string typeName =
                newParent.AvailableFilters.Where(f => f.Name.StartsWith(itemTypeName, StringComparison.CurrentCultureIgnoreCase)).
                    Select(f => f.Name).SingleOrDefault();

            // An unknown type ends the command, and the error message lists every type name the
            // collection accepts.
            if (typeName == null)
            {
                string msg =
                    Strings.ErrorNewItemUnknownFilterType(string.Join(", ", newParent.AvailableFilters.Select(f => f.Name).ToArray()));
                var err = new ErrorRecord(new ArgumentException(msg, "itemTypeName"), "InvalidType",
                                          ErrorCategory.InvalidArgument, null);
                ThrowTerminatingError(err);
            }

            // A value passed with -Value is copied into the one dynamic-parameter property marked
            // with FilterValueParameterAttribute, after conversion to that property's type.
            if (newItemValue != null && DynamicParameters != null)
            {
                PropertyInfo newItemValueProp =
                    DynamicParameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).
                        Where(prop => prop.GetCustomAttributes(typeof (FilterValueParameterAttribute), true).Any()).
                        SingleOrDefault();
                object converted = null;
                if (newItemValueProp != null)
                {
                    converted = ConvertPSObjects(newItemValueProp.PropertyType, newItemValue).SingleOrDefault();
                }
                // This branch also covers parameter sets with no marked property, where converted
                // stays null.
                if (converted == null)
                {
                    WriteError(new ErrorRecord(new ArgumentException(Strings.ErrorNewItemInvalidValueFilter),
                                               "InvalidNewItemValue", ErrorCategory.InvalidArgument, newItemValue));
                    return null;
                }
                newItemValueProp.SetValue(DynamicParameters, converted, null);
            }

            // The collection builds the filter from the new name, the matched type and the
            // dynamic-parameter object filled in above.
            return newParent.Add(newName, typeName, DynamicParameters);
        }

        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
        protected override object NewItemDynamicParameters(string path, string itemTypeName, object newItemValue)
        {
            // The same wildcard check as NewItem is made here, because PowerShell requests dynamic
            // parameters before the item is created.
            if (WildcardPattern.ContainsWildcardCharacters(Path.GetFileName(path)))
            {
                ThrowTerminatingError(new ErrorRecord(new ArgumentException(Strings.ErrorNewItemInvalidName, "path"),
                                                      "InvalidName", ErrorCategory.InvalidArgument, path));
            }

            object rtn = null;

            // The parent is resolved read-only and unfiltered. Each handler records an object in
            // rtn and breaks off the walk after the first match.
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ReadOnly = true;
            visitor.FilterItems = false;
            visitor.AssignHandler<FilterCollection>((filters, s) =>
            {
                IEnumerable<FilterAttribute> available = filters.AvailableFilters;
                if (!string.IsNullOrEmpty(itemTypeName))
                {
                    // The dynamic parameters of a filter type are a class with a public
                    // parameterless constructor. One instance of it is created for the single type
                    // whose name starts with itemTypeName.
                    rtn =
                        available.Where(f => f.Name.StartsWith(itemTypeName, StringComparison.CurrentCultureIgnoreCase)).
                            Select(f => f.DynamicParameters.GetConstructor(Type.EmptyTypes).Invoke(null)).
                            SingleOrDefault();
                }
                // The walk breaks even when no type was named. rtn then stays null, and the second
                // resolve below gets a chance.
                throw new UserBreakException();
            });
            visitor.AssignHandler<FilterType>((filterType, s) =>
            {
                rtn = filterType.Attribute.DynamicParameters.GetConstructor(Type.EmptyTypes).Invoke(null);
                throw new UserBreakException();
            });
            visitor.AssignHandler<IList>((c, listPath) =>
            {
                rtn = NewItemDynamicParametersByOwner(listPath, itemTypeName, newItemValue);
                throw new UserBreakException();
            });
            visitor.AssignHandler<IDictionary>((c, dictPath) =>
            {
                rtn = NewItemDynamicParametersByOwner(dictPath, itemTypeName, newItemValue);
                throw new UserBreakException();
            });

            // The parent is tried first. If it yields nothing, the full path is resolved too, so a
            // path that names a filter type folder itself still yields that type's parameters.
            // Not-found errors from that second attempt are ignored.
            ResolvePath(Path.GetDirectoryName(path), visitor);
            if (rtn == null)
            {
                try
                {
                    ResolvePath(path, visitor);
                }
                catch (FileNotFoundException)
                {
                }
                catch (DirectoryNotFoundException)
                {
                }
            }
            // When neither resolve produced parameters, the base provider's default result is
            // returned.
            return rtn ?? base.NewItemDynamicParameters(path, itemTypeName, newItemValue);
        }

        /// <summary>
        /// Asks the owner of the list or dictionary for New-Item parameters through a public
        /// NewItemDynamicParameters(string, string, object) method. Returns null if there is no
        /// owner or no such method.
        /// </summary>
        private RuntimeDefinedParameterDictionary NewItemDynamicParametersByOwner(string path, string itemTypeName, object newItemValue)
        {
            object owner = FindOwner(path);
            if (owner == null)
            {
                return null;
            }
            MethodInfo factoryMethod = owner.GetType().GetMethod("NewItemDynamicParameters",
                                                                  new[]
                                                                  {
                                                                      typeof (string), typeof (string), typeof (object)
                                                                  });
            if (factoryMethod == null)
            {
                return null;
            }

            return (RuntimeDefinedParameterDictionary)factoryMethod.Invoke(owner, new[] { Path.GetFileName(path), itemTypeName, newItemValue });
        }

        /// <summary>
        /// The owner is the object one level above the given container path. A SettingNode gives up
        /// its Setting, and a PSObject with a "Value" property gives up that value; anything else
        /// is returned as it is, including null.
        /// </summary>
        private object FindOwner(string path)
        {
            object owner = GetMatchingObject(Path.GetDirectoryName(path));
            var setting = owner as SettingNode;
            if (setting != null)
            {
                return setting.Setting;
            }
            var psOwner = owner as PSObject;
            if (psOwner != null)
            {
                PSPropertyInfo owningProperty = psOwner.Properties["Value"];
                if (owningProperty != null)
                {
                    return owningProperty.Value;
                }
            }
            return owner;
        }

        /// <summary>
        /// Sets a property named State, if the object has one, to the enum member whose number
        /// equals State.Enabled. This works for any enum type that shares that numbering.
        /// </summary>
        private static void EnableOwner(object owner)
        {
            PropertyInfo stateProp = owner.GetType().GetProperty("State");
            if (stateProp != null)
            {
                stateProp.SetValue(owner, Enum.ToObject(stateProp.PropertyType, (int)State.Enabled), null);
            }
        }

        protected override void RemoveItem(string path, bool recurse)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = "Remove";
            visitor.FilterItems = false;
            visitor.DefaultHandler = NotSupportedHandler;
            visitor.FinishedAction = Save;
            // The leaf of the path is a case-insensitive wildcard, so one call can remove several
            // siblings. The parent container is resolved at the end, and each handler below
            // matches its children against this pattern.
            var pattern = new WildcardPattern(Path.GetFileName(path), WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
            visitor.AssignHandler<Scope>((scope, scopePath) =>
            {
                // Matching sets are collected into an array before any deletion, so the scope's
                // collection is not changed while it is being enumerated.
                FilterSet[] deletedFilters =
                    scope.FilterSets.Where(fs => pattern.IsMatch(fs.Name)).Where(
                        fs => visitor.AcceptItem(scopePath, fs.Name))
                        .ToArray();
                foreach (FilterSet setToDelete in deletedFilters)
                {
                    // The unfiltered set cannot be removed. It is reported as an error and
                    // skipped, and the loop goes on with the other matches.
                    if (setToDelete.IsUnfiltered)
                    {
                        WriteError(
                            new ErrorRecord(new ArgumentException(Strings.ErrorRemoveItemUnfiltered),
                                            "CannotRemoveUnfiltered", ErrorCategory.InvalidArgument, setToDelete));
                        continue;
                    }
                    scope.DeleteFilterSet(setToDelete);
                }
                // The result counts as a match only if a deletable set was found, so removing
                // nothing but the unfiltered set reports no change.
                return deletedFilters.Any(f => !f.IsUnfiltered);
            });
            visitor.AssignHandler<FilterType>((filters, filtersPath) =>
            {
                FilterNode[] deletedFilters =
                    filters.Nodes.Where(f => pattern.IsMatch(f.Filter.Name)).Where(
                        f => visitor.AcceptItem(filtersPath, f.Filter.Name)).
                        ToArray();
                foreach (FilterNode node in deletedFilters)
                {
                    // Filter nodes are removed through the collection that owns the type folder,
                    // not through the folder.
                    filters.ParentCollection.Remove(node);
                }
                return deletedFilters.Any();
            });
            visitor.AssignHandler<IList>((list, listPath) =>
            {
                // Candidate positions are tested by their external index, which is the form the
                // user sees in paths, while removal uses the internal position i.
                int[] deletedIndexes =
                    Enumerable.Range(0, list.Count)
                        .Where(i => {
                                          string index = ListExtensions.ExternalIndex(i);
                                          return pattern.IsMatch(index) && visitor.AcceptItem(listPath, index);
                        })
                        .ToArray();
                // Removed by position, from the last, so equal values elsewhere in the list stay.
                foreach (int index in deletedIndexes.Reverse())
                {
                    list.RemoveAt(index);
                }
                return deletedIndexes.Any();
            });
            visitor.AssignHandler<IDictionary>((dictionary, dictionaryPath) =>
            {
                // The keys are copied into an array first, so removal does not change the
                // dictionary while its keys are being enumerated.
                object[] deletedItems =
                    dictionary.Keys.Cast<object>()
                        .Where(k => pattern.IsMatch(k.ToString()))
                        .Where(k => visitor.AcceptItem(dictionaryPath, k.ToString()))
                        .ToArray();
                foreach (object item in deletedItems)
                {
                    dictionary.Remove(item);
                }

                return deletedItems.Any();
            });

            ResolvePath(Path.GetDirectoryName(path), visitor);
        }

        protected override PSDriveInfo NewDrive(PSDriveInfo drive)
        {
            // A drive that is already a DriveInfo, such as one from InitializeDefaultDrives, is
            // accepted as it is.
            if (drive is DriveInfo)
            {
                return drive;
            }
            // New-PSDrive must supply the runtime parameters returned by
            // NewDriveDynamicParameters. Without them the drive cannot be built, and a
            // ParameterBindingException is thrown.
            var dynamicParameters = DynamicParameters as RuntimeDefinedParameterDictionary;
            if (dynamicParameters == null)
            {
                throw new ParameterBindingException();
            }
            return base.NewDrive(new DriveInfo(drive, dynamicParameters));
        }

        protected override object NewDriveDynamicParameters()
        {
            return GpoDescriptors.Parameters;
        }

        protected override void RenameItem(string path, string newName)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = "RenameItem";
            visitor.FinishedAction = Save;
            // A filter set is renamed inside an edit that is then committed. The unfiltered set
            // keeps its name and is reported as an error.
            visitor.AssignHandler<FilterSet>((fs, fsPath) =>
            {
                if (fs.IsUnfiltered)
                {
                    WriteError(
                        new ErrorRecord(new ArgumentException(Strings.ErrorRenameItemUnfiltered),
                                        "CannotRemoveUnfiltered", ErrorCategory.InvalidArgument, fs));
                    return false;
                }
                FilterSet fsEdit = fs.BeginEdit();
                fsEdit.Name = newName;
                fsEdit.Commit();
                WriteItemObject(fs, fsPath, true);
                return true;
            });
            visitor.AssignHandler<FilterNode>((filter, filterPath) =>
            {
                FilterNode filterEdit = filter.BeginEdit();
                filterEdit.Filter.Name = newName;
                filterEdit.Commit();
                WriteItemObject(filter.Filter, filterPath, false);
                return true;
            });
            visitor.DefaultHandler = (obj, objPath) =>
            {
                var listItem = obj as ListItem;
                if (listItem != null)
                {
                    // ListItem.Index holds one more than the internal index. The new name is
                    // converted to an internal index and then raised by one, and the output path
                    // is rebuilt from Index - 1, so it shows the position the item now has.
                    listItem.Index = ListExtensions.InternalIndex(newName) + 1;
                    WriteItemObject(listItem, MakePath(Path.GetDirectoryName(objPath), ListExtensions.ExternalIndex(listItem.Index - 1)), true);
                    return true;
                }
                var dictionaryObj = obj as DictionaryItem;
                if (dictionaryObj != null)
                {
                    // Assigning a new key moves the entry. The output path uses the key as stored,
                    // which can differ from newName if the key is converted.
                    dictionaryObj.Key = newName;
                    WriteItemObject(dictionaryObj, MakePath(Path.GetDirectoryName(objPath), dictionaryObj.Key.ToString()),
                                    true);
                    return true;
                }

                return NotSupportedHandler(obj, objPath);
            };

            ResolvePath(path, visitor);
        }

        protected override void ClearItem(string path)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = "ClearItem";
            visitor.DefaultHandler = NotSupportedHandler;
            visitor.FinishedAction = Save;
            visitor.AssignHandler<FilterSet>((fs, fsPath) =>
            {
                // Clearing a filter set resets it to enabled with an empty description, removes
                // all its filters, and returns each configured setting to Default. Each setting is
                // changed in its own committed edit.
                FilterSet fsEdit = fs.BeginEdit();
                fsEdit.Enabled = true;
                fsEdit.Description = string.Empty;
                fsEdit.Commit();
                fs.Filters.Clear();
                foreach (SettingNode node in fs.Settings().Where(s => s.Configured))
                {
                    SettingNode nodeEdit = node.BeginEdit();
                    nodeEdit.State = State.Default;
                    nodeEdit.Commit();
                }
                WriteItemObject(fs, fsPath, true);
                return true;
            });
            // A node without a setting, such as a category folder, cannot be cleared and is
            // reported as not supported.
            visitor.AssignHandler<SettingNode>((node, nodePath) =>
            {
                if (node.Setting == null)
                {
                    return NotSupportedHandler(node, nodePath);
                }
                SettingNode nodeEdit = node.BeginEdit();
                nodeEdit.State = State.Default;
                nodeEdit.Commit();
                WriteItemObject(node.Setting, nodePath, true);
                return true;
            });
            visitor.AssignHandler<IList>((list, listPath) =>
            {
                // Lists and dictionaries are emptied in place. The emptied container is written
                // back to the pipeline.
                list.Clear();
                WriteItemObject(list, listPath, true);
                return true;
            });
            visitor.AssignHandler<IDictionary>((dict, dictPath) =>
            {
                dict.Clear();
                WriteItemObject(dict, dictPath, true);
                return true;
            });

            ResolvePath(path, visitor);
        }

        protected override void CopyItem(string path, string copyPath, bool recurse)
        {
            CopyOrMove(path, copyPath, "CopyItem", false);
        }

        protected override void MoveItem(string path, string destination)
        {
            CopyOrMove(path, destination, "MoveItem", true);
        }

        /// <summary>
        /// Copy and move share this routine and differ only in the move flag and the ShouldProcess
        /// action name. One CopyContext holds the source, destination and flag for every handler,
        /// and the source's parent is resolved so that the handler for its container type does the
        /// work.
        /// </summary>
        private void CopyOrMove(string source, string destination, string action, bool move)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = action;
            visitor.DefaultHandler = NotSupportedHandler;
            visitor.FinishedAction = Save;
            visitor.FilterItems = false;

            var context = new CopyContext(this, visitor, source, destination, move);

            visitor.AssignHandler<Scope>(new ScopeCopy(context).Copy);
            visitor.AssignHandler<FilterCollection>(new FilterCopy(context).Copy);
            visitor.AssignHandler<FilterType>(new FilterTypeCopy(context).Copy);
            visitor.AssignHandler<IList>(new ListCopy(context).Copy);
            visitor.AssignHandler<IDictionary>(new DictionaryCopy(context).Copy);

            ResolvePath(Path.GetDirectoryName(source), visitor);
        }

        public void GetProperty(string path, Collection<string> providerSpecificPickList)
        {
            // Each requested property name is a case-insensitive wildcard. A null list leaves
            // wildcards null, and in that case the filter below is never applied.
            IEnumerable<WildcardPattern> wildcards =
                providerSpecificPickList?.Select(s => new WildcardPattern(s, WildcardOptions.IgnoreCase));
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ExternalObject);
            visitor.DefaultHandler = (item, itemPath) =>
            {
                // Types that Utilities marks as ignored produce no property output and count as
                // unmatched.
                if (Utilities.IsIgnoredType(item.GetType()))
                {
                    return false;
                }
                IEnumerable<PropertyDescriptor> properties =
                    TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>();
                // An empty or missing pick list selects every property of the item.
                if (providerSpecificPickList != null && providerSpecificPickList.Count > 0)
                {
                    properties =
                        properties.Where(p => wildcards.Any(w => w.IsMatch(p.Name)));
                }

                var dynamicProperties = new PSObject();
                foreach (PropertyDescriptor property in properties)
                {
                    // Each selected property is wrapped together with its item, so the output
                    // object exposes the item's properties by name.
                    dynamicProperties.Properties.Add(new ActionProperty<object>(property, item));
                }

                WritePropertyObject(dynamicProperties, itemPath);
                return true;
            };
            ResolvePath(path, visitor);
        }

        public object GetPropertyDynamicParameters(string path, Collection<string> providerSpecificPickList)
        {
            return null;
        }

        public void SetProperty(string path, PSObject propertyValue)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = "SetProperty";
            visitor.FinishedAction = Save;

            // Filter sets, filters and settings are changed through BeginEdit and Commit. The
            // handlers for lists, dictionaries and other objects change their target directly.
            visitor.AssignHandler<FilterSet>((fs, fsPath) =>
            {
                FilterSet fsEdit = fs.BeginEdit();
                ApplyDirectly(fsEdit, propertyValue);
                fsEdit.Commit();
                WritePropertyObject(fs, fsPath);
                return true;
            });
            visitor.AssignHandler<FilterNode>((filter, filterPath) =>
            {
                FilterNode filterEdit = filter.BeginEdit();
                ApplyDirectly(filterEdit.Filter, propertyValue);
                filterEdit.Commit();
                WritePropertyObject(filter.Filter, filterPath);
                return true;
            });
            visitor.AssignHandler<SettingNode>((node, nodePath) =>
            {
                if (node.Setting == null)
                {
                    return NotSupportedHandler(node, nodePath);
                }
                SettingNode nodeEdit = node.BeginEdit();
                // Setting values without giving State also enables the setting. If State is given,
                // ApplyDirectly applies it afterwards, so it takes the last word.
                if (!propertyValue.Properties.Any(p => p.Name.Equals("State", StringComparison.CurrentCultureIgnoreCase)))
                {
                    nodeEdit.State = State.Enabled;
                }
                ApplyDirectly(nodeEdit.Setting, propertyValue);
                // Commit can reject the values with InvalidOperationException. That is reported as
                // a non-terminating ValidationFailed error, and the node counts as unmatched.
                try
                {
                    nodeEdit.Commit();
                    WritePropertyObject(node.Setting, nodePath);
                    return true;
                }
                catch (InvalidOperationException ex)
                {
                    WriteError(new ErrorRecord(ex, "ValidationFailed",
                                               ErrorCategory.InvalidOperation, node.Setting));
                    return false;
                }
            });
            visitor.AssignHandler<IList>((list, listPath) =>
            {
                foreach (PSPropertyInfo prop in propertyValue.Properties)
                {
                    // Each property name is handed to ReplacePSObject as the position to replace,
                    // so the properties of the input object address existing list entries.
                    list.ReplacePSObject(prop.Name, prop.Value);
                }
                WritePropertyObject(list, listPath);
                return true;
            });
            visitor.AssignHandler<IDictionary>((dictionary, dictionaryPath) =>
            {
                foreach (PSPropertyInfo prop in propertyValue.Properties)
                {
                    // Each property of the input object becomes a key and a converted value in the
                    // dictionary.
                    dictionary.ConvertAndAdd(prop.Name, prop.Value);
                }
                WritePropertyObject(dictionary, dictionaryPath);
                return true;
            });
            visitor.DefaultHandler = (item, itemPath) =>
            {
                ApplyDirectly(item, propertyValue);
                WritePropertyObject(item, itemPath);
                return true;
            };

            ResolvePath(path, visitor);
        }

        public object SetPropertyDynamicParameters(string path, PSObject propertyValue)
        {
            return null;
        }

        public void ClearProperty(string path, Collection<string> propertyToClear)
        {
            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ShouldProcessAction = "ClearProperty";
            visitor.DefaultHandler = NotSupportedHandler;
            visitor.FinishedAction = Save;
            // On a filter set, only Enabled (reset to true) and Description (reset to empty) can
            // be cleared. Name and Priority are refused, unknown names are reported, and the edit
            // is committed either way.
            visitor.AssignHandler<FilterSet>((fs, fsPath) =>
            {
                FilterSet fsEdit = fs.BeginEdit();
                foreach (string prop in propertyToClear)
                {
                    if (prop.Equals("Name", StringComparison.CurrentCultureIgnoreCase) ||
                        prop.Equals("Priority", StringComparison.CurrentCultureIgnoreCase))
                    {
                        WriteError(
                            new ErrorRecord(
                                new ArgumentException(Strings.ErrorClearPropertyInvalid(prop)),
                                "InvalidClear", ErrorCategory.InvalidArgument, prop));
                    }
                    else if (prop.Equals("Enabled", StringComparison.CurrentCultureIgnoreCase))
                    {
                        fsEdit.Enabled = true;
                    }
                    else if (prop.Equals("Description", StringComparison.CurrentCultureIgnoreCase))
                    {
                        fsEdit.Description = string.Empty;
                    }
                    else
                    {
                        WriteError(
                            new ErrorRecord(
                                new ArgumentException(Strings.ErrorClearPropertyUnknown(prop)),
                                "UnknownProperty", ErrorCategory.InvalidArgument, prop));
                    }
                }
                fsEdit.Commit();
                WritePropertyObject(fs, fsPath);
                return true;
            });
            visitor.AssignHandler<SettingNode>((node, nodePath) =>
            {
                if (node.Setting == null)
                {
                    NotSupportedHandler(node, nodePath);
                    return false;
                }
                // Two edits of the same node are opened. One is reset to defaults and only
                // supplies values; only the other is committed, so the defaults copy is never
                // saved.
                SettingNode toEdit = node.BeginEdit();
                SettingNode defaults = node.BeginEdit();
                defaults.SetToDefaults();

                // Pairs every requested name with every property of the setting and keeps the
                // pairs whose names match without regard to case. Requested names that match no
                // property are silently skipped.
                var descriptors =
                    propertyToClear.SelectMany(
                        prop => TypeDescriptor.GetProperties(toEdit.Setting).Cast<PropertyDescriptor>(),
                        (prop, descriptor) => new { prop, descriptor }).Where(
                            a => a.prop.ToUpperInvariant() == a.descriptor.Name.ToUpperInvariant()).Select(
                                a => a.descriptor);

                foreach (PropertyDescriptor p in descriptors)
                {
                    p.SetValue(toEdit.Setting, p.GetValue(defaults.Setting));
                }
                toEdit.Commit();
                WritePropertyObject(node.Setting, nodePath);
                return true;
            });

            ResolvePath(path, visitor);
        }

        public object ClearPropertyDynamicParameters(string path, Collection<string> propertyToClear)
        {
            return null;
        }

        private void ApplyDirectly(object item, PSObject propertyValue)
        {
            ApplyDirectly(item, propertyValue.Properties.Select(p => new KeyValuePair<string, object>(p.Name, p.Value)));
        }

        /// <summary>
        /// Matches each name-value pair to the item's property descriptor by upper-cased name. Each
        /// pair is then handled by whether the property is writable, a read-only list, or neither.
        /// </summary>
        private void ApplyDirectly(object item, IEnumerable<KeyValuePair<string, object>> propertyValues)
        {
            var unsetProperties =
                propertyValues.GroupJoin(TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>(),
                                         value => value.Key.ToUpperInvariant(),
                                         descriptor => descriptor.Name.ToUpperInvariant(),
                                         (value, matchingDescriptor) =>
                                         new
                                         {
                                             Descriptor = matchingDescriptor.SingleOrDefault(),
                                             Name = value.Key,
                                             value.Value
                                         });

            foreach (var p in unsetProperties)
            {
                PropertyDescriptor property = p.Descriptor;
                // "Value" falls back to a property named "Values", so a single-valued name also
                // works for settings that hold several values.
                if (property == null && p.Name.Equals("Value", StringComparison.OrdinalIgnoreCase))
                {
                    property =
                        TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Where(
                            d => d.Name.Equals("Values", StringComparison.OrdinalIgnoreCase)).SingleOrDefault();
                }

                // An unknown property name stops the whole command, even when other pairs were
                // valid.
                if (property == null)
                {
                    ThrowTerminatingError(new ErrorRecord(
                                              new ArgumentException(Strings.ErrorClearPropertyUnknown(p.Name)),
                                              "PropertyNotFound", ErrorCategory.InvalidArgument, item));
                }
                else if (!property.IsReadOnly)
                {
                    // Only the first converted element is assigned, so an array passed to a scalar
                    // property keeps just its first item.
                    property.SetValue(item, ConvertPSObjects(property.PropertyType, p.Value).First());
                }
                else if (!typeof (IList).IsAssignableFrom(property.PropertyType))
                {
                    ThrowTerminatingError(new ErrorRecord(
                                              new ArgumentException(Strings.ErrorPropertyReadOnly(p.Name)),
                                              "PropertyReadOnly", ErrorCategory.InvalidArgument, item));
                }
                else
                {
                    // A read-only list property is filled in place: it is cleared, then each
                    // converted element is added. The element type is the list's first generic
                    // argument, or object. For example, @("a","b") on a List<string> leaves
                    // exactly "a" and "b".
                    var currentValue = (IList)property.GetValue(item);
                    Type itemType = currentValue.GetType().GetGenericArguments().FirstOrDefault()
                                    ?? typeof (object);
                    currentValue.Clear();
                    foreach (object obj in ConvertPSObjects(itemType, p.Value))
                    {
                        currentValue.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Typed wrapper over the conversion below; Cast throws if Convert returns an object that
        /// is not a T.
        /// </summary>
        private static IEnumerable<T> ConvertPSObjects<T>(object value)
        {
            return ConvertPSObjects(typeof (T), value).Cast<T>();
        }

        private static IEnumerable<object> ConvertPSObjects(Type destination, object value)
        {
            // A script block is run first, and its output is what gets converted, so -Value {...}
            // can compute its input.
            var script = value as ScriptBlock;
            if (script != null)
            {
                value = script.Invoke();
            }

            var enumerable = value as IEnumerable;
            // Strings are enumerable but must stay whole, so they and all non-enumerable values,
            // null included, become a single element.
            if (enumerable == null || value is string)
            {
                enumerable = new[] {value};
            }

            // The results are produced lazily: nothing is converted until the caller enumerates,
            // for example through SingleOrDefault or First.
            foreach (object obj in enumerable)
            {
                yield return Utilities.Convert(destination, obj);
            }
        }

        public string GetHelpMaml(string helpItemName, string path)
        {
            // Help for New-PSDrive comes from an embedded resource and does not depend on the
            // path.
            if (helpItemName == "New-PSDrive")
            {
                var newPSDriveStream = new StreamReader(GetType().Assembly.GetManifestResourceStream("Obrotro.GroupPolicy.PowerShellProvider.Help.New-PSDrive.xml"));
                return newPSDriveStream.ReadToEnd();
            }

            ModelVisitor visitor = CreateVisitor(ResolvePathTarget.ModelObject);
            visitor.ReadOnly = true;
            string xml = null;

            // Containers that have no help of their own are handled by doing nothing, so xml stays
            // null for them instead of falling through to the parent lookup below.
            visitor.AssignHandler<IEnumerable<Scope>>((m, matchingPath) => true);
            visitor.AssignHandler<Scope>((scope, matchingPath) => true);
            visitor.AssignHandler<FilterSet>((fs, matchingPath) => true);
            visitor.AssignHandler<FilterCollection>((fc, matchingPath) => true);
            visitor.AssignHandler<IFilter>((filter, matchingPath) => true);

            visitor.AssignHandler<SettingNode>((node, matchingPath) =>
            {
                if (node.Setting == null)
                {
                    return true;
                }
                // Line breaks in the explanation become closing and reopening MAML paragraphs, so
                // each line of text renders as its own paragraph.
                const string newlineEscape = "</maml:para><maml:para /><maml:para>";

                var helpTemplateStream = new StreamReader(GetType().Assembly.GetManifestResourceStream("Obrotro.GroupPolicy.PowerShellProvider.Help.SettingHelpTemplate.xml"));
                
                // The template is filled through string.Format: {0} is the explanation, {1} is the
                // enum tables from FormatEnumsForHelp, and {2} is the path of the setting.
                string origXml = string.Format(CultureInfo.CurrentCulture, helpTemplateStream.ReadToEnd(), node.LocalizedExplanation.Replace("\n", newlineEscape), FormatEnumsForHelp(node.StringTables), matchingPath);

                var doc = new XmlDocument();
                // With no resolver, loading the template does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(origXml);

                var mgr = new XmlNamespaceManager(doc.NameTable);
                mgr.AddNamespace("command", "http://schemas.microsoft.com/maml/dev/command/2004/10");

                // The cmdlet name is split at its first hyphen into verb and noun.
                // "Set-ItemProperty" gives "Set" and "ItemProperty", which select the matching
                // command section of the template.
                string[] verbAndNoun = helpItemName.Split(new[] {'-'}, 2);

                string selectPath = "/settingTemplates/command:command/command:details[command:verb='" + verbAndNoun[0] + "' and command:noun='" + verbAndNoun[1] + "']";

                XmlNode commandDetails = doc.SelectSingleNode(selectPath, mgr);
                // If the template has no section for this cmdlet, the whole filled template is
                // returned.
                xml = commandDetails == null ? origXml : commandDetails.ParentNode.OuterXml;
                return true;
            });
            visitor.AssignHandler<FilterType>((type, matchingPath) =>
            {
                // Of all filter types, only AccessControl has bundled help. Other filter types
                // leave xml null.
                if (type.Attribute.Name == "AccessControl")
                {
                    var acFilterHelpStream = new StreamReader(GetType().Assembly.GetManifestResourceStream("Obrotro.GroupPolicy.PowerShellProvider.Help.New-Item-AccessControlFilter.xml"));
                    xml = acFilterHelpStream.ReadToEnd();

                }
                return true;
            });
            visitor.AssignHandler<IList>((list, matchingPath) =>
            {
                xml = GetHelpByOwner(matchingPath, helpItemName);
                return true;
            });
            visitor.AssignHandler<IDictionary>((dictionary, matchingPath) =>
            {
                xml = GetHelpByOwner(matchingPath, helpItemName);
                return true;
            });

            visitor.DefaultHandler = (item, itemPath) =>
            {
                // Any other object asks for the help of its parent path. The lookup climbs one
                // level per call until it reaches a type handled above.
                xml = GetHelpMaml(helpItemName, Path.GetDirectoryName(itemPath));
                return true;
            };
            ResolvePath(path, visitor);

            return xml;
        }

        /// <summary>
        /// Builds a MAML inputTypes element with one inputType for each string table whose key is
        /// an enum. Each description lists the table's entries as "key = value" lines. Tables keyed
        /// by types that are not enums are left out.
        /// </summary>
        private static string FormatEnumsForHelp(IDictionary<Type, IDictionary> stringTables)
        {
            XNamespace maml = "http://schemas.microsoft.com/maml/2004/10";
            XNamespace command = "http://schemas.microsoft.com/maml/dev/command/2004/10";
            XNamespace dev = "http://schemas.microsoft.com/maml/dev/2004/10";
            // For a table holding A→x and B→y, the paragraph text is "A = x\nB = y". The type name
            // shown comes from Strings.Enumeration applied to the enum's full name.
            IEnumerable<XElement> types = stringTables.Where(table => table.Key.IsEnum).Select(
                table => new
                {
                    table,
                    pairs = table.Value.Keys.Cast<object>().Select(
                        key => string.Format(CultureInfo.CurrentCulture, "{0} = {1}", key, table.Value[key]))
                })
                .Select(a => new XElement(command + "inputType",
                                          new XElement(dev + "type",
                                                       new XElement(maml + "name",
                                                                    Strings.Enumeration(a.table.Key.FullName))),
                                          new XElement(maml + "description",
                                                       new XElement(maml + "para", string.Join("\n", a.pairs.ToArray())))));

            return new XElement(command + "inputTypes", types).ToString();
        }

        /// <summary>
        /// Lists and dictionaries defer to their owner's public GetHelpMaml(string). Null, meaning
        /// no help, is returned when the owner or that method is missing.
        /// </summary>
        private string GetHelpByOwner(string path, string helpItemName)
        {
            object owner = FindOwner(path);
            if (owner == null)
            {
                return null;
            }
            MethodInfo helpMethod = owner.GetType().GetMethod("GetHelpMaml",
                                                              new[] {typeof (string)});
            if (helpMethod == null)
            {
                return null;
            }
            return (string)helpMethod.Invoke(owner, new object[] { helpItemName });
        }

        internal DriveInfo GetDrive(string path)
        {
            // The drive of the current command is reused when the path is empty or starts with
            // that drive's root, compared without regard to case. This avoids running a script.
            var info = PSDriveInfo as DriveInfo;
            if (info != null)
            {
                if (string.IsNullOrEmpty(path) || path.StartsWith(info.Root, StringComparison.OrdinalIgnoreCase))
                {
                    return info;
                }
            }

            // Otherwise the drive name is the first non-empty segment before a path or volume
            // separator. For example, "GP:\Scope" gives "GP", which is passed to Get-PSDrive.
            char[] separators = DriveInfo.PathSeparators.Concat(new[] {Path.VolumeSeparatorChar}).ToArray();
            string drive = path.Split(separators, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            // A path with no segments runs Get-PSDrive with no arguments, and the first drive it
            // lists is used.
            object[] scriptArgs = drive == null ? new object[0] : new object[] { drive };
            Collection<PSObject> results = InvokeCommand.InvokeScript(false, ScriptBlock.Create("Get-PSDrive @args"), null, scriptArgs);
            info = (from p in results select p.BaseObject).FirstOrDefault() as DriveInfo;

            // If the drive found does not belong to this provider, it is treated as missing, which
            // callers such as ItemExists read as not found.
            if (info == null)
            {
                throw new DirectoryNotFoundException(Strings.ErrorDriveNotFound(drive));
            }
            return info;
        }

        /// <summary>
        /// Every resolve goes through the drive that owns the path, which walks it and calls the
        /// visitor's handlers.
        /// </summary>
        private void ResolvePath(string path, ModelVisitor visitor)
        {
            GetDrive(path).ResolvePath(path, visitor);
        }

        private ModelVisitor CreateVisitor(ResolvePathTarget target)
        {
            // Passes the cmdlet's Include and Exclude so the visitor can apply them to the items
            // it visits.
            return new ModelVisitor(this, target, Include, Exclude);
        }

        /// <summary>
        /// Resolves a path to the live model object for internal use. It ignores Include and
        /// Exclude, does not filter, and keeps the last object visited. Not-found exceptions are
        /// passed on to the caller.
        /// </summary>
        internal object GetMatchingObject(string path)
        {
            var visitor = new ModelVisitor(this, ResolvePathTarget.ModelObject, null, null)
            {
                ReadOnly = true,
                FilterItems = false
            };

            object rtn = null;
            visitor.DefaultHandler = (o, s) =>
            {
                rtn = o;
                return true;
            };
            ResolvePath(path, visitor);
            return rtn;
        }

        internal Scope ScopeOf(string path)
        {
            // The first two segments are the drive and the scope. "GP:\Scope\Set" gives "GP:" and
            // "Scope", which are resolved together; a result that is not a Scope gives null.
            string[] parts = path.Split(DriveInfo.PathSeparators);
            if (parts.Length >= 2)
            {
                return GetMatchingObject(MakePath(parts[0], parts[1])) as Scope;
            }
            return null;
        }

        /// <summary>
        /// Writes a non-terminating NotSupported error for the item's path and reports the item as
        /// unmatched.
        /// </summary>
        private bool NotSupportedHandler(object item, string itemPath)
        {
            WriteError(
                new ErrorRecord(new NotSupportedException(), "NotSupported", ErrorCategory.InvalidType, itemPath));
            return false;
        }

        /// <summary>
        /// Runs after a mutating walk. When nothing matched, it returns at once. Otherwise it saves
        /// each visited scope whose drive has automatic write-back turned on.
        /// </summary>
        private void Save(bool matched, IEnumerable<KeyValuePair<string, Scope>> visitedScopes)
        {
            if (!matched)
            {
                return;
            }
            WriteVerbose(Strings.VerboseSaving);
            var sw = new Stopwatch();
            try
            {
                sw.Start();
                foreach (KeyValuePair<string, Scope> kvp in visitedScopes)
                {
                    // Each key is a path, so the drive is looked up per scope, and scopes on
                    // different drives follow their own drive's write-back setting.
                    DriveInfo info = GetDrive(kvp.Key);
                    if (kvp.Value != null && info.AutoWriteBack)
                    {
                        try
                        {
                            // The save of the scope is bracketed by AddVisitor and RemoveVisitor
                            // on its drive, and the finally block ensures RemoveVisitor runs even
                            // when Save throws.
                            info.AddVisitor();
                            kvp.Value.Save();
                        }
                        finally
                        {
                            info.RemoveVisitor();
                        }
                    }
                }
            }
            finally
            {
                // The elapsed time is reported in verbose output even when a save fails.
                sw.Stop();
                WriteVerbose(Strings.VerboseSavingFinished(sw.ElapsedMilliseconds));
            }
        }

        private void MapStateEnums()
        {
            if (!_enumsMapped)
            {
                // The flag is set before scanning, so the scan is not repeated even if it throws
                // part way through.
                _enumsMapped = true;
                // Finds every exported type named State, StateDefault or StateAllowed in the
                // extension assemblies, without checking that each one is an enum.
                IEnumerable<Type> types =
                    ContainerData.ExtensionAssemblies.Assemblies.SelectMany(
                        asm => asm.GetExportedTypes(), (asm, type) => new { asm, type }).Where(
                            a => a.type.Name == "State" || a.type.Name == "StateDefault" || a.type.Name == "StateAllowed").
                        Select(a => a.type);
                foreach (Type t in types)
                {
                    // Registering the converter through TypeDescriptor makes conversions that go
                    // through the type's TypeConverter use the synonyms below.
                    TypeDescriptor.AddAttributes(t, new TypeConverterAttribute(typeof (AmpStateEnumConverter)));
                }
            }
        }

        /// <summary>
        /// An enum converter that also accepts state synonyms, compared without regard to case. Any
        /// other value goes to the normal EnumConverter.
        /// </summary>
        private class AmpStateEnumConverter : EnumConverter
        {
            /// <summary>
            /// TypeDescriptor creates the converter with the enum type as its argument, so one
            /// class serves every registered state enum.
            /// </summary>
            public AmpStateEnumConverter(Type t)
                : base(t)
            {
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                var valueStr = value as string;
                if (valueStr != null)
                {
                    switch (valueStr.ToUpperInvariant())
                    {
                        // "Enabled" and "Allowed" both map to the target enum's member with
                        // State.Enabled's number.
                        case "ENABLED":
                        case "ALLOWED":
                            return Enum.ToObject(EnumType, (int) State.Enabled);
                        // "Disabled", "UseDefault" and "Prohibited" all map to the member with
                        // State.Disabled's number.
                        case "DISABLED":
                        case "USEDEFAULT":
                        case "PROHIBITED":
                            return Enum.ToObject(EnumType, (int) State.Disabled);
                    }
                }
                // Other strings and non-string values are converted by the base EnumConverter,
                // which handles member names and numbers.
                return base.ConvertFrom(context, culture, value);
            }
        }
    }
}
