/*
 * Holds one shared logger, named for the NVMe paging component, created once per process.
 */
using System.IO.MemoryMappedFiles;
using Microsoft.Extensions.Logging;
using TorchSharp;

namespace Cyvivex.Internal
{
    internal static class NvmePaging
    {
        internal static readonly ILogger Logger = Cyvivex.Logging.getLogger("Cyvivex.NvmePaging");
    }
}
