/*
 * Lets an implementer ask to be closed by raising RequestClose.
 */
using System;

namespace CORIOdiscover.ViewModels
{
    interface ICloseable
    {
        event EventHandler RequestClose;
    }
}
