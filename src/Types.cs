using System;
using System.Collections.Generic;

namespace Cyvivex;

/// Core record types for the Cyvivex agent
public static partial class Types
{
    // ============================================================================
    // RAG Types - The "Hippocampus" (Semantic Memory)
    // ============================================================================

    /// RAG chunking, embedding, indexing, and retrieval configuration.
    public sealed record RetrievalConfig
    {
        /// <summary>
        /// Chunk size in tokens; together with OverlapRatio it sets how far each new chunk starts
        /// past the previous one.
        /// </summary>
        public int ChunkTokens { get; set; }
        /// <summary>
        /// Fraction of a chunk repeated in the next; with ChunkTokens 512 and a ratio of 0.25, each
        /// chunk would share 128 tokens with the one before it.
        /// </summary>
        public float OverlapRatio { get; set; }
        /// <summary>
        /// Similarity score used as a cutoff during retrieval; this record holds it alongside
        /// MinScore and applies neither itself.
        /// </summary>
        public float SimilarityThreshold { get; set; }
        public float MinScore { get; set; }
        /// <summary>
        /// Number of chunks a retrieval returns at most (MemoryHierarchy.retrieveWithThreshold).
        /// </summary>
        public int TopK { get; set; }
    }

    /// A chunk of text with its embedding vector
    public sealed record EmbeddedChunk
    {
        /// Text content of the chunk
        public string Text { get; set; } = string.Empty;
        /// Embedding vector
        public float[] Embedding { get; set; } = [];
        /// Source document ID
        public string SourceId { get; set; } = string.Empty;
        /// Position in the original document
        public int Position { get; set; }
    }

    /// A retrieved chunk with similarity score
    public sealed record RetrievedChunk
    {
        public RetrievedChunk() { }

        /// Positional form used by the retrieval stores: text, embedding, score, source.
        public RetrievedChunk(string text, float[] embedding, float score, string sourceId)
        {
            Text = text;
            Embedding = embedding;
            Score = score;
            SourceId = sourceId;
        }

        /// Text content that was retrieved
        public string Text { get; set; } = string.Empty;
        /// Embedding vector of the retrieved text
        public float[] Embedding { get; set; } = [];
        /// Similarity score
        public float Score { get; set; }
        /// Source document ID
        public string SourceId { get; set; } = string.Empty;
    }

    // ============================================================================
    // EWC Types - Elastic Weight Consolidation / TMS
    // ============================================================================

    /// Usefulness decay and boost settings for stored facts
    public sealed record EwcConfig
    {
        /// <summary>
        /// Rate at which a fact's usefulness falls over time; nothing in this record applies it.
        /// </summary>
        public float UsefulnessDecayRate { get; set; }
        /// <summary>
        /// Amount added to a fact's usefulness when it proves useful.
        /// </summary>
        public float UsefulnessBoost { get; set; }
        /// <summary>
        /// Lowest usefulness value the settings define for a stored fact.
        /// </summary>
        public float MinUsefulness { get; set; }
        /// <summary>
        /// Location of the fact store; the default is an empty string, not null.
        /// </summary>
        public string StorePath { get; set; } = string.Empty;
    }

    /// State of a fact in the truth maintenance system
    public sealed record EwcFactState
    {
        /// Whether this fact is currently valid
        public bool IsValid { get; set; }
        /// Usefulness score (0-1), decays over time
        public float Usefulness { get; set; }
        /// Last time this fact was confirmed true
        public DateTime LastConfirmed { get; set; }
    }

    // ============================================================================
    // Evaluation Types - Microsoft.Extensions.AI.Evaluation
    // ============================================================================

    /// Evaluation pipeline and quality gate thresholds.
    public sealed record EvalConfig
    {
        /// <summary>
        /// Lowest coherence score the quality gate accepts.
        /// </summary>
        public double MinCoherence { get; set; }
        /// <summary>
        /// Lowest relevance score the quality gate accepts.
        /// </summary>
        public double MinRelevance { get; set; }
        /// Reporting cache directory; null disables persistent reporting storage.
        public string? ReportingCacheDir { get; set; }
        /// Optional scenario names recorded by evaluation reports.
        public IReadOnlyList<string> ScenarioNames { get; set; } = [];
    }

#if REPEATED_COPY // these repeat fuller classes in Types.10.QualityEval.cs, which are the ones built
    /// Quality evaluation result
    public sealed record QualityEvalResult
    {
        /// Quality scores
        public IReadOnlyList<QualityScore> Scores { get; set; } = [];
        /// Optional overall score
        public double? Passed { get; set; }
        /// Evaluation timestamp
        public DateTimeOffset Timestamp { get; set; }
        /// Subject text for tracking which response was evaluated
        public string Subject { get; set; } = string.Empty;
        /// Raw evaluation duration
        public TimeSpan Duration { get; set; }
    }

