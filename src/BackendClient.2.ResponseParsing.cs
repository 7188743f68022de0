/*
 * Builds endpoint URIs for OpenAI-compatible and Anthropic services and turns their JSON reply
 * bodies into BackendTextResponse values. The parsers catch every exception, so any failure, from
 * malformed JSON to a missing choices array, comes back as an Error string rather than a throw.
 */
using System;
using System.Text.Json;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class BackendClient
    {
        // --- Endpoint URIs ---

        /// <summary>
        /// OpenAI-compatible model list under the configured base, e.g. http://host/v1 gives
        /// http://host/v1/models.
        /// </summary>
        internal static Uri modelsEndpoint(string endpoint) => appendPath(ensureAbsoluteUri(endpoint), "models");

        internal static Uri chatCompletionsEndpoint(string endpoint) => appendPath(ensureAbsoluteUri(endpoint), "chat/completions");

        internal static Uri anthropicMessagesEndpoint(string endpoint) => appendPath(ensureAbsoluteUri(endpoint), "v1/messages");

        // --- Response parsing ---

        /// <summary>
        /// Reads the first choice's message content (and its reasoning_content, when the service
        /// sends one) and the usage counts. Malformed JSON or a reply without choices is an Error.
        /// </summary>
        internal static FSharpResult<BackendTextResponse, string> parseChatCompletionResponse(string body)
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;
                // A missing, non-array or empty choices property is reported as an Error instead
                // of an empty text.
                if (!root.TryGetProperty("choices", out var choices) || choices.ValueKind != JsonValueKind.Array || choices.GetArrayLength() == 0)
                {
                    return FSharpResult<BackendTextResponse, string>.NewError("Chat completion response did not contain any choices");
                }
                var choice = choices[0];
                var text = "";
                FSharpOption<string> thinking = null;
                // With no message object the reply is still Ok, with empty text and no thinking.
                if (choice.TryGetProperty("message", out var message))
                {
                    text = tryGetStringProperty("content", message)?.Value ?? "";
                    thinking = tryGetStringProperty("reasoning_content", message);
                }
                // Usage counts are read from the root of the reply, not from the choice.
                return FSharpResult<BackendTextResponse, string>.NewOk(
                    new BackendTextResponse(
                        text,
                        thinking,
                        FSharpValueOption<float>.ValueNone,
                        FSharpValueOption<bool>.ValueNone,
                        null,
                        parseUsage(root)));
            }
            catch (Exception ex)
            {
                return FSharpResult<BackendTextResponse, string>.NewError($"Failed to parse chat completion response: {ex.Message}");
            }
        }

        internal static FSharpResult<BackendTextResponse, string> parseAnthropicMessagesResponse(string body)
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                // The document is disposed when this method returns, so anthropicResponseFromRoot
                // must copy everything it needs out of the JSON elements before it returns.
                return anthropicResponseFromRoot(doc.RootElement);
            }
            catch (Exception ex)
            {
                return FSharpResult<BackendTextResponse, string>.NewError($"Failed to parse Anthropic response: {ex.Message}");
            }
        }
    }
}
