/*
 * Tracks tool calls inside a stream of token ids and keeps an immutable registry of tool
 * definitions for an MCP client. accumulateToken is a state machine over ToolCallState. Token 530
 * opens a call, later ids are buffered, and 531 decodes the buffer and parses it into a
 * ToolCallInfo. After a successful parse, shouldPauseForToolCall reports true. buildRegistry folds
 * definitions through the AddToolStep closure into a ToolRegistry, starting from the shared empty
 * one. parseToolArguments and disconnectAsync wrap JSON argument parsing and session disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Cyvivex;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using ModelContextProtocol;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Cyvivex;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class McpClient
{
    /// <summary>
    /// Check if generation should pause due to a completed tool call.
    /// </summary>
    public static bool shouldPauseForToolCall(Types.ToolCallState state)
    {
        // Uses F# generic equality on the phase union, so only the ToolCallComplete case gives
        // true and every other phase gives false.
        var a = state.Phase;
        var b = Types.ToolCallPhase.ToolCallComplete;
        return a.Equals(b, GenericEqualityComparer);
    }

    /// <summary>
    /// Empty tool registry with no tools.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static ToolRegistry emptyRegistry => StartupCode.McpClient.emptyRegistry;

    /// <summary>
    /// Build a ToolRegistry from a list of tool definitions.
    /// </summary>
    public static McpClient.ToolRegistry buildRegistry(FSharpList<Types.McpToolDefinition> tools)
    {
        // Folds left to right from emptyRegistry, so each tool is added to the registry built from
        // the tools before it; an empty list returns emptyRegistry itself.
        return ListModule.Fold<Types.McpToolDefinition, ToolRegistry>(
            McpClient.AddToolStep.Instance,
            emptyRegistry,
            tools);
    }

    /// <summary>
    /// Parse tool call arguments from JSON string to params object.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyDictionary<string, object> parseToolArguments(string json)
    {
        // Null, empty or whitespace-only input gets a new empty dictionary and never reaches the
        // parser; for example "  " yields zero arguments.
        if (string.IsNullOrWhiteSpace(json))
        {
            return new System.Collections.Generic.Dictionary<string, object>();
        }
        return parseArgumentsJson(json, null);
    }

    /// <summary>
    /// Close MCP client and release resources.
    /// </summary>
    public static Task disconnectAsync(ModelContextProtocol.Client.McpClient client)
    {
        // The client is disposed through its McpSession base, and the ValueTask becomes a Task so
        // callers get an ordinary Task to await or store.
        ValueTask a = ((McpSession)client).DisposeAsync();
        return a.AsTask();
    }

    /// <summary>
    /// Accumulate a token into the tool call state.
    /// </summary>
    internal static Types.ToolCallState accumulateToken(Types.ToolCallState state, int tokenId, FSharpFunc<int[], string> decode, Unit unitVar)
    {
        var a = state.Phase;

        // Dispatches on the phase's union tag: tag 1 buffers ids until 531, tag 2 may start a new
        // call while iterations remain, and tag 0 or any other tag starts one on 530.
        switch (a.Tag)
        {
            case 1:
                // 531 ends the buffered call: the collected ids are decoded to text and parsed as
                // a tool call.
                if (tokenId == 531)
                {
                    int[] b = state.ToolCallTokens.ToArray();
                    string c = decode.Invoke(b);
                    FSharpOption<Types.ToolCallInfo> d = parseToolCallJson(c);

                    if (d != null)
                    {
                        FSharpOption<Types.ToolCallInfo> e = d;
                        Types.ToolCallInfo f = e.Value;
                        // A successful parse moves to ToolCallComplete, appends the call after the
                        // earlier ones and counts one iteration; the token buffer is kept in the
                        // new state.
                        return new Types.ToolCallState(
                            Types.ToolCallPhase.ToolCallComplete,
                            state.ToolCallTokens,
                            Operators.op_Append(state.parsedToolCalls, FSharpList<Types.ToolCallInfo>.Cons(f, FSharpList<Types.ToolCallInfo>.Empty)),
                            state.CurrentIteration + 1,
                            state.MaxIterations);
                    }
                    else
                    {
                        // A failed parse drops the call: the phase becomes NoToolCall, the
                        // iteration count stays the same and the earlier parsed calls are kept.
                        return new Types.ToolCallState(
                            Types.ToolCallPhase.NoToolCall,
                            state.ToolCallTokens,
                            state.parsedToolCalls,
                            state.CurrentIteration,
                            state.MaxIterations);
                    }
                }
                else
                {
                    // The id is added to the existing list in place and the same state object is
                    // returned, so every holder of this state sees the buffer grow.
                    state.ToolCallTokens.Add(tokenId);
                    return state;
                }

            case 2:
                // A new call can start only while iterations remain; with MaxIterations 3, a 530
                // after three completed calls is ignored and the state comes back unchanged.
                if (tokenId == 530 && state.CurrentIteration < state.MaxIterations)
                {
                    // Each new call gets a fresh token list, so ids from the previous call are not
                    // mixed in.
                    return new Types.ToolCallState(
                        Types.ToolCallPhase.AccumulatingToolCall,
                        new System.Collections.Generic.List<int>(),
                        state.parsedToolCalls,
                        state.CurrentIteration,
                        state.MaxIterations);
                }
                else
                {
                    return state;
                }

            case 0:
            default:
                // Unlike tag 2, this path starts accumulating on 530 without checking the
                // iteration limit.
                if (tokenId == 530)
                {
                    return new Types.ToolCallState(
                        Types.ToolCallPhase.AccumulatingToolCall,
                        new System.Collections.Generic.List<int>(),
                        state.parsedToolCalls,
                        state.CurrentIteration,
                        state.MaxIterations);
                }
                else
                {
                    return state;
                }
        }
    }

    /// <summary>
    /// Immutable record wrapping a map from string key to tool definition; equality, hashing and
    /// ordering all delegate to the map's F# structural operations.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType)]
    [Serializable]
    public sealed class ToolRegistry : IEquatable<ToolRegistry>, IStructuralEquatable, IComparable<ToolRegistry>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpMap<string, Types.McpToolDefinition> tools;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpMap<string, Types.McpToolDefinition> Tools
        {
            [DebuggerNonUserCode]
            get { return tools; }
        }

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ToolRegistry))]
        public ToolRegistry(FSharpMap<string, Types.McpToolDefinition> tools)
        {
            this.tools = tools;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ToolRegistry, string>>(new PrintfFormat<FSharpFunc<ToolRegistry, string>, Unit, string, string, ToolRegistry>("%+A")).Invoke(this);
        }

        public int CompareTo(ToolRegistry obj)
        {
            // A null receiver ranks equal to null and below any non-null registry, and a non-null
            // receiver ranks above null.
            if (this != null) 
            { 
                if (obj != null) 
                { 
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpMap<string, Types.McpToolDefinition>>(LanguagePrimitives.GenericComparer, tools, obj.tools);
                } 
                else { return 1; }
            } 
            else { return obj == null ? 0 : -1; }
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object that is not a ToolRegistry, whereas
        /// Equals(object) returns false in that case.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ToolRegistry)obj);
        public int CompareTo(object obj, IComparer comp)
        {
            ToolRegistry a = (ToolRegistry)obj;
            if (this != null) 
            { 
                if ((ToolRegistry)obj != null) 
                { 
                    return HashCompare.GenericComparisonWithComparerIntrinsic<FSharpMap<string, Types.McpToolDefinition>>(comp, tools, a.tools);
                } 
                else { return 1; }
            } 
            else { return (ToolRegistry)obj == null ? 0 : -1; }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null) 
            { 
                int a = 0;
                // Because a starts at 0, the shift terms add nothing, so the hash is the map's
                // hash plus -1640531527, truncated to int; a map hash of 0 gives -1640531527.
                a = (int)(-1640531527L + (HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, Types.McpToolDefinition>>(comp, tools) + ((a << 6) + (a >> 2))));
                return a;
            } 
            else { return 0; }
        }

        public sealed override int GetHashCode()
        {
            // Passes the generic equality comparer so the parameterless hash matches the
            // parameterless Equals.
            return GetHashCode(GenericEqualityComparer);
        }

        public bool Equals(ToolRegistry obj, IEqualityComparer comp)
        {
            if (this != null) 
            { 
                if (obj != null) 
                { 
                    return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, Types.McpToolDefinition>>(comp, tools, obj.tools);
                } 
                else { return false; }
            } 
            else { return obj == null; }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ToolRegistry a) { return Equals(a, comp); } else { return false; }
        }

        public bool Equals(ToolRegistry obj)
        {
            if (this != null) 
            { 
                if (obj != null) 
                { 
                    return HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, Types.McpToolDefinition>>(tools, obj.tools);
                } 
                else { return false; }
            } 
            else { return obj == null; }
        }

        public sealed override bool Equals(object obj)
        {
            if (obj is ToolRegistry a) { return Equals(a); } else { return false; }
        }
    }

/// <summary>
/// Two-argument closure that takes the fold's (registry, tool) order and reverses it for addTool;
/// the single shared Instance serves every fold.
/// </summary>
[Serializable]
internal sealed class AddToolStep : OptimizedClosures.FSharpFunc<ToolRegistry, Types.McpToolDefinition, ToolRegistry>
{
[DebuggerNonUserCode]
internal AddToolStep() { }

public override ToolRegistry Invoke(ToolRegistry reg, Types.McpToolDefinition t)
{
return McpClient.addTool(t, reg);
}

internal static readonly McpClient.AddToolStep Instance = new McpClient.AddToolStep();
}

[Serializable]
internal sealed class TextFromContent : FSharpFunc<ContentBlock, FSharpOption<string>>
{
[DebuggerNonUserCode]
internal TextFromContent() { }

public override FSharpOption<string> Invoke(ContentBlock c)
{
// Only text blocks yield Some with their text; every other content block yields None, which a
// chooser would skip.
if (c is TextContentBlock { } tb) { return FSharpOption<string>.Some(tb.Text); } else { return null; }
}

internal static readonly McpClient.TextFromContent Instance = new McpClient.TextFromContent();
}
}
