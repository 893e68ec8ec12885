/*
 * xUnit tests that pin the observable behavior of CommonHelper through input and output pairs.
 * Many helpers read HttpContext.Current, so each such test first installs a context. StartPage
 * builds a bare HttpRequest and HttpResponse from a URL. TestRequest.Start builds a worker request
 * that adds a client address, headers and an optional POST body. Every test sets its own context
 * before reading, so no test relies on the context another test left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Xunit;

namespace Utils.Tests
{
    public class CommonHelperTests
    {
        /// <summary>
        /// A context made here has no client address and no headers, which is why GetUrlReferrer
        /// and FormatExportName give "" under it.
        /// </summary>
        private static StringWriter StartPage(string url)
        {
            StringWriter output = new StringWriter();
            string query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
            HttpContext.Current = new HttpContext(new HttpRequest("", url, query), new HttpResponse(output));
            return output;
        }

        [Fact]
        public void GenerateCodeIncrementsTheBase36Tail()
        {
            // These four pairs pin the rollover rules, including a 9 advancing to A, a carry out
            // of a trailing Z, and an all-Z tail; any change to the alphabet or the carry must
            // keep them.
            Assert.Equal("AB02", CommonHelper.GenerateCode("AB01"));
            Assert.Equal("A0A", CommonHelper.GenerateCode("A09"));
            Assert.Equal("A1B1", CommonHelper.GenerateCode("A1AZ", 3));
            Assert.Equal("A", CommonHelper.GenerateCode("AZZ"));
        }

        [Fact]
        public void RandomValuesHaveTheAskedForm()
        {
            string number = CommonHelper.GenerateNumber(6);
            // Six digits, with a first digit from 2 to 9.
            Assert.Matches("^[2-9][0-9]{5}$", number);
            Assert.Matches("^[0-9]{9,11}$", CommonHelper.GenerateImageFolder());
            // With only the second flag set, the result is lowercase letters only; with all flags
            // off, characters come only from the custom string.
            Assert.Matches("^[a-z]{12}$", CommonHelper.GetRnd(12, false, true, false, false, ""));
            Assert.Matches("^[xy]{5}$", CommonHelper.GetRnd(5, false, false, false, false, "xy"));
            Assert.Matches("^[0-9a-zA-Z@#]{8}$", CommonHelper.GetRndPassWord());
        }

        [Fact]
        public void GetReflectionObjectCreatesByClassName()
        {
            // The two-argument form creates the named type from the given assembly and returns
            // null for an empty class name. The one-argument form throws FileNotFoundException,
            // whose message names the assembly it tried to load.
            Assert.IsType<FileUtils.FileHandler>(CommonHelper.GetReflectionObject("Utils", "FileUtils.FileHandler"));
            Assert.Null(CommonHelper.GetReflectionObject("Utils", ""));
            FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => CommonHelper.GetReflectionObject("Some.Biz"));
            Assert.Contains("TP.BizCom", e.Message);
        }

        [Fact]
        public void UrlsOfTheCurrentPage()
        {
            // The page sits two directories deep (/a/b/), so the relative prefix is "../../".
            StartPage("http://localhost:8080/a/b/page.aspx?x=1&y=2");
            Assert.Equal("../../", CommonHelper.GetPrePath());
            Assert.Equal("../../", CommonHelper.GetCurrentPrePath());
            Assert.Equal("http://localhost:8080/", CommonHelper.GetHttpHead());
            Assert.Equal("page.aspx?x=1&y=2", CommonHelper.GetCurPageUrl());
            // Replacing x keeps the other parameters in order and appends the new x at the end.
            Assert.Equal("page.aspx?y=2&x=3", CommonHelper.GetCurUrl("x=3"));
            Assert.Equal(HttpUtility.UrlEncode("/a/b/page.aspx?x=1&y=2"), CommonHelper.GetCurrentUrl());
            // Parameter names are matched without regard to case, so "X" removes x=1.
            Assert.Equal("page.aspx?y=2", CommonHelper.GetCurPageUrlRemoveParm("X"));
            Assert.Equal("", CommonHelper.GetUrlReferrer());
            CommonHelper.PageExpires();
            // PageExpires is expected to set the no-cache header and an Expires of 0.
            Assert.Equal("no-cache", HttpContext.Current.Response.CacheControl);
            Assert.Equal(0, HttpContext.Current.Response.Expires);
            // A TestRequest is needed here because the Referer header can only be supplied through
            // the worker request.
            TestRequest.Start("p.aspx", "", "1.1.1.1", new Dictionary<string, string> { { "Referer", "http://h/from.aspx?a=1" } }, null);
            Assert.Equal("http://h/from.aspx?a=1", CommonHelper.GetUrlReferrer());
        }

        [Fact]
        public void QueryParametersAreAddedAndRemoved()
        {
            Assert.Equal("list.aspx", CommonHelper.GetPageUrl("list.aspx", ""));
            // Only the page name is kept; the directory part "/x/" is dropped.
            Assert.Equal("list.aspx?page=2", CommonHelper.GetPageUrl("/x/list.aspx", "page=2"));
            // An existing parameter is replaced and moved to the end.
            Assert.Equal("list.aspx?a=1&page=3", CommonHelper.GetPageUrl("list.aspx?page=2&a=1", "page=3"));
            // Names may carry values ("a=5"); a name with a value still removes that parameter
            // whatever value it has.
            Assert.Equal("list.aspx?b=2", CommonHelper.RemoveUrlParm("list.aspx?a=1&b=2&c=3", "a=5&c"));
            // Matching is on the whole name, so removing "id" leaves "pid".
            Assert.Equal("list.aspx?pid=1", CommonHelper.RemoveUrlParm("list.aspx?pid=1&id=2", "id"));
            // Case-insensitive removal; once the query is empty, the '?' goes too.
            Assert.Equal("list.aspx", CommonHelper.RemoveUrlParamByArray("list.aspx?a=1&B=2", new string[] { "a", "b" }));
        }

        [Fact]
        public void ClientIPAndItsCity()
        {
            // With no proxy headers, the client IP is the remote address, and the city comes from
            // the embedded range data.
            TestRequest.Start("p.aspx", "", "58.60.1.1", null, null);
            Assert.Equal("58.60.1.1", CommonHelper.ClientIP);
            Assert.Equal("深圳市", CommonHelper.GetCityByIP());
            // With proxy headers present, the first address in X-Forwarded-For, trimmed, is taken
            // rather than the remote address.
            TestRequest.Start("p.aspx", "", "10.0.0.1", new Dictionary<string, string> { { "Via", "1.1 proxy" }, { "X-Forwarded-For", " 123.112.0.1 , 10.0.0.1" } }, null);
            Assert.Equal("123.112.0.1", CommonHelper.ClientIP);
            // An IPv6 loopback address gives an empty client IP and an empty city.
            TestRequest.Start("p.aspx", "", "::1", null, null);
            Assert.Equal("", CommonHelper.ClientIP);
            Assert.Equal("", CommonHelper.GetCityByIP());
        }

        [Fact]
        public void CityComesFromTheIPRanges()
        {
            Assert.Equal("深圳市", CommonHelper.GetCityByIP("58.60.0.0"));
            Assert.Equal("深圳市", CommonHelper.GetCityByIP("58.61.255.255"));
            Assert.Equal("北京市", CommonHelper.GetCityByIP("123.120.8.9"));
            Assert.Equal("", CommonHelper.GetCityByIP("58.62.0.0"));
            Assert.Equal("", CommonHelper.GetCityByIP(""));
            Assert.Equal("", CommonHelper.GetCityByIP("abc"));
        }

        [Fact]
        public void LoginTicketIsTheMD5OfUserAndIP()
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("u11.2.3.4"));
            string expected = string.Concat(hash.Select(b => b.ToString("x2")));
            Assert.Equal(expected, CommonHelper.GetLoginTicket("u1", "1.2.3.4"));
        }

        [Fact]
        public void IdsAreHiddenInUrlsAndComeBack()
        {
            // Each id is encoded separately and the commas are kept. The encoded items contain
            // nothing that Uri.EscapeDataString would change, except the comma. Encoding the same
            // input twice gives the same result.
            string encoded = CommonHelper.GetEncodeString("12,34");
            string[] items = encoded.Split(',');
            Assert.Equal(2, items.Length);
            Assert.DoesNotContain("12", items);
            Assert.DoesNotContain("34", items);
            Assert.Equal(Uri.EscapeDataString(encoded), encoded.Replace(",", "%2C"));
            Assert.Equal(encoded, CommonHelper.GetEncodeString("12,34"));
            Assert.Equal(new List<int> { 12, 34 }, CommonHelper.DecodeList(encoded));
            Assert.Equal("12,34", CommonHelper.DecodeString(encoded));
            // Round trip of a single int.
            Assert.Equal(7, CommonHelper.DecodeInt(CommonHelper.GetEncodeString(7)));
            Assert.Equal("", CommonHelper.GetEncodeString(""));
            Assert.Equal("", CommonHelper.DecodeString(""));
        }

        [Fact]
        public void TextIsFormattedForXmlAndTextAreas()
        {
            // All five XML special characters are escaped.
            Assert.Equal("&lt;a href=&quot;x&apos;&quot;&gt;&amp;&lt;/a&gt;", CommonHelper.FormatForXML("<a href=\"x'\">&</a>"));
            // Angle brackets are escaped, \r\n and \n both become <br>, a tab becomes four &nbsp;,
            // and a backslash is doubled.
            Assert.Equal("a&lt;b&gt;<br>c<br>d&nbsp;&nbsp;&nbsp;&nbsp;e\\\\", CommonHelper.FormatTextArea("a<b>\r\nc\nd\te\\"));
            // The reverse also accepts <br/> and unescapes quotes and apostrophes.
            Assert.Equal("a<b>\"'&\n", CommonHelper.UnFormatTextArea("a&lt;b&gt;&quot;&apos;&amp;<br/>"));
            Assert.Equal("a<b>\nc\td\\", CommonHelper.UnFormatTextArea(CommonHelper.FormatTextArea("a<b>\nc\td\\")));
        }

        [Fact]
        public void StringsAndArrays()
        {
            // "..." is appended only when the text is actually cut.
            Assert.Equal("abc...", CommonHelper.InterceptString("abcdef", 3));
            Assert.Equal("abc", CommonHelper.InterceptString("abc", 3));
            Assert.Equal("120", CommonHelper.GetNoneZero("00120"));
            // Only whole elements equal to "a", ignoring case, are removed, so "a1" stays.
            Assert.Equal(new string[] { "a1", "b2" }, CommonHelper.DelArrayString(new string[] { "a1", "b2", "A" }, "a"));
            Assert.Equal("x,y", CommonHelper.GetSplitString("1,x|2,y", '|', 1));
            // Parts are joined with " and "; an empty or null side is skipped.
            Assert.Equal("a and b", CommonHelper.CombineWhere("a", "b"));
            Assert.Equal("b", CommonHelper.CombineWhere("", "b"));
            Assert.Equal("a", CommonHelper.CombineWhere("a", null));
            // ToSBC maps ASCII to full width, with space becoming U+3000. ToDBC reverses this and
            // leaves CJK characters unchanged.
            Assert.Equal("ａ　１！", CommonHelper.ToSBC("a 1!"));
            Assert.Equal("a 1!中", CommonHelper.ToDBC("ａ　１！中"));
        }

        [Fact]
        public void RequestParameters()
        {
            // The body makes this a POST, so pid and name are form values, while id, neg and the
            // others come from the query.
            TestRequest.Start("p.aspx", "id=12&neg=-3&txt=%20hi%20&a=1&c=3", "1.1.1.1", null, "pid=5&name=%20bo%20");
            Assert.Equal(12, CommonHelper.GetInt("id"));
            // A negative value and a non-number both give 0.
            Assert.Equal(0, CommonHelper.GetInt("neg"));
            Assert.Equal(0, CommonHelper.GetInt("txt"));
            Assert.Equal("hi", CommonHelper.GetString("txt"));
            Assert.Equal("", CommonHelper.GetString("none"));
            Assert.Equal(5, CommonHelper.GetPostInt("pid"));
            Assert.Equal("bo", CommonHelper.GetPostString("name"));
            // The check is true only when every comma-separated name is present. UrlPostParmsCheck
            // looks at form values only, so the query name "id" fails it.
            Assert.True(CommonHelper.UrlParmsCheck("id,txt"));
            Assert.False(CommonHelper.UrlParmsCheck("id,none"));
            Assert.True(CommonHelper.UrlPostParmsCheck("pid,name"));
            Assert.False(CommonHelper.UrlPostParmsCheck("id"));
            // The expectations show that the last name present wins: with a=1 and c=3,
            // ("a","b","c") gives "3", and GetDeepIndex gives the 1-based position 3 of c, or 0
            // when no name is present.
            Assert.Equal("1", CommonHelper.GetDeepString("a", "b"));
            Assert.Equal("3", CommonHelper.GetDeepString("a", "b", "c"));
            Assert.Equal(3, CommonHelper.GetDeepIndex("a", "b", "c", "d"));
            Assert.Equal(0, CommonHelper.GetDeepIndex("x"));
            Assert.Equal("1,3", CommonHelper.GetDeepIds("a", "b", "c"));
            Assert.False(CommonHelper.CheckUrlQuerySqlStr());
            TestRequest.Start("p.aspx", "id=1%20or%201=1", "1.1.1.1", null, null);
            // The decoded query "1 or 1=1" is expected to be flagged.
            Assert.True(CommonHelper.CheckUrlQuerySqlStr());

            // Percent escapes are decoded in the given encoding and '+' becomes a space. "c"
            // without '=' and the empty piece after the trailing '&' are both stored as values
            // under the null key.
            System.Collections.Specialized.NameValueCollection values = CommonHelper.FillFromEncodedBytes(Encoding.UTF8.GetBytes("a=1&b=%E4%B8%AD+x%21&c&"), Encoding.UTF8);
            Assert.Equal("1", values["a"]);
            Assert.Equal("中 x!", values["b"]);
            Assert.Equal(new string[] { "c", "" }, values.GetValues(null));
        }

        [Fact]
        public void DatesAndOpeningHours()
        {
            // A past date gets the expired marker and a future date is shown plainly. String input
            // is parsed, and empty input gives "".
            Assert.Equal("2000-01-02<span style='color:red'>*己过期</span>", CommonHelper.GetEffectiveTime(new DateTime(2000, 1, 2)));
            Assert.Equal("2999-12-31", CommonHelper.GetEffectiveTime("2999-12-31 08:00"));
            Assert.Equal("", CommonHelper.GetEffectiveTime(""));
            // -1 means open around the clock. 930 and "1800" are zero-padded into "09:30-18:00",
            // and a one-digit "9" gives "".
            Assert.Equal("24小时营业", CommonHelper.GetEffectiveHour(-1, 0));
            Assert.Equal("09:30-18:00", CommonHelper.GetEffectiveHour(930, "1800"));
            Assert.Equal("", CommonHelper.GetEffectiveHour("9", "1800"));
        }

        [Fact]
        public void JsonAndXmlAnswersAreWritten()
        {
            StringWriter output = StartPage("http://localhost/api.ashx");
            CommonHelper.ReturnJsonMsg("error", "bad");
            CommonHelper.ReturnJsonMsgg("1", "bad");
            CommonHelper.ReturnSuccess("[1]");
            CommonHelper.ReturnSuccesss("{}");
            CommonHelper.ReturnXml("<a/>");
            // Flush pushes the buffered response into the StringWriter, so the test can read it.
            HttpContext.Current.Response.Flush();
            // The answers are written back to back with no separator. ReturnSuccess and
            // ReturnSuccesss insert the result raw, without quotes.
            Assert.Equal("{\"type\":\"error\",\"result\":\"bad\"}{\"code\":\"1\",\"ErrorDesc\":\"bad\"}"
                + "{\"type\":\"success\",\"result\":[1]}{\"code\":\"0\",\"result\":{}}"
                + "<?xml version=\"1.0\" encoding=\"utf-8\" ?><a/>", output.ToString());
        }

        [Fact]
        public void GetHtmlSourceCodeFetchesThePageWithTheParameters()
        {
            // Binding to port 0 picks a free port. It is released at once so that HttpListener can
            // take it, which leaves a brief window where another process could claim it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The server answers exactly one request and echoes its query, which shows the
                // extra parameters were appended.
                Thread server = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] page = Encoding.UTF8.GetBytes("<html>" + context.Request.Url.Query + "</html>");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                });
                server.Start();
                // "b=2" is expected to be joined with '&' onto the existing "?a=1".
                string html = CommonHelper.GetHtmlSourceCode("http://127.0.0.1:" + port + "/p?a=1", "b=2");
                // Join waits until the server has replied before the listener is disposed.
                server.Join();
                Assert.Equal("<html>?a=1&b=2</html>", html);
            }
        }

        [Fact]
        public void ExportNameFollowsTheBrowser()
        {
            // A Firefox agent keeps the raw name, an MSIE agent gets it URL-encoded, and a request
            // with no User-Agent gets "".
            TestRequest.Start("p.aspx", "", "1.1.1.1", new Dictionary<string, string> { { "User-Agent", "Mozilla/5.0 Firefox/120.0" } }, null);
            Assert.Equal("报表 1.xls", CommonHelper.FormatExportName("报表 1.xls"));
            TestRequest.Start("p.aspx", "", "1.1.1.1", new Dictionary<string, string> { { "User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)" } }, null);
            Assert.Equal(HttpUtility.UrlEncode("报表 1.xls"), CommonHelper.FormatExportName("报表 1.xls"));
            StartPage("http://localhost/p.aspx");
            Assert.Equal("", CommonHelper.FormatExportName("a.xls"));
        }

        [Fact]
        public void EditorImagesAndVideos()
        {
            // Each img tag becomes its src wrapped in [g] markers; other attributes are dropped,
            // whether or not the tag is self-closing.
            Assert.Equal("<p>a[g]/up/a.png[g]b[g]/2.png[g]</p>", CommonHelper.FormatSaveUBB("<p>a<img alt=\"x\" src=\"/up/a.png\" />b<img src=\"/2.png\"></p>"));
            Assert.Equal("<img src=\"/up/a.png\" >", CommonHelper.FormatShowUBB("[g]/up/a.png[g]"));
            // An img with a cvideo attribute becomes an EMBED tag whose src is the cvideo value,
            // in either attribute order.
            string embed = CommonHelper.FormatShowUBB("<p><img src=\"v.png\" cvideo=\"http://v/1.swf\"></p>");
            Assert.StartsWith("<p><EMBED class=\"edit_flash\"", embed);
            Assert.Contains("src=\"http://v/1.swf\"", embed);
            Assert.Contains("src=\"http://v/2.swf\"", CommonHelper.FormatShowUBB("<img cvideo=\"http://v/2.swf\" src=\"v.png\">"));
        }

        [Fact]
        public void ErrorMessageNamesUserPageAndException()
        {
            TestRequest.Start("p.aspx", "x=1", "58.60.1.1", null, null);
            // The exception text is cut to 3000 characters. With a null exception, the message
            // ends after the error description.
            string text = CommonHelper.FormatErrorMsg("bob", "failed", new Exception(new string('e', 3100)));
            Assert.StartsWith("操作用户：bob\nIP地址：58.60.1.1\n操作页面：http://", text);
            Assert.Contains("p.aspx?x=1\n错误描述：failed\n异常信息:" + new string('e', 3000) + "\n", text);
            Assert.DoesNotContain(new string('e', 3001), text);
            Assert.EndsWith("错误描述：failed\n", CommonHelper.FormatErrorMsg("bob", "failed", null));
        }

        [Fact]
        public void DistanceBetweenTwoPoints()
        {
            // Exact equality is asserted, so the distance for one degree of latitude must come
            // back already rounded.
            Assert.Equal(111.3195, CommonHelper.DistanceOfTwoPoints(116.0, 39.0, 116.0, 40.0));
            // 1234 metres is 1.23 km, formatted N2 in the current culture, which is why the
            // expectation is formatted the same way.
            Assert.Equal(1.23.ToString("N2"), CommonHelper.GetKmDistance(1234));
        }

        [Fact]
        public void RegionWhere()
        {
            // A code ending in "00" becomes a LIKE on its first four digits; any other code is an
            // exact match, with quotes doubled and an extra condition appended after " and ".
            Assert.Equal(" RegionCode like '4403%'", CommonHelper.GetRegionWhere("440300"));
            Assert.Equal(" RegionCode='440305'", CommonHelper.GetRegionWhere("440305"));
            Assert.Equal(" RegionCode like '4403%'  and A=1 ", CommonHelper.GetRegionWhere("440300", "A=1"));
            Assert.Equal(" RegionCode='44''305' and A=1 ", CommonHelper.GetRegionWhere("44'305", "A=1"));
        }
    }
}
