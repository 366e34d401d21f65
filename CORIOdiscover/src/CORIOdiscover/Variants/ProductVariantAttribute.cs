/*
 * Holds the model ID, variant ID and designator of one variant class; these are set once through
 * the constructor and read by reflection in BaseProductVariant and ProductVariantFactory.
 */
using System;

namespace CORIOdiscover.Variants
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ProductVariantAttribute : Attribute
    {
        /// <summary>
        /// When designator is omitted it becomes "M".
        /// </summary>
        public ProductVariantAttribute(string modelID, string variantID, string designator = "M")
        {
            this.ModelID = modelID;
            this.VariantID = variantID;
            this.Designator = designator;
        }
        public string ModelID { get; private set; }
        public string VariantID { get; private set; }
        public string Designator { get; private set; }
    }
}
