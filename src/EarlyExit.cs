using System;
using System.Collections.Generic;
using System.Linq;
using TorchSharp;
using static TorchSharp.torch;

namespace Cyvivex;

/// <summary>
/// Early-exit classifiers.
///
/// Each classifier is a small two-layer head producing a single logit
/// (sigmoid applied externally), trained with BCE loss.
/// </summary>
public static class EarlyExit
{
    /// <summary>Lightweight TorchSharp module: 2-layer FC with ReLU producing one logit (sigmoid applied externally).</summary>
    public class ExitClassifierModule : nn.Module<Tensor, Tensor>
    {
        private readonly TorchSharp.Modules.Linear fc1;
        private readonly TorchSharp.Modules.Linear fc2;

        public ExitClassifierModule(int hiddenDim, int hiddenFc) : base(nameof(ExitClassifierModule))
        {
            fc1 = nn.Linear(hiddenDim, hiddenFc);
            fc2 = nn.Linear(hiddenFc, 1);
            // This must follow the field assignments so that fc1 and fc2 are registered and appear
            // in parameters().
            RegisterComponents();
        }

        public override Tensor forward(Tensor x)
        {
            return fc2.forward(fc1.forward(x).relu());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fc1.Dispose();
                fc2.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// BCE loss helper for the early-exit classifiers.
    ///
    /// The last classifier gets target 0; all earlier classifiers get target 1.
    /// </summary>
    private static List<Tensor> ClassifierLoss(List<Tensor> classifierLogits)
    {
        return classifierLogits
            .Select((logit, i) =>
            {
                // Count is read inside the lambda, so a single logit is also the last one and gets
                // target 0. An empty list yields an empty list.
                var target = i == classifierLogits.Count - 1
                    ? zeros_like(logit)
                    : ones_like(logit);

                // The default reduction is the mean, so each entry is a scalar loss whatever the
                // logit's shape.
                return nn.functional.binary_cross_entropy_with_logits(logit, target);
            })
            .ToList();
    }
}

/// <summary>
/// Confidence Head.
///
/// An MLP that takes the mean-pooled final-layer hidden state and produces
/// a confidence logit.
///
/// Calibration uses Platt scaling with scalar parameters (a, b).
/// </summary>
public static class ConfidenceHead
{
    /// <summary>Constructs the learned module from hidden size and FC dimension.</summary>
    public class ConfidenceHeadModule : nn.Module<Tensor, Tensor>
    {
        private readonly TorchSharp.Modules.Linear fc1;
        private readonly TorchSharp.Modules.Linear fc2;
        private readonly TorchSharp.Modules.Linear fc3;

        public ConfidenceHeadModule(int hiddenDim, int hiddenFc) : base(nameof(ConfidenceHeadModule))
        {
            fc1 = nn.Linear(hiddenDim, hiddenFc);
            fc2 = nn.Linear(hiddenFc, 1);
            fc3 = nn.Linear(1, 1);
            RegisterComponents();
        }

        public override Tensor forward(Tensor x)
        {
            // The ReLU on fc2's single output is never negative, so fc3 maps only values from zero
            // upward. The result is an unsquashed logit.
            return fc3.forward(
                fc2
                    .forward(fc1.forward(x).relu())
                    .relu()
            );
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fc1.Dispose();
                fc2.Dispose();
                fc3.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>Mean-pooled hidden state: [batch, seq, embDim] -> [batch, embDim].</summary>
    public static Tensor meanPoolHidden(Tensor hidden)
    {
        if (hidden.dim() != 3L)
        {
            throw new ArgumentException($"Expected 3D tensor [batch, seq, embDim], got {hidden.dim()}D", nameof(hidden));
        }

        // Every position along dim 1 counts equally, padding included: [2, 5, 768] becomes [2,
        // 768]. A zero-length sequence gives NaN.
        return hidden.mean(new long[] { 1L }, false);
    }

    /// <summary>Display label for a confidence bucket.</summary>
    public static string bucketLabel(Types.ConfidenceBucket bucket)
    {
        switch (bucket)
        {
            case Types.ConfidenceBucket.Medium:
                return "Medium";
            case Types.ConfidenceBucket.Low:
                return "Low";
            case Types.ConfidenceBucket.VeryLow:
                return "Very Low";
            // Any value not listed above, including undefined casts, is shown as "High".
            default:
                return "High";
        }
    }

    /// <summary>Platt scaling parameters (a=intercept, b=slope).</summary>
    public sealed class PlattParams : IEquatable<PlattParams>, IComparable<PlattParams>, IComparable
    {
        public PlattParams(float a, float b)
        {
            A = a;
            B = b;
        }

        public float A { get; }

        public float B { get; }

        public override string ToString()
        {
            return $"{{ A = {A}f; B = {B}f }}";
        }

        public int CompareTo(PlattParams obj)
        {
            if (obj == null)
            {
                // A null argument sorts before every instance.
                return 1;
            }

            // Orders by A and uses B only to break ties.
            int result = A.CompareTo(obj.A);
            if (result != 0)
            {
                return result;
            }

            return B.CompareTo(obj.B);
        }

        public int CompareTo(object obj)
        {
            // A non-null argument of another type makes the cast throw InvalidCastException.
            return CompareTo((PlattParams)obj);
        }

        public bool Equals(PlattParams obj)
        {
            if (obj == null)
            {
                return false;
            }

            // float.Equals treats NaN as equal to NaN, unlike ==.
            return A.Equals(obj.A) && B.Equals(obj.B);
        }

        public override bool Equals(object obj)
        {
            return obj is PlattParams other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(A, B);
        }
    }

    /// <summary>Default Platt parameters if not fitted.</summary>
    public static PlattParams defaultPlattParams { get; } = new PlattParams(0.0f, 0.0f);
}
