using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Cyvivex
{
    public static partial class Types
    {
        /// What the VRAM guard does when usage crosses its threshold.
        [Serializable]
        public sealed class VramGuardAction : IEquatable<VramGuardAction>, IComparable<VramGuardAction>, IComparable
        {
            public static class Tags
            {
                public const int SkipBatch = 0;
                public const int Abort = 1;
                public const int Warn = 2;
            }

            internal VramGuardAction(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            public static VramGuardAction SkipBatch { get; } = new VramGuardAction(0);

            public static VramGuardAction Abort { get; } = new VramGuardAction(1);

            public static VramGuardAction Warn { get; } = new VramGuardAction(2);

            public bool IsSkipBatch => Tag == 0;

            public bool IsAbort => Tag == 1;

            public bool IsWarn => Tag == 2;

            public override string ToString() => Tag == 0 ? "SkipBatch" : Tag == 1 ? "Abort" : "Warn";

            public bool Equals(VramGuardAction obj) => obj != null && Tag == obj.Tag;

            public override bool Equals(object obj) => obj is VramGuardAction other && Equals(other);

            public override int GetHashCode() => Tag;

            public int CompareTo(VramGuardAction obj) => obj == null ? 1 : Tag.CompareTo(obj.Tag);

            public int CompareTo(object obj) => CompareTo((VramGuardAction)obj);
        }

        /// VRAM guard: the byte threshold, how often usage is polled, how many consecutive
        /// over-threshold checks trigger the action, and the action itself.
        public sealed record VramGuardConfig(long ThresholdBytes, TimeSpan PollInterval, int ConsecutiveTriggers, VramGuardAction Action)
            : IComparable<VramGuardConfig>, IComparable
        {
            public int CompareTo(VramGuardConfig obj)
            {
                if (obj == null) return 1;
                int c = ThresholdBytes.CompareTo(obj.ThresholdBytes);
                if (c != 0) return c;
                c = PollInterval.CompareTo(obj.PollInterval);
                if (c != 0) return c;
                c = ConsecutiveTriggers.CompareTo(obj.ConsecutiveTriggers);
                return c != 0 ? c : Action.CompareTo(obj.Action);
            }

            public int CompareTo(object obj) => CompareTo((VramGuardConfig)obj);
        }

        public static class VramGuardConfigs
        {
            /// Skips the batch once usage reaches 95% of the given VRAM size (in MB).
            public static VramGuardConfig skipAt95Pct(long vramMB) =>
                new VramGuardConfig((long)(vramMB * 1024.0 * 1024.0 * 0.95), TimeSpan.FromMilliseconds(500.0), 1, VramGuardAction.SkipBatch);
        }

        /// Training memory strategy: gradients offloaded to CPU, aggressive flushing of optimizer
        /// temporaries after each parameter, and an optional VRAM guard.
        public sealed record MemoryStrategyConfig(bool GradientOffload, bool AggressiveFlush, FSharpOption<VramGuardConfig> VramGuard)
            : IComparable<MemoryStrategyConfig>, IComparable, IStructuralEquatable, IStructuralComparable
        {
            public int CompareTo(MemoryStrategyConfig obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

            public int CompareTo(object obj) => CompareTo((MemoryStrategyConfig)obj);

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (MemoryStrategyConfig)obj;
                if (other == null) return 1;
                int c = GradientOffload.CompareTo(other.GradientOffload);
                if (c != 0) return c;
                c = AggressiveFlush.CompareTo(other.AggressiveFlush);
                return c != 0 ? c : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, VramGuard, other.VramGuard);
            }

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is MemoryStrategyConfig other
                && GradientOffload == other.GradientOffload
                && AggressiveFlush == other.AggressiveFlush
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, VramGuard, other.VramGuard);

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, VramGuard) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((AggressiveFlush ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((GradientOffload ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }

        public static class MemoryStrategyConfigs
        {
            /// No offload, no flush, no guard.
            public static MemoryStrategyConfig none => global::Cyvivex.StartupCode.Types.memoryStrategyNone;

            /// Gradient offload plus aggressive flush, no guard.
            public static MemoryStrategyConfig constrained => global::Cyvivex.StartupCode.Types.memoryStrategyFull;
        }

        /// Prompt layout used by inference: plain completion, fill-in-the-middle (the prefix/suffix
        /// channel layout), chat, or structured thinking.
        [Serializable]
        public sealed class InferenceMode : IEquatable<InferenceMode>, IComparable<InferenceMode>, IComparable
        {
            public static class Tags
            {
                public const int Completion = 0;
                public const int FillInMiddle = 1;
                public const int Chat = 2;
                public const int StructuredThink = 3;
            }

            internal InferenceMode(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            public static InferenceMode Completion { get; } = new InferenceMode(0);

            public static InferenceMode FillInMiddle { get; } = new InferenceMode(1);

            public static InferenceMode Chat { get; } = new InferenceMode(2);

            public static InferenceMode StructuredThink { get; } = new InferenceMode(3);

            public bool IsCompletion => Tag == 0;

            public bool IsFillInMiddle => Tag == 1;

            /// Fill-in-the-middle reads the prefix and suffix channels of the input.
            public bool IsChannel => Tag == 1;

            public bool IsChat => Tag == 2;

            public bool IsStructuredThink => Tag == 3;

            public override string ToString() => Tag switch
            {
                0 => "Completion",
                1 => "FillInMiddle",
                2 => "Chat",
                _ => "StructuredThink",
            };

            public bool Equals(InferenceMode obj) => obj != null && Tag == obj.Tag;

            public override bool Equals(object obj) => obj is InferenceMode other && Equals(other);

            public override int GetHashCode() => Tag;

            public int CompareTo(InferenceMode obj) => obj == null ? 1 : Tag.CompareTo(obj.Tag);

            public int CompareTo(object obj) => CompareTo((InferenceMode)obj);
        }

        /// One dimension's score in an LLM judge verdict. Score is ValueNone when the judge gave
        /// no parsable score for the dimension.
        public sealed record JudgeScore(string Dimension, FSharpValueOption<int> Score, string Analysis)
        {
            internal string dimension => Dimension;
            /// The score as a number; an absent score counts as 0.
            internal int scoreOrZero => Score.IsSome ? Score.Item : 0;
            internal FSharpValueOption<int> score => Score;
        }
    }
}

namespace Cyvivex
{
    public static partial class Types
    {
        /// Neutral confidence signals, used when no confidence data is available.
        public static ConfidenceSignals defaultConfidenceSignals { get; } =
            new ConfidenceSignals(0f, 0f, 0f, 0f, 1f, 0f, 0f, 1f, 0, 0);

        public static class AgentLoopConfigs
        {
            /// Three retrieval cycles, relevance 0.3, 4000 context characters, duplicates above 0.7.
            public static AgentLoopConfig defaultConfig => global::Cyvivex.StartupCode.Types.agentLoopDefault;
        }

        public sealed partial class NlpEvalResult
        {
            /// The BLEU score, the headline score of an NLP evaluation.
            internal double headlineScore => BleuScore;
        }

        public sealed partial class GenerationResult
        {
            internal Types.ConfidenceSignals confidenceSignals => confidence;
            internal Types.StopReason reasonStopped => stopReason;
            internal FSharpList<Types.CitedSource> citedSources => citations;
        }
    }
}
