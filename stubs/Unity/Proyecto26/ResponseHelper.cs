// Stand-in for Proyecto26's RestClient for Unity: the reply to a request.
namespace Proyecto26
{
    public class ResponseHelper
    {
        public ResponseHelper(long statusCode, string text)
        {
            StatusCode = statusCode;
            Text = text;
        }

        public long StatusCode { get; private set; }

        /// <summary>The body, decoded as text.</summary>
        public string Text { get; private set; }
    }
}
