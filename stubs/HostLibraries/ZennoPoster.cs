// Stand-in for the host's library CyneRex.CommandCenter: the HTTP call the plug-ins make through the host.
namespace CyneRex.CommandCenter
{
    using System.IO;
    using System.Net;
    using System.Text;

    using CyneRex.InterfacesLibrary.Enums.Http;

    public static class ZennoPoster
    {
        /// <summary>
        /// POSTs <paramref name="content"/> to <paramref name="url"/> and returns the response body.
        /// The proxy, the response type and the arguments after <paramref name="timeout"/> have no use here: they are taken and ignored.
        /// </summary>
        public static string HttpPost(
            string url,
            string content,
            string contentType,
            string proxy,
            string encoding,
            ResponceType responceType,
            int timeout,
            string cookies,
            string userAgent,
            bool followRedirects,
            int maxRedirects,
            string[] headers,
            string extra,
            bool extraFlag)
        {
            var textEncoding = Encoding.GetEncoding(encoding);
            var body = textEncoding.GetBytes(content);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Timeout = timeout;
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), textEncoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
