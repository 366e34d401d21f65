namespace CORIOmaster.Core.Device
{
    /// <summary>
    /// A formula that computes a complete timing from its inputs.
    /// </summary>
    public interface ITimingFormula
    {
        Resolution ToModeline();
    }
}
