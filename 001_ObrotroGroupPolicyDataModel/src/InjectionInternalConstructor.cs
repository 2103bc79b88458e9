using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace Obrotro.GroupPolicy.DataModel
{
    class InjectionInternalConstructor : InjectionMember
    {
        static public void ConfigureContainer(IUnityContainer rtn)
        {
            // Only types with exactly one assembly-internal constructor are registered, so the
            // Single() in AddPolicies cannot fail for them.
            var types = from type in Assembly.GetExecutingAssembly().GetTypes()
                        where InjectionInternalConstructor.GetInternalConstructors(type).Count() == 1
                        select type;

            foreach (Type type in types)
            {
                rtn.RegisterType(type, new InjectionInternalConstructor());
            }
        }

        public override void AddPolicies(Type typeToCreate, string name, IPolicyList policies)
        {
            // Unity would otherwise pick a public constructor; this forces the internal one and
            // resolves each parameter by its type from the container.
            ConstructorInfo ci = InjectionInternalConstructor.GetInternalConstructors(typeToCreate).Single();

            IEnumerable<InjectionParameterValue> parameters = InjectionParameterValue.ToParameters(
                ci.GetParameters().Select(p => p.ParameterType).ToArray());

            policies.Set<IConstructorSelectorPolicy>(
                new SpecifiedConstructorSelectorPolicy(ci, parameters.ToArray()), new NamedTypeBuildKey(typeToCreate, name));
        }

        private static IEnumerable<ConstructorInfo> GetInternalConstructors(Type type)
        {
            // IsAssembly keeps internal constructors only; private and protected ones are
            // excluded.
            return from c in type.GetConstructors(BindingFlags.NonPublic|BindingFlags.Instance)
                   where c.IsAssembly
                   select c;
        }
    }
}
