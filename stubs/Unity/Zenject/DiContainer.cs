// Stand-in for Zenject's DiContainer and [Inject]: instances bound by type, resolved through the
// parent chain, concrete classes created on demand, and [Inject] methods called with resolved
// arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public DiContainer(DiContainer parent = null)
        {
            ParentContainer = parent;
        }

        public DiContainer ParentContainer { get; private set; }

        public void BindInstance<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public DiContainer CreateSubContainer()
        {
            return new DiContainer(this);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (type == typeof(DiContainer))
            {
                return this;
            }
            for (var c = this; c != null; c = c.ParentContainer)
            {
                object found;
                if (c.instances.TryGetValue(type, out found))
                {
                    return found;
                }
            }
            if (type.IsAbstract || type.IsInterface)
            {
                throw new InvalidOperationException("Unable to resolve type " + type.FullName);
            }
            // An unbound concrete type is created here with its parameterless constructor;
            // Zenject's Resolve throws for a type that has no binding.
            return Activator.CreateInstance(type);
        }

        /// <summary>Calls every [Inject] method of the target with arguments resolved here.</summary>
        public void Inject(object target)
        {
            // Only methods are injected here; Zenject also fills [Inject] fields and properties.
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.IsDefined(typeof(InjectAttribute), true));
            foreach (var method in methods)
            {
                method.Invoke(target, method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            }
        }
    }
}
