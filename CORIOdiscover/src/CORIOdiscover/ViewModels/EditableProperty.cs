/*
 * Bit flags that mark which fields of a timing entry may be edited, such as the name, the aspect,
 * the active size, porches, sync pulses, frequencies, polarities and the pixel clock. Each field
 * has its own bit from 0 to 16, so values combine with | and are tested with &.
 */
using System;
using CORIOdiscover.ViewModels;
using Cts = System.Threading.CancellationTokenSource;


namespace CORIOdiscover.ViewModels
{
    [Flags]
    public enum EditableProperty
    {
        None = 0,
        Name=1 << 0,
        ScanType = 1 << 1,
        Aspect = 1 << 2,
        CEAID = 1 << 3,        
        HActive = 1 << 4,
        VActive = 1 << 5,
        HorizontalFrontPorch = 1<< 6,
        VerticalFrontPorch = 1<< 7,
        HorizontalBackPorch = 1<< 8,
        VerticalBackPorch = 1<< 9,
        HorizontalSyncPulse = 1<<10,
        VerticalSyncPulse = 1<<11,
        HorizontalFrequency = 1<< 12, 
        VerticalFrequency = 1<< 13,
        HSyncPolarity = 1<< 14,
        VSyncPolarity = 1<< 15,
        PixelClock = 1<< 16,
        /// <summary>
        /// Name (1) combined with Aspect (4) has the value 5.
        /// </summary>
        NameAspect = Name | Aspect,
        /// <summary>
        /// Sets bits 0 through 16, which gives 131071 (0x1FFFF).
        /// </summary>
        All = Name | ScanType | Aspect | CEAID | HActive | VActive | HorizontalFrontPorch | VerticalFrontPorch | HorizontalBackPorch | VerticalBackPorch | HorizontalSyncPulse | VerticalSyncPulse | HorizontalFrequency | VerticalFrequency | HSyncPolarity | VSyncPolarity | PixelClock
    }
}
