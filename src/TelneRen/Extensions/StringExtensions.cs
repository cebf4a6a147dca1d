/*
 * Upper-cases the first character in invariant culture and returns null or empty text unchanged,
 * so "hello" becomes "Hello".
 */
namespace TelneRen.Extensions
{
    public static class StringExtensions
    {
        public static string CapitalizeFirstChar(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
