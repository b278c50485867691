/*
 * Shared line-feed separator array for string.Split, so callers avoid allocating one on each call.
 */
namespace IXMETEC.Tools
{
    public static class StringSplitters
    {
        public static readonly char[] NewLine = new char[] { '\n' };
    }
}
