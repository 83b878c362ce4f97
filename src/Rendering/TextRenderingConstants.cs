/*
 * Holds a fixed sample of letters and punctuation for measuring text.
 */
namespace NorbeRa.Rendering
{
    public sealed class TextRenderingConstants
    {
        public const string TestString = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz()!£$%^&*_-+=:@~;\'#<>?,./";
    }
}
