// Placeholder for the product's hidden string table ResourceStrings.Strings, which is not part of
// this source. It holds no message text and decodes nothing: it gives the index as text.
namespace ResourceStrings
{
    internal static class Strings
    {
        public static string Get(int aIndex)
        {
            return aIndex.ToString();
        }
    }
}
