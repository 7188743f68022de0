using TorchSharp;

namespace Cyvivex
{
    public static partial class GpuOffloading
    {
        /// Move every parameter of an offloaded (CPU) module into page-locked memory, so the
        /// later copies to the GPU can run asynchronously. Parameters already pinned are skipped.
        internal static void pinModuleMemory(torch.nn.Module module)
        {
            using (torch.no_grad())
            {
                foreach (var p in module.parameters(true))
                {
                    if (!p.is_pinned())
                        p.set_(p.pin_memory());
                }
            }
        }
    }
}
