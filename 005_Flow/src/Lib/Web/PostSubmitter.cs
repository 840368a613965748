/*
 * Builds a form-encoded string from PostItems and sends it to Url in one blocking request for each
 * Post call. For GET the string goes in the query string; for POST, the default, it goes in the
 * request body. The whole response body is returned as text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Flow.Lib.Web
{
    /// <summary>
    /// Sends form items to a web address, by GET (items in the query string) or POST (items
    /// form-encoded in the body), and returns the answer's text. A failed request throws
    /// WebException.
    /// </summary>
    public class PostSubmitter
    {
        public enum PostTypeEnum
        {
            Get,
            Post
        }

        public PostSubmitter()
        {
            PostItems = new Dictionary<string, string>();
            Type = PostTypeEnum.Post;
        }

        public string Url { get; set; }
        public PostTypeEnum Type { get; set; }
        public Dictionary<string, string> PostItems { get; private set; }

        public string Post()
        {
            // Keys and values are URL-encoded and joined in the dictionary's enumeration order.
            // For example, a="1 2" and b="x&y" give a=1+2&b=x%26y. No items give an empty string.
            string form = string.Join("&", PostItems.Select(i => HttpUtility.UrlEncode(i.Key) + "=" + HttpUtility.UrlEncode(i.Value)));
            HttpWebRequest request;
            if (Type == PostTypeEnum.Get)
            {
                // With no items, Url is used unchanged. Otherwise the form is added after '&' if
                // Url already has a query, so p?x=1 becomes p?x=1&a=1, and after '?' if it has
                // none.
                string url = form.Length == 0 ? Url : Url + (Url.Contains("?") ? "&" : "?") + form;
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(form);
                // ContentLength is the body's UTF-8 byte count, not its character count. It has to
                // be set before GetRequestStream is called.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // GetResponse throws WebException on an error status. The body is read by StreamReader
            // as UTF-8, or by its byte-order mark, whatever charset the response declares.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
