/*
 * Saves a policy scope automatically when anything inside it changes. Watch walks the scope's
 * filter sets, filters, setting nodes and setting objects, and subscribes to the collection-change
 * or property-change event that each object raises. A collection change attaches to added objects
 * and detaches from removed ones, then triggers the same save path as a property change. Saving
 * happens only when the drive has AutoWriteBack on and no visitor is active. Save runs with a
 * visitor registered on the drive until it returns or throws.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    internal class ModelWatcher
    {
        private DriveInfo _drive;
        private DataModel.Scope _scope;

        public static void Watch(DriveInfo drive, DataModel.Scope scope)
        {
            // The watcher is not stored here. The event subscriptions made by Attach hold the
            // reference to it.
            var watcher = new ModelWatcher(drive, scope);

            TreeWalker.FindMutables(scope, watcher.Attach);
        }

        private ModelWatcher(DriveInfo drive, DataModel.Scope scope)
        {
            _drive = drive;
            _scope = scope;
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove and Replace keep subscriptions in step with the collection's contents.
            // Other actions, such as Move or Reset, change no subscriptions but still go on to the
            // save.
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var obj in e.NewItems)
                        Dispatch(obj, Attach);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var obj in e.OldItems)
                        Dispatch(obj, Detach);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (var obj in e.OldItems)
                        Dispatch(obj, Detach);
                    foreach (var obj in e.NewItems)
                        Dispatch(obj, Attach);
                    break;
            }

            // Any collection change counts as a model change. PropertyChanged does not read its
            // event args.
            PropertyChanged(sender, null);
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nothing is saved unless AutoWriteBack is on and no visitor is active on the drive.
            if (_drive.AutoWriteBack && !_drive.HasActiveVisitor)
            {
                try
                {
                    // Save runs with a visitor added. The finally block removes that visitor even
                    // when Save throws, so the drive's visitor state is restored.
                    _drive.AddVisitor();
                    _scope.Save();
                }
                finally
                {
                    _drive.RemoveVisitor();
                }
            }
        }

        private static void Dispatch(object obj, Action<object> found)
        {
            // Picks the FindMutables overload whose first parameter type equals the object's exact
            // runtime type. A subclass, or an object covered only by an interface-typed overload,
            // does not match. Such objects go to FindSettingMutables, which walks them by
            // reflection.
            var method = typeof(TreeWalker)
                         .GetMethods()
                         .SingleOrDefault(m => m.IsStatic &&
                                          m.Name == "FindMutables" &&
                                          m.GetParameters().First().ParameterType == obj.GetType());

            if (method != null)
                method.Invoke(null, new object[] { obj, found });
            else
                TreeWalker.FindSettingMutables(obj, found);
        }

        private void Attach(object obj)
        {
            // An object that raises both events is subscribed only for collection changes, because
            // the else branch never runs for it.
            if (obj is INotifyCollectionChanged)

                ((INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged;

            else if (obj is INotifyPropertyChanged)

                ((INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged;
        }

        private void Detach(object obj)
        {
            // Mirrors Attach, so every subscription that Attach made can be removed.
            if (obj is INotifyCollectionChanged)
                
                ((INotifyCollectionChanged)obj).CollectionChanged -= CollectionChanged;

            else if (obj is INotifyPropertyChanged)

                ((INotifyPropertyChanged)obj).PropertyChanged -= PropertyChanged;
        }

        private static class TreeWalker
        {
            /// <summary>
            /// The walk runs in this order: the scope's filter-set collection, then each filter
            /// set, its filter collection and its filters, then its setting tree.
            /// </summary>
            public static void FindMutables(DataModel.Scope s, Action<object> found)
            {
                found(s.FilterSets);
                foreach (DataModel.FilterSet fs in s.FilterSets)
                    FindMutables(fs, found);
            }

            public static void FindMutables(DataModel.FilterSet fs, Action<object> found)
            {
                found(fs);
                FindMutables(fs.Filters, found);
                foreach (DataModel.SettingNode node in fs.Settings())
                    FindMutables(node, found);
            }

            public static void FindMutables(DataModel.FilterCollection fc, Action<object> found)
            {
                found(fc);
                foreach (DataModel.FilterNode node in fc)
                    FindMutables(node, found);
            }

            public static void FindMutables(DataModel.FilterNode node, Action<object> found)
            {
                // The node itself is not reported, only the filter it holds.
                FindMutables(node.Filter, found);
            }

            public static void FindMutables(Filters.IFilter filter, Action<object> found)
            {
                found(filter);
            }

            public static void FindMutables(DataModel.SettingNode setting, Action<object> found)
            {
                // Children are visited before the node's own setting. A node with a null Setting
                // contributes only its children.
                foreach (DataModel.SettingNode node in setting.Children)
                    FindMutables(node, found);

                if (setting.Setting != null)
                    FindSettingMutables(setting.Setting, found);
            }


            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
            public static void FindSettingMutables(object obj, Action<object> found)
            {
                // Null values and types that Utilities.IsIgnoredType excludes end the descent and
                // are not reported.
                if (obj == null || Utilities.IsIgnoredType(obj.GetType()))
                    return;

                found(obj);
                
                // For a change-notifying collection, the elements are walked as well as the
                // collection's own properties.
                INotifyCollectionChanged coll = obj as INotifyCollectionChanged;
                if (coll != null)
                {
                    foreach (object item in (System.Collections.IEnumerable)coll)
                        FindSettingMutables(item, found);
                }

                // Indexers are skipped because they cannot be read without arguments.
                var props = from p in obj.GetType().GetProperties()
                            where !p.GetIndexParameters().Any()
                            select p;
                
                foreach (PropertyInfo p in props)
                {
                    try
                    {
                        // A getter that throws is ignored, so one unreadable property does not
                        // stop the rest of the walk.
                        FindSettingMutables(p.GetValue(obj, null), found);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
