namespace Cyvivex
{
    public static partial class PagedAttention
    {
        /// Default PagedAttention configuration
        internal static readonly PagedAttentionConfig defaultConfig = new PagedAttentionConfig(16, 256);
    }
}
