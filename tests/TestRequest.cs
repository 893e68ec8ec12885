/*
 * A SimpleWorkerRequest that passes a client address, headers and an optional POST body through to
 * HttpRequest, the way a web server would. Start installs a context built on it as the current
 * one. Header lookups are split the way ASP.NET asks for them: known names by index, and
 * everything else through the unknown-header list. When a body is given, the verb becomes POST,
 * and the content type and length are filled in unless a header already sets them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Utils.Tests
{
    /// <summary>
    /// A request as a web server hands it to ASP.NET: client address, headers and an optional POST body.
    /// </summary>
    public class TestRequest : SimpleWorkerRequest
    {
        private readonly string remoteAddress;
        private readonly Dictionary<string, string> headers;
        private readonly byte[] body;

        public TestRequest(string page, string query, TextWriter output, string remoteAddress, Dictionary<string, string> headers, string body)
            : base("/", Path.GetTempPath(), page, query, output)
        {
            this.remoteAddress = remoteAddress;
            // An empty dictionary stands in for null, so the lookups below never throw.
            this.headers = headers ?? new Dictionary<string, string>();
            this.body = body == null ? null : Encoding.UTF8.GetBytes(body);
        }

        /// <summary>
        /// Makes an HttpContext for this request the current one.
        /// </summary>
        public static StringWriter Start(string page, string query, string remoteAddress, Dictionary<string, string> headers, string body)
        {
            StringWriter output = new StringWriter();
            HttpContext.Current = new HttpContext(new TestRequest(page, query, output, remoteAddress, headers, body));
            return output;
        }

        public override string GetRemoteAddress()
        {
            return remoteAddress;
        }

        public override string GetHttpVerbName()
        {
            // The verb follows from whether a body was given.
            return body == null ? "GET" : "POST";
        }

        public override string GetKnownRequestHeader(int index)
        {
            string value;
            // The dictionary is case-sensitive, so keys must use the exact casing of the known
            // header names, such as "User-Agent" or "Referer".
            headers.TryGetValue(GetKnownRequestHeaderName(index), out value);
            // These defaults let HttpRequest.Form parse the body as URL-encoded form data.
            if (value == null && index == HeaderContentType && body != null)
                return "application/x-www-form-urlencoded";
            if (value == null && index == HeaderContentLength && body != null)
                return body.Length.ToString();
            return value;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            headers.TryGetValue(name, out value);
            return value;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> list = new List<string[]>();
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Known headers are left out here because ASP.NET reads them by index, and listing
                // them again would duplicate them.
                if (GetKnownRequestHeaderIndex(header.Key) < 0)
                    list.Add(new string[] { header.Key, header.Value });
            }
            return list.ToArray();
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            // The whole body is returned by GetPreloadedEntityBody, so ASP.NET does not try to
            // read more.
            return true;
        }
    }
}
