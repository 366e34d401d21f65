/*
 * Describes each supported product variant as a subclass whose model ID, variant ID and designator
 * are read from its ProductVariantAttribute when the base constructor runs. Subclass constructors
 * run after that, so they can set the display name, replace Model or append extra variant IDs. A
 * firmware file counts as supported when its variant ID and designator match exactly. Separately,
 * AlsoSupported passes through the overridable OnAlsoSupported, which by default accepts the extra
 * IDs held in AlsoSupportedVariantIDs.
 */
using System;
using System.Linq;
using System.Reflection;
using CORIOdiscover.Core.Device;

namespace CORIOdiscover.Variants
{
    public abstract class BaseProductVariant
    {
        public string Name { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Defaults to Model; some subclasses override it with a shorter display name.
        /// </summary>
        public virtual string ModelFriendlyName => this.Model;
        public string VariantID { get; set; }
        public string Designator { get; set; }
        /// <summary>
        /// Each character acts as one variant ID, because the check is a substring search;
        /// subclasses extend it with +=, e.g. "ZY" + "W" gives "ZYW".
        /// </summary>
        public string AlsoSupportedVariantIDs { get; set; } = "ZY";

        /// <summary>
        /// This is the non-virtual entry point; subclasses change the behaviour through
        /// OnAlsoSupported instead.
        /// </summary>
        public bool AlsoSupported(FirmwareFileInfo fwFileInfo)
            => OnAlsoSupported(fwFileInfo);

        public virtual bool OnAlsoSupported(FirmwareFileInfo fwFileInfo)
        {
            // Both conditions must hold. Example: C3-540 holds "ZYXDO", so a file with variant "D"
            // and designator "M" passes, but the same file with designator "G" fails.
            return this.AlsoSupportedVariantIDs.Contains(fwFileInfo.VariantID)
                && this.Designator == fwFileInfo.Designator;
        }

        /// <summary>
        /// Exact match only; this check does not consult AlsoSupportedVariantIDs.
        /// </summary>
        public bool IsFirmwareFileSupported(FirmwareFileInfo fwFileInfo)
        {
            return this.VariantID == fwFileInfo.VariantID
                     && this.Designator == fwFileInfo.Designator;
        }
        public BaseProductVariant()
        {
            // GetType() is the runtime subclass, so each variant gets its own attribute values; if
            // no attribute is found, attr is null and the next line throws.
            ProductVariantAttribute attr = GetType().GetCustomAttribute(typeof(ProductVariantAttribute)) as ProductVariantAttribute;
            this.Model = attr.ModelID;
            this.VariantID = attr.VariantID;
            this.Designator = attr.Designator;
        }
    }

    [ProductVariant(modelID: "CM2-541-m4", variantID: "W", designator: "G")]
    public class CM2541m4ProductVariant : BaseProductVariant
    {
        public CM2541m4ProductVariant() { Name = "CORIOmaster2 (m4)"; }

        public override string ModelFriendlyName 
            => "CM2-541";
    }

    /// <summary>
    /// The three CM2-547 classes share variant ID "G" and differ only by designator (V, G, M).
    /// </summary>
    [ProductVariant(modelID: "CM2-547-m5", variantID: "G", designator: "V")]
    public class CM2547m5ProductVariant : BaseProductVariant
    {
        public CM2547m5ProductVariant() { Name = "CORIOmaster2 (m5)"; }

        public override string ModelFriendlyName
            => "CM2-547-MK2";
    }

    [ProductVariant(modelID: "CM2-547-m4", variantID: "G", designator: "G")]
    public class CM2547m4ProductVariant : BaseProductVariant
    {
        public CM2547m4ProductVariant() { Name = "CORIOmaster2 (m4)"; }

        public override string ModelFriendlyName
            => "CM2-547";
    }

    /// <summary>
    /// "CM2-547" is a prefix of the m4 and m5 model IDs, which matters for the prefix lookup in
    /// ProductVariantFactory.
    /// </summary>
    [ProductVariant(modelID: "CM2-547", variantID: "G", designator: "M")]
    public class CM2547ProductVariant : BaseProductVariant
    {
        public CM2547ProductVariant() { Name = "CORIOmaster2"; }
    }

    [ProductVariant(modelID: "8007", variantID: "Z", designator: "M")]
    public class MinimalProductVariant : BaseProductVariant
    {
        public MinimalProductVariant() { Name = "CORIOmax production install"; }

        /// <summary>
        /// Accepts every firmware file through AlsoSupported, whatever its variant ID or
        /// designator.
        /// </summary>
        public override bool OnAlsoSupported(FirmwareFileInfo fwFileInfo)
        {
            return true;
        }
    }

    [ProductVariant(modelID: "C3-310", variantID: "R", designator: "M")]
    public class C3310ProductVariant : BaseProductVariant
    {
        public C3310ProductVariant() { Name = "CORIOmatrix mini"; }
    }

    [ProductVariant(modelID: "C3-340", variantID: "S", designator: "M")]
    public class C3340ProductVariant : BaseProductVariant
    {
        public C3340ProductVariant() { Name = "CORIOmatrix"; }
    }

    [ProductVariant(modelID: "C3-440", variantID: "O", designator: "M")]
    public class C3440ProductVariant : BaseProductVariant
    {
        public C3440ProductVariant() { Name = "CORIOmatrix MX"; }
    }

    [ProductVariant(modelID: "C3-503", variantID: "T", designator: "M")]
    public class C3503ProductVariant : BaseProductVariant
    {
        public C3503ProductVariant()
        {
            Name = "CORIOmaster micro";
            // Makes the list "ZYW", so files with variant "W" and designator "M" are also
            // accepted.
            AlsoSupportedVariantIDs += "W"; // also supports those of CM2-541
        }
    }

    [ProductVariant(modelID: "C3-510", variantID: "L", designator: "M")]
    public class C3510ProductVariant : BaseProductVariant
    {
        public C3510ProductVariant() { Name = "CORIOmaster mini"; }
    }

    [ProductVariant(modelID: "MWP100", variantID: "P", designator: "M")]
    public class MWP100ProductVariant : BaseProductVariant
    {
        public MWP100ProductVariant() { Name = "Multi Window Processor MWP100"; }
    }

    [ProductVariant(modelID: "C3-540", variantID: "M", designator: "M")]
    public class C3540ProductVariant : BaseProductVariant
    {
        public C3540ProductVariant()
        {
            Name = "CORIOmaster";
            AlsoSupportedVariantIDs += "XDO";
        }
    }

    [ProductVariant(modelID: "MWP-", variantID: "B", designator: "M")]
    public class MWPProductVariant : BaseProductVariant
    {
        /// <summary>
        /// The attribute's "MWP-" serves the prefix lookup, and the constructor then replaces
        /// Model, so ModelFriendlyName returns "MWP".
        /// </summary>
        public MWPProductVariant() { Name = "CORIOview MWP"; Model = "MWP"; }
    }
}
