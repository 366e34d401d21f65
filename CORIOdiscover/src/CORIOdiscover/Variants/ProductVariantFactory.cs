/*
 * Builds variant instances by scanning this assembly for creatable subclasses of
 * BaseProductVariant and keeping those whose attribute satisfies a predicate. It instantiates the
 * first match through its parameterless constructor, or UnknownProductVariant when nothing
 * matches.
 */
using System;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.IoC;

namespace CORIOdiscover.Variants
{
    public static class ProductVariantFactory
    {
        public static BaseProductVariant CreateByModelID(string modelID)
        {
            // This is a prefix match, so "CM2-547-m5" also satisfies the "CM2-547" class;
            // whichever type the enumeration yields first wins.
            return Create(t => modelID.StartsWith(t.GetCustomAttribute<ProductVariantAttribute>(true).ModelID));
        }

        public static BaseProductVariant CreateByVariantID(string variantID, string designator)
        {
            // Both must match exactly, e.g. ("G", "V") selects CM2547m5ProductVariant.
            return Create(t => variantID == t.GetCustomAttribute<ProductVariantAttribute>(true).VariantID
                      && designator == t.GetCustomAttribute<ProductVariantAttribute>(true).Designator);
        }

        public static BaseProductVariant Create(Func<Type, bool> predicate)
        {
            return Activator.CreateInstance(typeof(BaseProductVariant).GetTypeInfo().Assembly
            .CreatableTypes()
            .Inherits<BaseProductVariant>()
            .Where(predicate)
            .DefaultIfEmpty(typeof(UnknownProductVariant))
            .First()) as BaseProductVariant;
        }
    }

    [ProductVariant(modelID: UnknownProductVariant.ModelID, variantID: "", designator: "M")]
    public class UnknownProductVariant : BaseProductVariant
    {
        /// <summary>
        /// Declared const so the class's own attribute can use it.
        /// </summary>
        public const string ModelID = "Unknown";
        public UnknownProductVariant()
        {
            Name = "Unsupported";
        }
    }
}