    /// NLP Evaluation result for a single query
    public sealed record NlpEvalResult
    {
        /// <summary>
        /// Retrieval ranking metrics for one query, followed by answer-quality metrics.
        /// </summary>
        public double MRR { get; set; }
        public double NDCG { get; set; }
        public double Faithfulness { get; set; }
        public double Precision { get; set; }
        public double Recall { get; set; }
        public double F1 { get; set; }
        /// <summary>
        /// Scenario and execution names tie this result to an evaluation run; both default to empty
        /// strings.
        /// </summary>
        public string ScenarioName { get; set; } = string.Empty;
        public string ExecutionName { get; set; } = string.Empty;
    }
#endif

    // ============================================================================
    // LLM Judge Types - Automated LLM-as-a-judge evaluation
    // ============================================================================

    /// Structured verdict from an LLM judge
    public sealed record JudgeVerdict
    {
        /// <summary>
        /// The judging model's name and its unparsed reply, kept next to the scores taken from that
        /// reply.
        /// </summary>
        public string Model { get; set; } = string.Empty;
        public string RawResponse { get; set; } = string.Empty;
        public IReadOnlyList<JudgeScore> Scores { get; set; } = [];
        internal Microsoft.FSharp.Collections.FSharpList<JudgeScore> scoreList => Microsoft.FSharp.Collections.ListModule.OfSeq(Scores);
        public string Rationale { get; set; } = string.Empty;
        public string Instructions { get; set; } = string.Empty;
    }

    // ============================================================================
    // Combined Pipeline Result
    // ============================================================================

// These repeat fuller classes in Types.10.QualityEval.cs, Types.11.EvalPipeline.cs, Types.18.ConfidenceSignals.cs,
// Types.19.ConversationSignals.cs and Types.20.GenerationResult.cs, which are the ones built.
#if REPEATED_COPY
    /// Combined result from the evaluation pipeline
    public sealed record EvalQualityPipelineResult
    {
        /// <summary>
        /// Per-query NLP results and judge verdicts from one pipeline run; both default to empty
        /// lists.
        /// </summary>
        public IReadOnlyList<NlpEvalResult> NlpResults { get; set; } = [];
        public IReadOnlyList<JudgeVerdict> JudgeVerdicts { get; set; } = [];
        /// <summary>
        /// Null when no quality gate result was produced for this run, so an absent gate is
        /// distinct from a gate that ran.
        /// </summary>
        public QualityGateResult? QualityGate { get; set; }
        public TimeSpan Duration { get; set; }
    }

    // ============================================================================
    // Context Types - Internal/External balance
    // ============================================================================

    /// Confidence signals derived during generation.
    public sealed record ConfidenceSignals
    {
        /// <summary>
        /// Confidence score, with the threshold it is compared against kept beside it.
        /// </summary>
        public float Score { get; set; }
        public float Threshold { get; set; }
        public float SemanticEntropy { get; set; }
        public float TokenEntropyAverage { get; set; }
        public float RetrievalCoverage { get; set; }
        public float CitationAlignment { get; set; }
        public float HistoryAlignment { get; set; }
        /// <summary>
        /// Share of claims in the answer with no support.
        /// </summary>
        public float UnsupportedClaimRatio { get; set; }
        /// <summary>
        /// Token count recorded with these confidence signals.
        /// </summary>
        public int ConsumedTokens { get; set; }
        public int InterruptionCount { get; set; }
    }

    /// Sentiment score from user feedback
    public sealed record UserSentimentSignals
    {
        /// <summary>
        /// Sentiment score with the confidence of that estimate.
        /// </summary>
        public float Score { get; set; }
        public float Confidence { get; set; }
        /// <summary>
        /// Counts of repeated questions and corrections from the user.
        /// </summary>
        public int RepeatedQuestion { get; set; }
        public int Correction { get; set; }
        public int FeedbackCount { get; set; }
        public float PositiveFeedback { get; set; }
        public float NegativeFeedback { get; set; }
        public int ConsumedTokens { get; set; }
    }

    /// Result from LLM generation with full context and calibration metrics
    public sealed record GenerationResult
    {
        /// Generated text
        public string Text { get; set; } = string.Empty;
        /// Number of tokens used
        public int TokensUsed { get; set; }
        /// Tool calls information
        public IReadOnlyList<ToolCallInfo> ToolCalls { get; set; } = [];
        /// User sentiment signals when user feedback is present in context.
        public UserSentimentSignals? UserSentimentSignals { get; set; }
        /// <summary>
        /// Null when no speculation metrics were produced for this generation; callers must check
        /// before reading it, unlike the list properties, which default to empty.
        /// </summary>
        public SpeculationMetrics? Speculation { get; set; }
        /// <summary>
        /// Defaults to an empty list, so an answer with no sources yields no entries rather than
        /// null.
        /// </summary>
        public IReadOnlyList<CitedSource> Citations { get; set; } = [];
    }

    /// <summary>
    /// Records one tool call made during generation, with its arguments and result kept as JSON
    /// text.
    /// </summary>
    public sealed record ToolCallInfo
    {
        /// Name of the tool
        public string Name { get; set; } = string.Empty;
        /// JSON arguments passed to tool
        public string Arguments { get; set; } = string.Empty;
        /// JSON result from tool
        public string Result { get; set; } = string.Empty;
    }
#endif
}
