/*
 * Keeps shared static state: a hardware capability computed lazily and an integer field that
 * starts at zero.
 */
namespace Cyvivex.StartupCode
{
    using System;
    using System.Diagnostics;
    using Microsoft.FSharp.Control;
    using static Cyvivex.AttentionConfig;

    internal static class AutoConfig
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Lazy<HardwareCapability> detect = LazyExtensions.Create<HardwareCapability>(Cyvivex.AutoConfig.DetectHardware.Instance);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int init = 0;
    }
}
