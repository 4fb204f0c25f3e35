/*
 * Three horizontal wrap choices: wrap, let text overflow, or truncate and append dots.
 */
namespace DAZW
{
    public enum HorizontalWrapModeV2
    {
        Wrap,
        Overflow,
        TruncateAndAddDots
    }
}
