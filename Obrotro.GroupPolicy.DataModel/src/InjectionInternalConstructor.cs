/*
 * Registers, with a Unity container, each type in the executing assembly that has exactly one
 * internal instance constructor, so that the container builds it through that constructor.
 * GetInternalConstructors selects the candidates, and the private constructor turns the chosen one
 * into an injection member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;
using Unity.Injection;

namespace Obrotro.GroupPolicy.DataModel
{
    class InjectionInternalConstructor : InjectionConstructor
    {
        static public void ConfigureContainer(IUnityContainer container)
        {
            // Only types with exactly one assembly-internal constructor are registered, so the
            // Single() below cannot fail for them.
            var types = from type in Assembly.GetExecutingAssembly().GetTypes()
                        where InjectionInternalConstructor.GetInternalConstructors(type).Count() == 1
                        select type;

            foreach (Type type in types)
            {
                container.RegisterType(type, new InjectionInternalConstructor(InjectionInternalConstructor.GetInternalConstructors(type).Single()));
            }
        }

        /// <summary>
        /// Each parameter's declared type is passed as its injection value, so the container
        /// resolves one instance per parameter type.
        /// </summary>
        private InjectionInternalConstructor(ConstructorInfo ci)
            : base(ci, ci.GetParameters().Select(p => (object)p.ParameterType).ToArray())
        {
        }

        private static IEnumerable<ConstructorInfo> GetInternalConstructors(Type type)
        {
            // IsAssembly keeps only constructors declared internal, leaving out private, protected
            // and protected internal ones.
            return from c in type.GetConstructors(BindingFlags.NonPublic|BindingFlags.Instance)
                   where c.IsAssembly
                   select c;
        }
    }
}
