// Stand-in for MvvmCross's type helpers (MvvmCross.Platform.IoC), which no package registry serves in
// the version the program names. It holds the two calls that ProductVariantFactory makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.IoC
{
    public static class MvxTypeExtensions
    {
        /// <summary>
        /// The assembly's classes that can be created through a public parameterless constructor,
        /// in the order the assembly defines them.
        /// </summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
        }

        public static IEnumerable<Type> Inherits<TBase>(this IEnumerable<Type> types)
        {
            return types.Where(t => typeof(TBase).IsAssignableFrom(t));
        }
    }
}
