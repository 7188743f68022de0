// Temporary bodies for missing methods whose real code is a job's own work (a to-do list, see README.md).
// Each prints or throws "<name>: not available yet"; each job's issue replaces its entries with real code.
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ML.Tokenizers;
using ModelContextProtocol.Client;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;
using TorchSharp.Modules;
using StepCallbackFn = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Core.FSharpFunc<Cyvivex.Model.CyvivexModel, Microsoft.FSharp.Core.FSharpFunc<TorchSharp.Modules.OptimizerHelper, Microsoft.FSharp.Core.Unit>>>>;

namespace Cyvivex
{
    public static partial class Program
    {
        private static int notAvailable(string name)
        {
            Console.Error.WriteLine($"{name}: not available yet");
            return 3;
        }

    }

}
