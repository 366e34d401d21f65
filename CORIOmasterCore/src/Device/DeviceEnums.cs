namespace CORIOmaster.Core.Device
{
    /// <summary>
    /// How the device is reached; discovery never reports it, so it starts unconfigured.
    /// </summary>
    public enum ConnectionType
    {
        Unconfigured,
    }

    /// <summary>
    /// The power mode byte of a version 2 discovery packet.
    /// </summary>
    public enum PowerMode : byte
    {
        On = 0,
        Standby = 1,
    }

    /// <summary>
    /// Whether the program may use a device. The device manager names the two refusals Locked and
    /// BeingUsed; the accessibility control shows them as NotAccessible and Indeterminate.
    /// </summary>
    public enum AccessibilityStates
    {
        Verifying,
        Accessible,
        NotAccessible,
        Locked = NotAccessible,
        Indeterminate,
        BeingUsed = Indeterminate,
    }

    /// <summary>
    /// The timing tables write the two polarities under three pairs of names.
    /// </summary>
    public enum SyncPolarity
    {
        Positive,
        Negative,
        Hi = Positive,
        POSITIVE = Positive,
        Low = Negative,
        NEGATIVE = Negative,
    }

    public enum ScanTypes
    {
        Progressive,
        Interlaced,
    }

    /// <summary>
    /// The scan type names that the timing editors show.
    /// </summary>
    public enum ScanTypesDisplay
    {
        Progressive,
        Interlaced,
    }

    public enum ReducedBlankingVersions
    {
        RB1,
        RB2,
    }

    public enum VideoFormats
    {
        TwoD,
    }

    /// <summary>
    /// General timings may be used anywhere; SingleSource ones only by one source at a time.
    /// </summary>
    public enum ResolutionAvailability
    {
        General,
        SingleSource,
    }
}
