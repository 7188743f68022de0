/*
 * Holds the pieces for spotting image-generation requests in user text and the tool description
 * that serves them. Regex source strings are compiled once into case-insensitive arrays. Intent
 * patterns capture the subject of phrases like "draw a fox", and exclusion patterns pick out "show
 * me" phrases about existing things such as code or logs. A JSON schema tells callers which Stable
 * Diffusion arguments the txt2img tool accepts.
 */
using System;
using System.Text.RegularExpressions;
using Cyvivex;
using static Cyvivex.Types;

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Recognises image generation requests and describes the local
    /// Stable Diffusion MCP tool that serves them.
    /// </summary>
    internal static class ImageRouting
    {
        /// <summary>
        /// Each pattern is anchored with ^ and puts the subject in group 1: "generate an image of a
        /// red fox" gives "red fox", while "draw me a castle" keeps the article and gives "a
        /// castle". The last pattern is lazy and anchored with $, so "show me what a cat looks
        /// like" gives "cat".
        /// </summary>
        internal static readonly string[] ImageIntentPatternSources = new[]
        {
            @"^draw\s+(?:me\s+)?(.+)",
            @"^generate\s+(?:an?\s+)?(?:image|picture|illustration|painting|photo)\s+(?:of\s+)?(.+)",
            @"^create\s+(?:an?\s+)?(?:image|picture|illustration|painting|photo)\s+(?:of\s+)?(.+)",
            @"^make\s+(?:an?\s+)?(?:image|picture|illustration|painting|photo)\s+(?:of\s+)?(.+)",
            @"^paint\s+(?:me\s+)?(.+)",
            @"^sketch\s+(?:me\s+)?(.+)",
            @"^render\s+(.+)",
            @"^design\s+(.+)",
            @"^visualize\s+(.+)",
            @"^show\s+me\s+(?:what\s+)?(?:a\s+|an\s+)?(.+?)(?:\s+looks?\s+like)?$"
        };

        /// <summary>
        /// Static initializers run in textual order, so the source array must stay declared above
        /// this line or ConvertAll would receive null. ConvertAll keeps index order, so each
        /// compiled regex lines up with its source.
        /// </summary>
        internal static readonly Regex[] ImageIntentPatterns =
            Array.ConvertAll(ImageIntentPatternSources, p => new Regex(p, RegexOptions.IgnoreCase | RegexOptions.Compiled));

        /// <summary>
        /// "show me the error" also matches the last intent pattern, with group 1 "the error";
        /// these exclusions are what separate such requests. The second pattern catches one word
        /// followed by a technical noun, as in "show me python code".
        /// </summary>
        internal static readonly string[] ExclusionPatternSources = new[]
        {
            @"^show\s+me\s+(?:the\s+|how\s+|this\s+|that\s+|your\s+|my\s+)",
            @"^show\s+me\s+\w+\s+(?:code|error|log|file|output|result|function|class|method)"
        };

        /// <summary>
        /// As above, this must follow its source array in the file.
        /// </summary>
        internal static readonly Regex[] ExclusionPatterns =
            Array.ConvertAll(ExclusionPatternSources, p => new Regex(p, RegexOptions.IgnoreCase | RegexOptions.Compiled));

        /// <summary>
        /// Only "prompt" is required. The defaults (512x512, 20 steps, cfg 7.0, seed -1 for random)
        /// are JSON Schema annotations for the caller and are not enforced by the schema itself.
        /// </summary>
        internal static readonly McpToolDefinition Txt2ImgTool = new McpToolDefinition(
            "cyvivex_image_txt2img",
            "Generate an image from a text description using Stable Diffusion",
            "{\n" +
            "  \"type\": \"object\",\n" +
            "  \"properties\": {\n" +
            "    \"prompt\": {\n" +
            "      \"type\": \"string\",\n" +
            "      \"description\": \"Text description of the image to generate\"\n" +
            "    },\n" +
            "    \"negative_prompt\": {\n" +
            "      \"type\": \"string\",\n" +
            "      \"description\": \"Text description of what to avoid in the generated image\"\n" +
            "    },\n" +
            "    \"width\": {\n" +
            "      \"type\": \"integer\",\n" +
            "      \"description\": \"Image width in pixels (default: 512)\",\n" +
            "      \"default\": 512\n" +
            "    },\n" +
            "    \"height\": {\n" +
            "      \"type\": \"integer\",\n" +
            "      \"description\": \"Image height in pixels (default: 512)\",\n" +
            "      \"default\": 512\n" +
            "    },\n" +
            "    \"steps\": {\n" +
            "      \"type\": \"integer\",\n" +
            "      \"description\": \"Number of diffusion steps (default: 20)\",\n" +
            "      \"default\": 20\n" +
            "    },\n" +
            "    \"cfg_scale\": {\n" +
            "      \"type\": \"number\",\n" +
            "      \"description\": \"Classifier-free guidance scale (default: 7.0)\",\n" +
            "      \"default\": 7.0\n" +
            "    },\n" +
            "    \"seed\": {\n" +
            "      \"type\": \"integer\",\n" +
            "      \"description\": \"Random seed for reproducibility (-1 for random)\",\n" +
            "      \"default\": -1\n" +
            "    },\n" +
            "    \"model_path\": {\n" +
            "      \"type\": \"string\",\n" +
            "      \"description\": \"Path to the Stable Diffusion model file\"\n" +
            "    },\n" +
            "    \"output_path\": {\n" +
            "      \"type\": \"string\",\n" +
            "      \"description\": \"Output file path for the generated image\"\n" +
            "    }\n" +
            "  },\n" +
            "  \"required\": [\"prompt\"]\n" +
            "}",
            "cyvivex-image");
    }
}
