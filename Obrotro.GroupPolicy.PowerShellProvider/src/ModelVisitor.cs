/*
 * Carries the callbacks and options for one walk over the policy model. Path walkers call Process
 * for each item they reach, and Process filters the item by name, picks a handler by the item's
 * static type and records whether any handler reported a match. Filtering combines the include,
 * Filter and exclude wildcards with an optional ShouldProcess prompt from the provider. When the
 * walk is over, Finished passes the match flag and VisitedScopes to FinishedAction. ActionProperty
 * lets PowerShell read and write a value through a getter and setter delegate pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using System.IO;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    internal class ModelVisitor
    {
        /// <summary>
        /// These defaults make a visitor usable without handlers. An unhandled type returns false,
        /// so it never counts as a match, and FinishedAction does nothing. No provider is set here,
        /// so stop requests are never seen.
        /// </summary>
        public ModelVisitor(ResolvePathTarget target)
        {
            Target = target;
            VisitedScopes = new Dictionary<string, Scope>();
            
            FilterItems = true;
            DefaultHandler = (s, o) => false;
            FinishedAction = (b, s) => { };
        }

        /// <summary>
        /// Include and exclude lists that are null or empty keep the empty arrays from the field
        /// initialisers, which AcceptItem treats as no restriction. All patterns ignore case.
        /// </summary>
        public ModelVisitor(Provider provider, ResolvePathTarget target, Collection<string> include, Collection<string> exclude)
            : this(target)
        {
            _provider = provider;

            if (include != null && include.Count > 0)
                _includePatterns = from s in include select new WildcardPattern(s, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
            
            if (!string.IsNullOrEmpty(_provider.Filter))
                _filterPatterns = new[] { new WildcardPattern(_provider.Filter, WildcardOptions.Compiled | WildcardOptions.IgnoreCase) }; 

            if (exclude != null && exclude.Count > 0)
                _excludePatterns = from s in exclude select new WildcardPattern(s, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
        }
        

        public ResolvePathTarget Target { get; set; }
        public IDictionary<string,Scope> VisitedScopes { get; private set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public bool Recurse { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// When this is non-null, AcceptItem asks the provider's ShouldProcess for each item, with
        /// this text as the action.
        /// </summary>
        public string ShouldProcessAction { get; set; }
        public bool FilterItems { get; set; }

        public Func<object, string, bool> DefaultHandler { get; set; }
        public Action<bool, IEnumerable<KeyValuePair<string,Scope>>> FinishedAction { get; set; }


        public void AssignHandler<T>(Func<T, string, bool> action)
        {
            // Handlers are keyed by the exact type argument, so a second call for the same T
            // replaces the first handler.
            _handlers[typeof(T)] = action;
        }

        public void Process<T>(string parentPath, string item, T obj)
        {
            // Checking the provider's Stopping flag before each item lets a pipeline stop end the
            // walk at the next item.
            if (UserBreak)
                throw new UserBreakException();

            if (FilterItems && !AcceptItem(parentPath, item))
                return;

            Delegate action;
            // The lookup uses the compile-time T, not obj's runtime type, so a handler registered
            // for a base type is not picked up for a derived T.
            if (!_handlers.TryGetValue(typeof(T), out action))
                action = DefaultHandler;

            try
            {
                // The handler gets the item and its full path. OR-ing keeps _matched true once any
                // handler has returned true. Handlers are stored untyped, hence the reflective
                // call.
                _matched |= (bool) action.Method.Invoke(action.Target, new object[] { obj, Path.Combine(parentPath, item) });
            }
            catch (TargetInvocationException ex)
            {
                // Extract a nicer exception out of this thing.
                Exception rethrow = ex;
                // Reflection wraps handler exceptions, possibly several times over. The innermost
                // one is thrown, so callers see the handler's own exception type.
                while (rethrow is TargetInvocationException)
                    rethrow = rethrow.InnerException;
                throw rethrow;
            }
        }

        public bool AcceptItem(string parentPath, string item)
        {
            // One include pattern has to match, and the Filter too when it is set. No include
            // patterns means every item passes the include check.
            if (_includePatterns.Any() && !_includePatterns.Any(p => p.IsMatch(item)))
                return false;

            // Each Filter pattern must match. There is at most one, built from the provider's
            // Filter.
            if (_filterPatterns.Any(p => !p.IsMatch(item)))
                return false;

            // Exclude wins over include. With include "*.adm" and exclude "old*", the item
            // "old.adm" passes the include check but is rejected here.
            if (_excludePatterns.Any(p => p.IsMatch(item)))
                return false;

            // The provider is asked last, so confirmation is requested only for items the patterns
            // already accept. The patterns test only the item name, while ShouldProcess gets the
            // full path.
            if (ShouldProcessAction != null && !_provider.ShouldProcess(Path.Combine(parentPath, item), ShouldProcessAction))
                return false;

            return true;
        }

        public void Finished()
        {
            if (UserBreak)
                throw new UserBreakException();

            // Reports whether any handler matched during the walk.
            FinishedAction(_matched, VisitedScopes);
        }
        

        private Provider _provider;
        
        /// <summary>
        /// This is false when there is no provider, so visitors built by the single-argument
        /// constructor never stop early.
        /// </summary>
        private bool UserBreak { get { return _provider != null && _provider.Stopping; } }

        private bool _matched;

        private IEnumerable<WildcardPattern> _includePatterns = new WildcardPattern[0];
        private IEnumerable<WildcardPattern> _excludePatterns = new WildcardPattern[0];
        private IEnumerable<WildcardPattern> _filterPatterns = new WildcardPattern[0];

        private Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();
    }


    /// <summary>
    /// Exposes a value to PowerShell as a code property of type T, reading and writing it through
    /// getter and setter delegates.
    /// </summary>
    public class ActionProperty<T> : System.Management.Automation.PSNoteProperty
    {
        public ActionProperty(string name, Func<T> getter, Action<T> setter)
            : base(name, null)
        {
            _getter = getter;
            _setter = setter;
        }

        /// <summary>
        /// A read-only descriptor leaves the setter null, so IsSettable is false and assigning
        /// Value throws InvalidOperationException.
        /// </summary>
        public ActionProperty(System.ComponentModel.PropertyDescriptor descriptor, object item)
            : base(descriptor.Name, null)
        {
            _getter = () => (T)descriptor.GetValue(item);
            if (!descriptor.IsReadOnly)
                _setter = (o) => descriptor.SetValue(item, o);
        }


        public override object Value
        {
            get
            {
                return _getter();
            }

            set
            {
                if (_setter == null)
                    throw new InvalidOperationException();

                // Incoming values go through Utilities.Convert<T> first, since PowerShell may pass
                // a value of another type.
                _setter(Utilities.Convert<T>(value));
            }
        }
        
        public override string TypeNameOfValue
        {
            get
            {
                return typeof(T).FullName;
            }
        }

        public override bool IsGettable
        {
            get { return _getter != null; }
        }

        public override bool IsSettable
        {
            get { return _setter != null; }
        }

        public override PSMemberTypes MemberType
        {
            get { return PSMemberTypes.CodeProperty; }
        }
        
        public override PSMemberInfo Copy()
        {
            // The copy shares the same delegates, so it reads and writes the same underlying
            // value.
            return new ActionProperty<T>(this.Name, _getter, _setter);
        }
        
        /// <summary>
        /// Produces text such as "System.Int32 Timeout=30". It calls the getter, so it can throw
        /// whatever the getter throws.
        /// </summary>
        public override string  ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            result.Append(this.TypeNameOfValue);
            result.Append(" ");
            result.Append(this.Name);
            result.Append("=");
            result.Append(this.Value);

            return result.ToString();
        }

		private Func<T> _getter;
		private Action<T> _setter;
	}

}
