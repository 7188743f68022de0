/*
 * Sends prompts to model backends over HTTP and turns their JSON replies into BackendTextResponse
 * values, wrapped in F# Result and Async types. dispatchBackendAsync chooses a path by provider
 * case. OpenAI-compatible providers go through invokeChatCompletionAsync, Anthropic goes through
 * invokeAnthropicMessageAsync, and the other cases yield an Error without sending any request.
 * Each public operation is built with delayTask, so no request is sent until the returned async is
 * run, and running it again sends a new request. Non-success HTTP statuses become Error strings
 * carrying the status code and body, while exceptions thrown by HttpClient itself propagate out of
 * the async.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Cyvivex;

namespace Cyvivex
{
    /// <summary>OpenAI/Anthropic-compatible HTTP client for model backends.</summary>
    public static partial class BackendClient
    {
        /// <summary>
        /// dispatchBackendAsync uses this for every Anthropic provider; no per-provider endpoint is
        /// read for that case.
        /// </summary>
        internal const string AnthropicDefaultEndpoint = "https://api.anthropic.com";

        // --- Internal URI / auth helpers ---

        internal static Uri ensureAbsoluteUri(string value)
        {
            // Only absolute URIs are accepted. A value that fails to parse as absolute raises
            // ArgumentException, naming the parameter and echoing the input, rather than returning
            // an option.
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                return uri;
            }
            throw new ArgumentException($"Invalid backend endpoint: {value}", nameof(value));
        }

        internal static Uri appendPath(Uri baseUri, string relativePath)
        {
            var input = baseUri.AbsoluteUri;
            var separator = input.EndsWith('/') ? "" : "/";
            return new Uri($"{input}{separator}{relativePath}");
        }

        /// <summary>
        /// Sets the Authorization header only for a key that is present and not blank; otherwise
        /// the request goes out with no auth header rather than an empty Bearer value.
        /// </summary>
        internal static void addBearerAuth(HttpRequestMessage request, FSharpOption<string> apiKey)
        {
            if (apiKey != null)
            {
                var key = apiKey.Value;
                // This check also covers Some(null), which dispatchBackendAsync produces when a
                // provider's key is null. An F# Some holding null is a non-null option, so the
                // check above passes and this one is what skips it.
                if (!string.IsNullOrWhiteSpace(key))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
                }
            }
        }

        /// <summary>
        /// Returns None both when the property is absent and when it holds a non-string such as a
        /// number or null. element must be a JSON object, because TryGetProperty throws
        /// InvalidOperationException on other kinds.
        /// </summary>
        internal static FSharpOption<string> tryGetStringProperty(string name, JsonElement element)
        {
            if (element.TryGetProperty(name, out var prop) && prop.ValueKind == JsonValueKind.String)
            {
                return FSharpOption<string>.Some(prop.GetString());
            }
            return null;
        }

        /// <summary>
        /// Returns None for a missing property, a non-number, or a number that does not fit Int32
        /// exactly, such as 1.5 or 3000000000.
        /// </summary>
        internal static FSharpOption<int> tryGetIntProperty(string name, JsonElement element)
        {
            if (element.TryGetProperty(name, out var prop) && prop.ValueKind == JsonValueKind.Number)
            {
                if (prop.TryGetInt32(out var value))
                {
                    return FSharpOption<int>.Some(value);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads an OpenAI-style usage object. Each count that is missing or unreadable becomes 0
        /// on its own, so {"prompt_tokens": 12} yields (12, 0, 0). total_tokens is taken as sent,
        /// not computed from the other two.
        /// </summary>
        internal static TokenUsage parseUsage(JsonElement root)
        {
            if (root.TryGetProperty("usage", out var usage))
            {
                var prompt = tryGetIntProperty("prompt_tokens", usage)?.Value ?? 0;
                var completion = tryGetIntProperty("completion_tokens", usage)?.Value ?? 0;
                var total = tryGetIntProperty("total_tokens", usage)?.Value ?? 0;
                return new TokenUsage(prompt, completion, total);
            }
            return new TokenUsage(0, 0, 0);
        }

        /// <summary>
        /// Wraps the task factory in Async.Delay so start runs only when the async is executed, not
        /// when it is built. Calling start directly would fire the HTTP request immediately and
        /// only once.
        /// </summary>
        private static FSharpAsync<T> delayTask<T>(Func<Task<T>> start)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ => FSharpAsync.AwaitTask(start())));
        }

        /// <summary>
        /// fieldEquals, fieldCompare and fieldHash use F# generic structural equality, comparison
        /// and hashing, so option-typed fields such as ThinkingText compare by their contents.
        /// </summary>
        private static bool fieldEquals<T>(T x, T y)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(x, y);
        }

        private static int fieldCompare<T>(T x, T y)
        {
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, x, y);
        }

        private static int fieldHash<T>(T x)
        {
            return LanguagePrimitives.HashCompare.GenericHashIntrinsic(x);
        }

        private static int combineHash(int hash, int value)
        {
            // Mixes the running hash with the next field: the old hash shifted left by 6, plus the
            // old hash shifted right by 2, plus the value, plus a fixed constant. For example,
            // combineHash(0, 5) is -1640531527 + 5 = -1640531522.
            return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
        }

        // --- DiscoverFirstModelAsync ---

        public static FSharpAsync<FSharpResult<string, string>> discoverFirstModelAsync(
            HttpClient httpClient,
            string endpoint,
            FSharpOption<string> apiKey)
        {
            // The whole body runs inside delayTask, so discovery starts only when the returned
            // async is run.
            return delayTask(async () =>
                {
                    var modelsUri = modelsEndpoint(endpoint);
                    using var request = new HttpRequestMessage(HttpMethod.Get, modelsUri);
                    addBearerAuth(request, apiKey);

                    // The body is read before the status check so that an error response's text
                    // can go into the Error message.
                    var response = await httpClient.SendAsync(request);
                    var body = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        return FSharpResult<string, string>.NewError(
                            $"Failed to query models endpoint ({(int)response.StatusCode}): {body}");
                    }

                    // Only parsing is guarded here. Malformed JSON, or a first data entry that is
                    // not an object, throws inside this block and becomes an Error, whereas
                    // exceptions from SendAsync above are not caught.
                    try
                    {
                        using var doc = JsonDocument.Parse(body);
                        var root = doc.RootElement;

                        if (!root.TryGetProperty("data", out var data))
                        {
                            return FSharpResult<string, string>.NewError("Models response did not contain a data array");
                        }

                        // A data value that is present but not an array, and an empty array, both
                        // give the same "did not contain any models" error.
                        if (data.ValueKind != JsonValueKind.Array || data.GetArrayLength() == 0)
                        {
                            return FSharpResult<string, string>.NewError("Models response did not contain any models");
                        }

                        // Only the first entry is read and later models are ignored, so the result
                        // depends on the order the server returns.
                        var firstModel = data[0];
                        var id = tryGetStringProperty("id", firstModel);

                        // An id that is missing, non-string, empty or whitespace-only yields the
                        // same error in every case.
                        if (id != null && !string.IsNullOrWhiteSpace(id.Value))
                        {
                            return FSharpResult<string, string>.NewOk(id.Value);
                        }

                        return FSharpResult<string, string>.NewError("First model entry did not contain an id");
                    }
                    catch (Exception ex)
                    {
                        return FSharpResult<string, string>.NewError($"Failed to parse models response: {ex.Message}");
                    }
                });
        }

        // --- Chat Completions ---

        [Serializable]
        public sealed class BackendTextResponse : IEquatable<BackendTextResponse>, IComparable<BackendTextResponse>, IComparable
        {
            /// <summary>
            /// Immutable result shared by both backends. anthropicResponseFromRoot always leaves
            /// ThinkingText, VerificationScore, VerificationPassed and VerifierKind empty.
            /// </summary>
            public BackendTextResponse(
                string text,
                FSharpOption<string> thinkingText,
                FSharpValueOption<float> verificationScore,
                FSharpValueOption<bool> verificationPassed,
                FSharpOption<string> verifierKind,
                TokenUsage usage)
            {
                Text = text;
                ThinkingText = thinkingText;
                VerificationScore = verificationScore;
                VerificationPassed = verificationPassed;
                VerifierKind = verifierKind;
                Usage = usage;
            }

            public string Text { get; }
            public FSharpOption<string> ThinkingText { get; }
            public FSharpValueOption<float> VerificationScore { get; }
            public FSharpValueOption<bool> VerificationPassed { get; }
            public FSharpOption<string> VerifierKind { get; }
            public TokenUsage Usage { get; }

            public override string ToString()
            {
                return $"{{ Text = \"{Text}\"\n  ThinkingText = {ThinkingText}\n  VerificationScore = {VerificationScore}\n  VerificationPassed = {VerificationPassed}\n  VerifierKind = {VerifierKind}\n  Usage = {Usage} }}";
            }

            /// <summary>
            /// Orders by Text using ordinal comparison, then by each remaining field in declaration
            /// order, stopping at the first difference. Any instance sorts after null.
            /// </summary>
            public int CompareTo(BackendTextResponse other)
            {
                if (other is null)
                {
                    return 1;
                }
                var result = string.CompareOrdinal(Text, other.Text);
                if (result != 0)
                {
                    return result;
                }
                result = fieldCompare(ThinkingText, other.ThinkingText);
                if (result != 0)
                {
                    return result;
                }
                result = fieldCompare(VerificationScore, other.VerificationScore);
                if (result != 0)
                {
                    return result;
                }
                result = fieldCompare(VerificationPassed, other.VerificationPassed);
                if (result != 0)
                {
                    return result;
                }
                result = fieldCompare(VerifierKind, other.VerifierKind);
                if (result != 0)
                {
                    return result;
                }
                return fieldCompare(Usage, other.Usage);
            }

            /// <summary>
            /// An obj of another type raises InvalidCastException from the cast. A null obj casts
            /// to null and so returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((BackendTextResponse)obj);
            }

            public bool Equals(BackendTextResponse other)
            {
                if (other is null)
                {
                    return false;
                }
                // Text uses ordinal string equality, matching the ordinal ordering in CompareTo;
                // the other fields use F# structural equality through fieldEquals.
                return string.Equals(Text, other.Text)
                    && fieldEquals(ThinkingText, other.ThinkingText)
                    && fieldEquals(VerificationScore, other.VerificationScore)
                    && fieldEquals(VerificationPassed, other.VerificationPassed)
                    && fieldEquals(VerifierKind, other.VerifierKind)
                    && fieldEquals(Usage, other.Usage);
            }

            public override bool Equals(object obj)
            {
                return obj is BackendTextResponse other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Fields are folded in reverse declaration order, Usage first and Text last. Every
                // field that takes part in Equals is hashed here, so instances that compare equal
                // get the same hash.
                var hash = 0;
                hash = combineHash(hash, fieldHash(Usage));
                hash = combineHash(hash, fieldHash(VerifierKind));
                hash = combineHash(hash, fieldHash(VerificationPassed));
                hash = combineHash(hash, fieldHash(VerificationScore));
                hash = combineHash(hash, fieldHash(ThinkingText));
                // A null Text contributes 0 instead of throwing.
                hash = combineHash(hash, Text == null ? 0 : Text.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// Token counts for one request. parseUsage fills them from prompt_tokens,
        /// completion_tokens and total_tokens. anthropicResponseFromRoot fills them from input and
        /// output tokens and computes the total as their sum.
        /// </summary>
        [Serializable]
        public sealed class TokenUsage : IEquatable<TokenUsage>, IComparable<TokenUsage>, IComparable
        {
            public TokenUsage(int promptTokens, int completionTokens, int totalTokens)
            {
                PromptTokens = promptTokens;
                CompletionTokens = completionTokens;
                TotalTokens = totalTokens;
            }

            public int PromptTokens { get; }
            public int CompletionTokens { get; }
            public int TotalTokens { get; }

            public override string ToString()
            {
                return $"{{ PromptTokens = {PromptTokens}\n  CompletionTokens = {CompletionTokens}\n  TotalTokens = {TotalTokens} }}";
            }

            /// <summary>
            /// Compares prompt tokens, then completion, then total. For example, (10, 5, 15) sorts
            /// before (10, 7, 17) because the prompt counts tie and 5 &lt; 7.
            /// </summary>
            public int CompareTo(TokenUsage other)
            {
                if (other is null)
                {
                    return 1;
                }
                var result = PromptTokens.CompareTo(other.PromptTokens);
                if (result != 0)
                {
                    return result;
                }
                result = CompletionTokens.CompareTo(other.CompletionTokens);
                if (result != 0)
                {
                    return result;
                }
                return TotalTokens.CompareTo(other.TotalTokens);
            }

            /// <summary>
            /// An obj of another type raises InvalidCastException; a null obj becomes a null
            /// TokenUsage and returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((TokenUsage)obj);
            }

            public bool Equals(TokenUsage other)
            {
                if (other is null)
                {
                    return false;
                }
                return PromptTokens == other.PromptTokens
                    && CompletionTokens == other.CompletionTokens
                    && TotalTokens == other.TotalTokens;
            }

            public override bool Equals(object obj)
            {
                return obj is TokenUsage other && Equals(other);
            }

            /// <summary>
            /// Folds TotalTokens first and PromptTokens last through combineHash. Because each step
            /// depends on the running hash, swapping field values such as (1, 2, 3) and (3, 2, 1)
            /// generally changes the result.
            /// </summary>
            public override int GetHashCode()
            {
                var hash = 0;
                hash = combineHash(hash, TotalTokens);
                hash = combineHash(hash, CompletionTokens);
                hash = combineHash(hash, PromptTokens);
                return hash;
            }
        }

        /// <summary>
        /// Posts a single non-streaming chat request containing one user message. The thinking and
        /// verification arguments only add request fields and do not change how the reply is
        /// handled here.
        /// </summary>
        public static FSharpAsync<FSharpResult<BackendTextResponse, string>> invokeChatCompletionAsync(
            HttpClient httpClient,
            string endpoint,
            FSharpOption<string> apiKey,
            string model,
            string prompt,
            int maxTokens,
            bool thinking,
            bool verify,
            FSharpValueOption<int> verifyPasses,
            FSharpValueOption<float> verifyThreshold)
        {
            return delayTask(async () =>
                {
                    // JsonSerializer writes this dictionary using each value's runtime type. model
                    // and prompt become JSON strings, max_tokens becomes a number, and messages
                    // becomes an array holding one object.
                    var payload = new Dictionary<string, object>
                    {
                        ["model"] = model,
                        ["messages"] = new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "role", "user" },
                                { "content", prompt },
                            },
                        },
                        ["max_tokens"] = maxTokens,
                        ["stream"] = false,
                    };

                    // thinking and verify are sent only when true; when false the field is left
                    // out rather than sent as false.
                    if (thinking)
                    {
                        payload["thinking"] = true;
                    }

                    if (verify)
                    {
                        payload["verify"] = true;
                    }
                    // verify_passes and verify_threshold are added whenever they hold values, even
                    // when verify is false, so the backend receives them independently of that
                    // flag.
                    if (verifyPasses.IsValueSome)
                    {
                        payload["verify_passes"] = verifyPasses.Item;
                    }
                    if (verifyThreshold.IsValueSome)
                    {
                        payload["verify_threshold"] = verifyThreshold.Item;
                    }

                    var json = JsonSerializer.Serialize(payload);

                    // The request is disposed when the delegate finishes, which is after the body
                    // has been read.
                    using var request = new HttpRequestMessage(HttpMethod.Post, chatCompletionsEndpoint(endpoint));
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    addBearerAuth(request, apiKey);

                    var response = await httpClient.SendAsync(request);
                    var body = await response.Content.ReadAsStringAsync();

                    // Non-success statuses become an Error carrying the numeric code and the raw
                    // body; parsing is attempted only on success.
                    if (!response.IsSuccessStatusCode)
                    {
                        return FSharpResult<BackendTextResponse, string>.NewError(
                            $"Backend request failed ({(int)response.StatusCode}): {body}");
                    }

                    // A successful body is passed on unchanged to parseChatCompletionResponse,
                    // whose result becomes the async's result.
                    return parseChatCompletionResponse(body);
                });
        }

        // --- Anthropic Messages API ---

        internal static void addAnthropicAuth(HttpRequestMessage request, FSharpOption<string> apiKey)
        {
            // The key is sent in x-api-key rather than an Authorization header. As with Bearer
            // auth, a missing or blank key adds no header.
            if (apiKey != null)
            {
                var key = apiKey.Value;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    request.Headers.Add("x-api-key", key);
                }
            }
            // The API version header is added on every request, with or without a key.
            request.Headers.Add("anthropic-version", "2023-06-01");
        }

        /// <summary>
        /// Sends the prompt as one user message with only model and max_tokens; thinking and
        /// verification options are not part of this path.
        /// </summary>
        public static FSharpAsync<FSharpResult<BackendTextResponse, string>> invokeAnthropicMessageAsync(
            HttpClient httpClient,
            string endpoint,
            FSharpOption<string> apiKey,
            string model,
            string prompt,
            int maxTokens)
        {
            return delayTask(async () =>
                {
                    var payload = new Dictionary<string, object>
                    {
                        ["model"] = model,
                        ["messages"] = new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "role", "user" },
                                { "content", prompt },
                            },
                        },
                        ["max_tokens"] = maxTokens,
                    };

                    var json = JsonSerializer.Serialize(payload);

                    using var request = new HttpRequestMessage(HttpMethod.Post, anthropicMessagesEndpoint(endpoint));
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    addAnthropicAuth(request, apiKey);

                    var response = await httpClient.SendAsync(request);
                    var body = await response.Content.ReadAsStringAsync();

                    // Uses the same error shape as the chat path, but with its own prefix so
                    // callers can tell which backend failed.
                    if (!response.IsSuccessStatusCode)
                    {
                        return FSharpResult<BackendTextResponse, string>.NewError(
                            $"Anthropic request failed ({(int)response.StatusCode}): {body}");
                    }

                    return parseAnthropicMessagesResponse(body);
                });
        }

        /// <summary>
        /// Builds a response from an already parsed Messages reply and always returns Ok. Missing
        /// content gives empty text, and missing usage gives zero counts, instead of an Error.
        /// </summary>
        internal static FSharpResult<BackendTextResponse, string> anthropicResponseFromRoot(JsonElement root)
        {
            var text = "";
            if (root.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.Array)
            {
                var builder = new StringBuilder();
                foreach (var block in content.EnumerateArray())
                {
                    // Only blocks whose type is "text" contribute; blocks of other types are
                    // skipped. Each block must be an object and its type a string or null, because
                    // TryGetProperty and GetString throw otherwise.
                    if (block.TryGetProperty("type", out var type) && string.Equals(type.GetString(), "text"))
                    {
                        var blockText = tryGetStringProperty("text", block);
                        if (blockText != null)
                        {
                            builder.Append(blockText.Value);
                        }
                    }
                }
                // Text blocks are joined with no separator, so blocks "Hel" and "lo" give "Hello".
                text = builder.ToString();
            }

            TokenUsage usage;
            if (root.TryGetProperty("usage", out var usageElement))
            {
                var input = tryGetIntProperty("input_tokens", usageElement)?.Value ?? 0;
                var output = tryGetIntProperty("output_tokens", usageElement)?.Value ?? 0;
                // The reply has no total field, so the total is the sum: 12 input and 30 output
                // tokens give (12, 30, 42).
                usage = new TokenUsage(input, output, input + output);
            }
            else
            {
                usage = new TokenUsage(0, 0, 0);
            }

            return FSharpResult<BackendTextResponse, string>.NewOk(
                new BackendTextResponse(
                    text,
                    null,
                    FSharpValueOption<float>.ValueNone,
                    FSharpValueOption<bool>.ValueNone,
                    null,
                    usage));
        }

        // --- Top-level dispatch ---

        public static FSharpAsync<FSharpResult<BackendTextResponse, string>> dispatchBackendAsync(
            HttpClient httpClient,
            Types.ModelProvider provider,
            string model,
            string prompt,
            int maxTokens,
            bool thinking,
            bool verify,
            FSharpValueOption<int> verifyPasses,
            FSharpValueOption<float> verifyThreshold)
        {
            // Picks the backend by provider case; only the OpenAI-compatible case takes an
            // endpoint from the provider.
            switch (provider)
            {
                case Types.ModelProvider.OpenAICompatible oai:
                    // The key is always wrapped in Some, so a null key reaches addBearerAuth as
                    // Some(null), where the blank check drops it.
                    return invokeChatCompletionAsync(httpClient, oai._endpoint, FSharpOption<string>.Some(oai._apiKey), model, prompt, maxTokens, thinking, verify, verifyPasses, verifyThreshold);
                case Types.ModelProvider.Anthropic anthropic:
                    // Anthropic ignores the thinking and verification arguments and always targets
                    // AnthropicDefaultEndpoint.
                    return invokeAnthropicMessageAsync(httpClient, AnthropicDefaultEndpoint, FSharpOption<string>.Some(anthropic._apiKey), model, prompt, maxTokens);
                case Types.ModelProvider.Local local:
                    // Local and Custom providers return an Error through an already completed task
                    // instead of throwing, so callers handle them like any failed request.
                    var path = local._checkpointPath;
                    return FSharpAsync.AwaitTask(
                        Task.FromResult(
                            FSharpResult<BackendTextResponse, string>.NewError(
                                $"Local provider ({path}) cannot be invoked as an HTTP backend")));
                case Types.ModelProvider.Custom custom:
                    var id = custom._providerId;
                    return FSharpAsync.AwaitTask(
                        Task.FromResult(
                            FSharpResult<BackendTextResponse, string>.NewError(
                                $"Custom provider ({id}) is not yet supported for HTTP dispatch")));
            }
            // Reached only for a provider value that matches none of the four cases, including
            // null. Unlike the cases above, this throws at dispatch time instead of producing an
            // Error inside the async.
            throw new InvalidOperationException("Unknown ModelProvider case");
        }
    }
}
