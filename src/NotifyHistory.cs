using System;

namespace MelraBex
{
    /// <summary>
    /// A notice for the notify-history writer queue of DataProcessorsBase.
    /// </summary>
    public class NotifyHistory
    {
    }
}
