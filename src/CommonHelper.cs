/*
 * Bundles static helpers for an ASP.NET web application: incrementing codes, random numbers and
 * strings, reflection loading, reading and rewriting query strings, HTML/XML escaping, JSON/XML
 * response writing, editor image and video markup, cache wrappers, distance and full/half-width
 * conversion, and a per-IP visit counter. Most request members read HttpContext.Current directly,
 * so they only work while a request is being handled. The URL helpers chain: GetCurPageUrl and
 * GetCurUrl cut the URL to its last path segment and hand it to GetPageUrl, which calls
 * RemoveUrlParm and RemoveUrlParamByArray to drop keys before appending new ones. IsValidVisit
 * shares the ASP.NET cache with the cache wrappers, storing one counter array per page-and-IP key
 * through AddCacheWithTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Reflection;
using Utils;
using System.Security;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

namespace Utils
{
    /// <summary>
    /// 系统公用方法
    /// </summary>
    public class CommonHelper
    {

        /// <summary>
        /// 判断URL是否合法
        /// </summary>
        private static readonly Regex sqlRegex = new Regex(@"or\ |and\ |exec\ |insert\ |select\ |delete\ |update\ |count\(|chr\(|mid\(|master\ |truncate\ |char\(|declare", RegexOptions.IgnoreCase);
        /// <summary>
        /// 图片标签正则
        /// </summary>
        public static readonly Regex imageRegex = new Regex("<img[^>]*src=\"([^\"]*)\"[^>]*iu=\"1\"[^>]*[>/>]", RegexOptions.IgnoreCase);

        /// <summary>
        /// 嵌入视频正则
        /// </summary>
        public static readonly Regex videoRegex = new Regex("<img[^>]*src=\"[^\"]*\"[^>]*cvideo=\"([^\"]*)\"[^>]*[>]", RegexOptions.IgnoreCase);

        /// <summary>
        /// 嵌入视频正则2
        /// </summary>
        public static readonly Regex videoRegex2 = new Regex("<img[^>]*cvideo=\"*([^\"]*)\"*[^>]*src=\"[^\"]*\"[^>]*[>]", RegexOptions.IgnoreCase);
        /// <summary>
        /// 嵌入视频模式
        /// </summary>
        private const string videoStr = "<EMBED class=\"edit_flash\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\" width=\"400\" height=\"350\" src=\"{0}\" allowfullscreen=\"true\" wmode=\"transparent\" play=\"true\" loop=\"false\" menu=\"false\" allowscriptaccess=\"never\" scale=\"noborder\">";

        /// <summary>
        /// Increments the last two characters of str, leaving the rest unchanged.
        /// </summary>
        public static string GenerateCode(string str)
        {
            return GenerateCode(str, 2);
        }
        /// <summary>
        /// 依据最大编码加1
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GenerateCode(string str, int digit)
        {
            // str must be at least digit characters long, or Substring throws. Example: "A0Z" with
            // digit 2 splits into "A" and "0Z".
            string lStr = str.Substring(0, str.Length - digit);
            string rStr = str.Substring(str.Length - digit);
            return lStr + _GenerateCode(rStr);
        }
        /// <summary>
        /// Increments over the 36-symbol alphabet from the right, carrying past 'Z'. Trace for
        /// "0Z": the last 'Z' becomes '1', then '0' steps to '1' and stops, giving "11", so
        /// GenerateCode("A0Z") returns "A11". "09" gives "0A".
        /// </summary>
        private static string _GenerateCode(string tStr)
        {
            // An empty or all-'Z' tail returns "", so GenerateCode then returns only the prefix
            // and the code gets shorter.
            if (tStr == "" || tStr.Replace("Z", "") == "")
                return "";

            char[] charList = tStr.ToCharArray();
            string str = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            for (int index = charList.Length - 1; index >= 0; index--)
            {
                if (charList[index] == 'Z')
                {
                    // A carried 'Z' in the last position becomes '1', and one in any earlier
                    // position becomes '0'.
                    if (index == charList.Length - 1)
                        charList[index] = '1';
                    else
                        charList[index] = '0';
                }
                else
                {
                    // 'Z' never reaches here, so idx + 1 stays inside the alphabet. A character
                    // not in the alphabet (for example lowercase) gives -1 and becomes '0'.
                    int idx = str.IndexOf(charList[index]);
                    charList[index] = str[idx + 1];
                    break;
                }
            }
            return new string(charList);
        }

        /// <summary>
        /// Takes the last eight digits of the current tick count and appends an unpadded random
        /// number from 0 to 344. The result is 9 to 11 characters long.
        /// </summary>
        public static string GenerateImageFolder()
        {
            string code = DateTime.Now.Ticks.ToString();
            Random r = new Random();
            return code.Substring(code.Length - 8) + r.Next(0, 345);
        }


        /// <summary>
        /// Reads four bytes from the cryptographic generator into a signed int, which can be
        /// negative. It is used only to seed Random in GenerateNumber.
        /// </summary>
        private static int GetRandomSeed()
        {
            byte[] bytes = new byte[4];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// The first digit is drawn from 2 to 9, so the number never starts with 0. Each remaining
        /// digit is 0 to 9. Any len of 1 or less still returns a single digit.
        /// </summary>
        public static string GenerateNumber(int len)
        {
            IList<string> numList = new List<string>();
            Random random = new Random(GetRandomSeed());
            numList.Add(random.Next(2, 10).ToString());
            for (int i = 0; i < len - 1; i++)
            {
                numList.Add(random.Next(10).ToString());
            }
            return string.Join("", numList.ToArray());
        }
        #region 生成随机字符串

        /// <summary>
        /// 生成随机字符串
        /// </summary>
        /// <param name="length">目标字符串的长度</param>
        /// <param name="useNum">是否包含数字，1=包含，默认为包含</param>
        /// <param name="useLow">是否包含小写字母，1=包含，默认为包含</param>
        /// <param name="useUpp">是否包含大写字母，1=包含，默认为包含</param>
        /// <param name="useSpe">是否包含特殊字符，1=包含，默认为不包含</param>
        /// <param name="custom">要包含的自定义字符，直接输入要包含的字符列表</param>
        /// <returns>指定长度的随机字符串</returns>
        public static string GetRnd(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
        {
            // Builds a pool from the selected sets plus custom, then picks each character as a
            // random uint modulo the pool size. custom must not be null. An empty pool makes the
            // modulo divide by zero. Repeated characters in custom are picked more often. Example:
            // digits only gives a pool of 10, and 4294967295 % 10 = 5 picks '5'.
            byte[] b = new byte[4];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            StringBuilder sb = new StringBuilder();
            StringBuilder str = new StringBuilder();//要产生的字符串
            if (useNum == true) { sb.Append("0123456789"); }
            if (useLow == true) { sb.Append("abcdefghijklmnopqrstuvwxyz"); }
            if (useUpp == true) { sb.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ"); }
            if (useSpe == true) { sb.Append("!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~"); }
            if (custom.Length > 0) { sb.Append(custom); }
            int iRandNum = sb.Length;
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(b);
                str.Append(sb[(int)(BitConverter.ToUInt32(b, 0) % (uint)iRandNum)]);
            }
            return str.ToString();
        }
        /// <summary>
        /// 一个随机的高强度密码
        /// </summary>
        /// <returns></returns>
        public static string GetRndPassWord()
        {
            // Uses a pool of 10 digits, 26 lowercase, 26 uppercase, '@' and '#', which is 64
            // characters. Because 2^32 divides evenly by 64, each of the 8 characters is uniform
            // over the pool.
            return GetRnd(8, true, true, true, false, "@#");
        }
        #endregion


        #region 映射



        /// <summary>
        /// 反射获得对象
        /// </summary>
        /// <param name="assemblyPath">类文件所在的命名空间</param>
        /// <param name="className">类名</param>
        /// <returns>类对象</returns>
        public static object GetReflectionObject(string assemblyPath, string className)
        {
            // An empty className returns null before any load. assemblyPath is used both as the
            // assembly name to load and as the namespace prefix of the type. CreateInstance
            // returns null when the type is not found, and Assembly.Load throws when the assembly
            // cannot be found.
            if (string.IsNullOrEmpty(className))
                return null;                    
            string fullName = assemblyPath + "." + className;
            return Assembly.Load(assemblyPath).CreateInstance(fullName);
        }

        /// <summary>
        /// 反射获得Biz对象
        /// </summary>
        /// <param name="className">类名</param>
        /// <returns>类对象</returns>
        public static object GetReflectionObject(string className)
        {
            // Resolves the class from the assembly and namespace held in bizAssemblyPath.
            return GetReflectionObject(bizAssemblyPath, className);
        }

        private static readonly string bizAssemblyPath = "TP.BizCom";
        #endregion




        #region URL请求
        /// <summary>
        /// 设置立即过期
        /// </summary>
        public static void PageExpires()
        {
            // Dates expiry a day in the past and disables caching. It has to run before the
            // response headers are sent.
            HttpContext.Current.Response.ExpiresAbsolute = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.Expires = 0;
            HttpContext.Current.Response.CacheControl = "no-cache";
        }
        /// <summary>
        /// 获取文件所在文件夹的相对路劲
        /// </summary>
        /// <returns></returns>
        public static string GetPrePath()
        {
            // Returns one "../" per directory level of the current path, so links can climb back
            // to the site root. Trace: "/a/b/page.aspx" splits into 4 parts, giving len 3, and
            // joining 3 nulls with "../" gives "../../". "/page.aspx" gives "".
            string CurrentUrl;
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.RawUrl))
            {
                CurrentUrl = HttpContext.Current.Request.RawUrl;
                // Drops the query first, so slashes inside parameter values are not counted as
                // levels.
                if (CurrentUrl.IndexOf("?") != -1)
                {
                    CurrentUrl = CurrentUrl.Substring(0, CurrentUrl.IndexOf("?"));
                }
            }
            else
                CurrentUrl = HttpContext.Current.Request.Url.AbsolutePath;
            string[] s = CurrentUrl.Split('/');
            int len = s.Length - 1;
            if (len < 1)
                return "";
            else
            {
                string[] strArr = new string[len];
                return string.Join("../", strArr);
            }
        }
        /// <summary>
        /// 获取文件所在文件夹的相对路劲
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentPrePath()
        {
            // Same level count as GetPrePath, but always reads Url.AbsolutePath instead of
            // preferring RawUrl.
            string CurrentUrl = HttpContext.Current.Request.Url.AbsolutePath;
            string[] s = CurrentUrl.Split('/');
            int len = s.Length - 1;
            if (len < 1)
                return "";
            else
            {
                string[] strArr = new string[len];
                return string.Join("../", strArr);
            }
        }
        /// <summary>
        /// 获取powerPhp的URl头
        /// </summary>
        /// <returns></returns>
        public static string GetHttpHead()
        {
            // The scheme is always "http". Authority includes the port when the port is not the
            // default one.
            string authority = HttpContext.Current.Request.Url.Authority;
            return "http://" + authority + "/";
        }
        /// <summary>
        /// 获取当前页面的不带参数的URl
        /// </summary>
        /// <returns></returns>
        public static string GetCurPageUrl()
        {
            // An empty parms makes GetPageUrl return the page segment unchanged.
            return GetCurPageUrl("");
        }
        /// <summary>
        /// 获取当前页面的带参数的URl
        /// </summary>
        /// <returns></returns>
        public static string GetCurPageUrl(string parms)
        {
            // Keeps only the text after the last '/', for example "/a/list.aspx?p=2" becomes
            // "list.aspx?p=2".
            string CurrentUrl = HttpContext.Current.Request.Url.PathAndQuery;
            string url = CurrentUrl.Substring(CurrentUrl.LastIndexOf("/") + 1);
            return GetPageUrl(url, parms);
        }
        /// <summary>
        /// 获取当前页面的带参数的URl
        /// </summary>
        /// <returns></returns>
        public static string GetCurUrl(string parms)
        {
            // Prefers RawUrl, falling back to the parsed path and query only when RawUrl is empty.
            string CurrentUrl;
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.RawUrl))
                CurrentUrl = HttpContext.Current.Request.RawUrl;
            else
                CurrentUrl = HttpContext.Current.Request.Url.PathAndQuery;

            string url = CurrentUrl.Substring(CurrentUrl.LastIndexOf("/") + 1);
            return GetPageUrl(url, parms);
        }
        /// <summary>
        /// 获取带参数的URL路径
        /// </summary>
        /// <param name="url">URL路径</param>
        /// <param name="parms">URL参数</param>
        public static string GetPageUrl(string url, string parms)
        {
            // Replaces existing keys instead of adding duplicates. Trace: "list.aspx?p=2&t=1" with
            // "p=3" has p removed, giving "list.aspx?t=1", which then becomes "list.aspx?t=1&p=3".
            // RemoveUrlParamByArray also drops anything before the last '/' of url.
            if (parms == "")
                return url;
            string newUrl = RemoveUrlParm(url, parms);
            if (newUrl.IndexOf("?") == -1)
                return newUrl + "?" + parms;
            else
                return newUrl + "&" + parms;
        }
        /// <summary>
        /// 获取当前页面的绝对路径，带参数
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUrl()
        {
            // The whole URL is URL-encoded, so it can be carried as a single query value. RawUrl
            // is relative to the host, while the fallback Url.ToString() is absolute.
            string CurrentUrl;
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.RawUrl))
                CurrentUrl = HttpContext.Current.Request.RawUrl;
            else
                CurrentUrl = HttpContext.Current.Request.Url.ToString();
            return HttpUtility.UrlEncode(CurrentUrl);
        }
        /// <summary>
        /// 获取url同时删除指定参数
        /// </summary>
        /// <param name="parms">删除的参数数组</param>
        public static string GetCurPageUrlRemoveParm(params string[] parms)
        {
            // GetCurUrl("") returns the current page segment with its query unchanged, and the
            // named keys are then stripped from it.
            return RemoveUrlParamByArray(GetCurUrl(""), parms);
        }

        /// <summary>
        /// 从URL中移除指定参数
        /// </summary>
        /// <param name="url">url连接</param>
        /// <param name="parms">要删除的参数数组</param>
        public static string RemoveUrlParm(string url, string parms)
        {
            // Turns "a=1&b=2" into the key list ["a","b"]. A pair without '=' is used whole as a
            // key.
            string[] pArr = parms.Split('&');
            string[] arr = new string[pArr.Length];
            for (int i = 0; i < pArr.Length; i++)
            {
                arr[i] = pArr[i].Split('=')[0];
            }
            return RemoveUrlParamByArray(url, arr);
        }

        /// <summary>
        /// 从URL中移除指定参数数组
        /// </summary>
        /// <param name="url">url连接</param>
        /// <param name="parms">要删除的参数数组</param>
        public static string RemoveUrlParamByArray(string url, string[] parms)
        {
            // Only the last path segment is kept, so the result is always relative to the current
            // folder.
            url = url.Substring(url.LastIndexOf("/") + 1);
            // Only the text between the first and second '?' is treated as the query. Anything
            // after a second '?' is dropped.
            string[] baseArr = url.Split('?');
            if (baseArr.Length == 1)
                return url;
            string[] queryArr = baseArr[1].Split('&');
            IList<string> newList = new List<string>();
            for (int i = 0; i < queryArr.Length; i++)
            {
                bool flag = false;
                for (int t = 0; t < parms.Length; t++)
                {
                    // A key matches only when the pair starts with "key=" in any case. Key "p"
                    // removes "P=1" but leaves "page=1", and a bare "p" with no '=' is kept.
                    if (queryArr[i].StartsWith(parms[t] + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    newList.Add(queryArr[i]);
                }
            }
            // When every pair is removed, the '?' is dropped too.
            if (newList.Count > 0)
                return baseArr[0] + "?" + string.Join("&", newList.ToArray());
            else
                return baseArr[0];
        }
        #endregion

        #region IP

        /// <summary>
        /// 获取访问客户端IP
        /// </summary>
        public static string ClientIP
        {
            // When a Via header is present, uses the first entry of X-Forwarded-For. If that
            // header is absent, Split on null throws and the catch returns "". The IPv6 loopback
            // "::1" is also returned as "".
            get
            {
                string result;
                try
                {
                    HttpRequest Request = HttpContext.Current.Request;
                    if (Request.ServerVariables["HTTP_VIA"] != null)
                    {
                        result = Request.ServerVariables["HTTP_X_FORWARDED_FOR"].Split(',')[0].Trim();
                    }
                    else
                    {
                        result = Request.UserHostAddress;
                    }
                }
                catch (Exception)
                {
                    return "";
                }
                if (result == "::1")
                    return "";
                return result;
            }
        }


        public static string GetCityByIP()
        {
            // Looks up the city for the current client address.
            return GetCityByIP(ClientIP);
        }

        public static string GetCityByIP(string ip)
        {
            // city must not be null, because Length is read on it next.
            string city = IPLocation.IPLocateCity(ip);
            if (city.Length > 0)
            {
                // Keeps the text after the first "省". When that character is absent, IndexOf
                // returns -1, the cut starts at 0 and the whole string is kept.
                city = city.Substring(city.IndexOf("省") + 1);
            }
            return city;
        }
        #endregion

        #region 访问权限

        public static string GetLoginTicket(string usercode, string ip)
        {
            // Concatenates user code and IP with no separator and passes the result to
            // SecurityHelper.EncryptMD5. The same user from the same IP always gets the same
            // ticket.
            return SecurityHelper.EncryptMD5(usercode + ip);
        }

        /// <summary>
        /// 获取来源页面的URL
        /// </summary>
        /// <returns></returns>
        public static string GetUrlReferrer()
        {
            // Returns the absolute referrer URL, or "" when the request has no referrer.
            if (HttpContext.Current.Request.UrlReferrer != null)
                return HttpContext.Current.Request.UrlReferrer.AbsoluteUri;
            return "";
        }




        #endregion


        #region 格式化内容

        /// <summary>
        /// 格式化字符串为XML输入
        /// </summary>
        public static string FormatForXML(object input)
        {
            // '&' is escaped first so the entities added by the later steps are not escaped again.
            // A null input throws at ToString.
            string temp = input.ToString();
            temp = temp.Replace("&", "&amp;");
            temp = temp.Replace("\"", "&quot;");
            temp = temp.Replace("'", "&apos;");
            temp = temp.Replace("<", "&lt;");
            temp = temp.Replace(">", "&gt;");
            return temp;
        }

        /// <summary>
        /// 格式化HTML
        /// </summary>
        public static string FormatTextArea(string input)
        {
            // '&' goes first for the same reason as in FormatForXML. "\r\n" is replaced before
            // "\n", so a CRLF becomes one <br>, not two. Each tab becomes four &nbsp;.
            input = input.Replace("&", "&amp;");
            input = input.Replace("\"", "&quot;");
            input = input.Replace("'", "&apos;");
            input = input.Replace("<", "&lt;");
            input = input.Replace(">", "&gt;");
            input = input.Replace("\\", "\\\\");
            input = input.Replace("\r\n", "<br>");
            input = input.Replace("\n", "<br>");
            input = input.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            input = input.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            return input;
        }

        /// <summary>
        /// 反格式化
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string UnFormatTextArea(string input)
        {
            // Reverses FormatTextArea. "&amp;" is restored last, so "&amp;lt;" becomes "&lt;"
            // instead of "<". "<br/>" and "<br>" both become "\n", so CRLF line ends come back as
            // bare "\n".
            input = input.Replace("<br/>", "\n");
            input = input.Replace("<br>", "\n");
            input = input.Replace("\\\\", "\\");
            input = input.Replace("&nbsp;&nbsp;&nbsp;&nbsp;", "\t");
            input = input.Replace("&quot;", "\"");
            input = input.Replace("&apos;", "'");
            input = input.Replace("&lt;", "<");
            input = input.Replace("&gt;", ">");
            input = input.Replace("&amp;", "&");

            return input;
        }

        /// <summary>
        /// 解码列表为整数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static IList<int> DecodeList(string str)
        {
            // Decodes each comma-separated piece with SecurityHelper.UrlDecoding before converting
            // it. A piece that does not decode to an integer makes Convert.ToInt32 throw.
            string[] arr = str.Split(',');
            return arr.Select(t => Convert.ToInt32(SecurityHelper.UrlDecoding(t))).ToList();
        }
        /// <summary>
        /// 解码列表为字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DecodeString(string str)
        {
            // Pairs with GetEncodeString. Pieces are decoded one by one and rejoined with commas,
            // and an empty input returns "" without decoding.
            if (str == "")
                return "";
            string[] arr = str.Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = SecurityHelper.UrlDecoding(arr[i]);
            }
            return string.Join(",", arr);
        }
        /// <summary>
        /// 解码INT
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int DecodeInt(string str)
        {
            // Single-value form of DecodeList. A value that is not an integer throws.
            return Convert.ToInt32(SecurityHelper.UrlDecoding(str));
        }
        /// <summary>
        /// 对列表进行编码
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetEncodeString(object obj)
        {
            // Works on obj.ToString(), so an int or a string like "1,2,3" are both accepted. Each
            // part is encoded separately, so the commas stay as separators that DecodeString and
            // DecodeList split on.
            string str = obj.ToString();
            if (str == "")
                return "";
            string[] arr = str.Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = SecurityHelper.UrlEncoding(arr[i]);
            }
            return string.Join(",", arr);
        }
        #endregion

        #region 字符串
        /// <summary>
        /// Keeps the first l characters and adds "...", for example ("abcdef", 3) gives "abc...".
        /// Strings of length l or less are returned unchanged.
        /// </summary>
        public static string InterceptString(string str, int l)
        {
            if (str == "")
                return "";
            if (str.Length > l)
                return str.Substring(0, l) + "...";
            else
                return str;
        }
        #endregion

        #region 数组
        /// <summary>
        /// 删除集合中为k的项
        /// </summary>
        /// <param name="list">列表</param>
        /// <param name="key">删除项</param>
        public static string[] DelArrayString(string[] list, string key)
        {
            // Wraps both the item and the key in commas, so an item is dropped when it contains
            // the key as a whole comma-separated entry, ignoring case. Example: key "2" drops
            // "1,2" (",1,2," contains ",2,") but keeps "12".
            List<string> res = new List<string>();
            foreach (string d in list)
            {
                if (("," + d + ",").IndexOf("," + key + ",", StringComparison.OrdinalIgnoreCase) == -1)
                    res.Add(d);
            }
            return res.ToArray();
        }
        #endregion

        #region 获取安全的传参
        /// <summary>
        /// 检查URL是否合法
        /// </summary>
        /// <returns></returns>
        public static bool CheckUrlQuerySqlStr()
        {
            // Only "%20" is turned back into a space before matching, so the space-terminated
            // patterns also catch encoded spaces. It returns true when a pattern is found.
            string url = HttpContext.Current.Request.Url.PathAndQuery.Replace("%20", " ");
            if (sqlRegex.IsMatch(url))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 基于URL的参数完整性验证，参数空的话返回假
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static bool UrlParmsCheck(string parms)
        {
            // Takes a comma-separated list of query keys and returns false at the first one that
            // is missing or empty.
            string[] p = parms.Split(',');
            for (int i = 0; i < p.Length; i++)
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[p[i]]))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 检查POST请求参数
        /// </summary>
        /// <param name="parms"></param>
        public static bool UrlPostParmsCheck(string parms)
        {
            // Same check as UrlParmsCheck, applied to posted form fields.
            string[] p = parms.Split(',');
            for (int i = 0; i < p.Length; i++)
            {
                if (string.IsNullOrEmpty(HttpContext.Current.Request.Form[p[i]]))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 获取整数型的Query参数
        /// </summary>
        /// <param name="param"></param>
        public static int GetInt(string param)
        {
            // TryParse leaves 0 on failure and negatives are clamped, so 0 stands for missing,
            // invalid, zero or negative.
            int value;
            Int32.TryParse(HttpContext.Current.Request.QueryString[param], out value);
            if (value <= 0)
                value = 0;
            return value;
        }

        /// <summary>
        /// 获取整数型的Post参数
        /// </summary>
        /// <param name="param"></param>
        public static int GetPostInt(string param)
        {
            // Same rules as GetInt for a posted form field.
            int value;
            Int32.TryParse(HttpContext.Current.Request.Form[param], out value);
            if (value <= 0)
                value = 0;
            return value;
        }


        /// <summary>
        /// 获取项名为param的字符型参数
        /// </summary>
        /// <param name="param"></param>
        public static string GetString(string param)
        {
            // The value is trimmed, so a value of only spaces comes back as "".
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[param]))
            {
                return HttpContext.Current.Request.QueryString[param].Trim();
            }
            return "";
        }
        /// <summary>
        /// 获取项名为param的Post字符型参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string GetPostString(string param)
        {
            // Same as GetString for posted form fields.
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form[param]))
                return HttpContext.Current.Request.Form[param].Trim();
            return "";
        }
        /// <summary>
        /// 解码QueryString
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static System.Collections.Specialized.NameValueCollection
            FillFromEncodedBytes(byte[] bytes, System.Text.Encoding encoding)
        {
            // Parses raw "k=v&k2=v2" bytes, URL-decoding each key and value with the given
            // encoding. Trace for "a=1&b&c=2=3": (a,1), then (null,b), then (c,"2=3").
            System.Collections.Specialized.NameValueCollection result =
                new System.Collections.Specialized.NameValueCollection();
            // A null byte array yields an empty collection.
            int l = (bytes != null) ? bytes.Length : 0;
            int i = 0;
            while (i < l)
            {
                int start = i;
                int end = -1;
                while (i < l)
                {
                    byte b = bytes[i];
                    if (b == '=')
                    {
                        // Only the first '=' splits a pair. Later '=' bytes stay in the value.
                        if (end < 0)
                        {
                            end = i;
                        }
                    }
                    else if (b == '&')
                    {
                        // The scan stops on the '&' itself, and the i++ at the end of the outer
                        // loop steps past it.
                        break;
                    }
                    i++;
                }
                string key, value;
                if (end >= 0)
                {
                    // Mono's UrlDecode(bytes, offset, count, e) leaves escapes past index count undecoded
                    key = encoding.GetString(HttpUtility.UrlDecodeToBytes(bytes, start, end - start));
                    // (i - end) - 1 leaves out the '=' byte at end. For "c=2=3" it decodes the
                    // three bytes "2=3".
                    value = encoding.GetString(HttpUtility.UrlDecodeToBytes(bytes, end + 1, (i - end) - 1));
                }
                else
                {
                    // A pair with no '=' is stored under a null key with the whole text as its
                    // value. A leading '&' therefore adds (null, "").
                    key = null;
                    value = encoding.GetString(HttpUtility.UrlDecodeToBytes(bytes, start, i - start));
                }
                result.Add(key, value);
                // A trailing '&' adds one more empty entry under a null key, so "a=1&" yields
                // (a,1) and (null,"").
                if (i == l - 1 && bytes[i] == '&')
                {
                    result.Add(null, string.Empty);
                }
                i++;
            }
            return result;
        }

        /// <summary>
        /// 获取最深层的参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string GetDeepString(params string[] parms)
        {
            // Searches from the last name backwards and returns the first non-empty value,
            // untrimmed. With names ("p","c","d") and only p and c set, it returns c's value.
            if (parms.Length < 1)
                return "";
            for (int i = parms.Length - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[parms[i]]))
                    return HttpContext.Current.Request.QueryString[parms[i]];
            }
            return "";
        }



        /// <summary>
        /// 获取最深层的参数的下标
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static int GetDeepIndex(params string[] parms)
        {
            // Returns the 1-based position of that name, or 0 if none is set. The same example
            // gives 2.
            int deepIndex = 0;
            for (int i = parms.Length - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[parms[i]]))
                {
                    deepIndex = i + 1;
                    break;
                }
            }
            return deepIndex;
        }
        /// <summary>
        /// 获取所有的id 参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string GetDeepIds(params string[] parms)
        {
            // Walks forward and joins every non-empty value with commas. "p=1&c=5" for ("p","c")
            // gives "1,5".
            string str = string.Empty;
            for (int i = 0; i < parms.Length; i++)
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[parms[i]]))
                {
                    str += HttpContext.Current.Request.QueryString[parms[i]] + ",";
                }
            }
            if (str.Length > 0)
                return str.TrimEnd(',');
            return "";
        }

        #endregion

        #region 数据操作

        /// <summary>
        /// 获得有效期
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        public static string GetEffectiveTime(object start)
        {
            // The comparison includes the time of day. A past date is returned with a red "*己过期"
            // marker. A non-empty value that is not a date makes Convert.ToDateTime throw.
            if (start.ToString() != "")
            {
                if (Convert.ToDateTime(start) < DateTime.Now)
                    return Convert.ToDateTime(start).ToString("yyyy-MM-dd") + "<span style='color:red'>*己过期</span>";
                else
                    return Convert.ToDateTime(start).ToString("yyyy-MM-dd");
            }
            return "";
        }





        /// <summary>
        /// 获得营业时间
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        public static string GetEffectiveHour(object start, object end)
        {
            // "-1" as start means open around the clock. Otherwise the last two characters are the
            // minutes and the rest the hours. Trace: 930 and 2130 give "09:30-21:30".
            string t1 = start.ToString();
            string t2 = end.ToString();

            if (t1 == "-1")
                return "24小时营业";
            else if (t1.Length > 1 && t2.Length > 1)
            {
                // A two-character value gives an empty hour, so "30" formats as ":30".
                string h1 = t1.Substring(0, t1.Length - 2);
                string m1 = t1.Substring(h1.Length);
                string h2 = t2.Substring(0, t2.Length - 2);
                string m2 = t2.Substring(h2.Length);
                return FormatHour(h1, m1) + "-" + FormatHour(h2, m2);
            }
            else
                return "";
        }

        /// <summary>
        /// Pads a one-digit hour with '0'. An empty or longer hour is left as is.
        /// </summary>
        private static string FormatHour(string t1, string t2)
        {
            if (t1.Length == 1)
                t1 = "0" + t1;
            return t1 + ":" + t2;
        }

        /// <summary>
        /// 组合查询
        /// </summary>
        /// <param name="w1"></param>
        /// <param name="w2"></param>
        /// <returns></returns>
        public static string CombineWhere(string w1, string w2)
        {
            // Joins two conditions with " and ". When either is null or empty the other is
            // returned, so two empties return w2 unchanged.
            if (string.IsNullOrEmpty(w1))
                return w2;
            else if (string.IsNullOrEmpty(w2))
                return w1;
            else
                return w1 + " and " + w2;
        }

        /// <summary>
        /// 获取分割字符串
        /// </summary>
        /// <param name="schar">分割字符</param>
        /// <param name="idx">子串项</param>
        public static string GetSplitString(string source, char schar, int idx)
        {
            // Splits source by schar, then keeps field idx of each piece split by commas. Example:
            // ("a,1;b,2", ';', 1) gives "1,2". A piece with too few fields throws
            // IndexOutOfRangeException.
            if (source == "" || schar.ToString() == "")
                return "";
            string[] arr = source.Split(schar);
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = arr[i].Split(',')[idx];
            }
            return string.Join(",", arr);
        }

        #endregion

        #region 输出网页

        /// <summary>
        /// 输出网页
        /// </summary>
        /// <param name="sType">输出Response类型</param>
        /// <param name="sMsg">错误信息</param>
        public static void ReturnJsonMsg(string sType, string sMsg)
        {
            // Writes {"type":"..","result":".."} by string formatting. No JSON escaping is
            // applied, so the values must already be valid inside a JSON string.
            string format = "\"type\":\"{0}\",\"result\":\"{1}\"";
            HttpContext.Current.Response.Write("{" + string.Format(format, sType, sMsg) + "}");
        }
        public static void ReturnJsonMsgg(string sType, string sMsg)
        {
            // Same as ReturnJsonMsg with the keys "code" and "ErrorDesc".
            string format = "\"code\":\"{0}\",\"ErrorDesc\":\"{1}\"";
            HttpContext.Current.Response.Write("{" + string.Format(format, sType, sMsg) + "}");
        }
        /// <summary>
        /// 输出网页
        /// </summary>
        /// <param name="sContent">结果集</param>
        public static void ReturnSuccess(string sContent)
        {
            // sContent is inserted without quotes, so it must already be a JSON value such as an
            // object, array or quoted string.
            string format = "\"type\":\"success\",\"result\":{0}";
            HttpContext.Current.Response.Write("{" + string.Format(format, sContent) + "}");
        }
        /// <summary>
        /// 输出网页
        /// </summary>
        /// <param name="sContent">结果集</param>
        public static void ReturnSuccesss(string sContent)
        {
            // Same as ReturnSuccess with a fixed "code":"0" in place of the type.
            string format = "\"code\":\"0\",\"result\":{0}";
            HttpContext.Current.Response.Write("{" + string.Format(format, sContent) + "}");
        }
        /// <summary>
        /// 输出xml
        /// </summary>
        /// <param name="sContent"></param>
        public static void ReturnXml(string sContent)
        {
            // Only prepends the utf-8 declaration. The response encoding itself is not set here.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.Append(sContent);
            HttpContext.Current.Response.Write(sb.ToString());
        }

        #endregion

        #region 获取HTML代码
        /// <summary>
        /// 获取代码
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string GetHtmlSourceCode(string url, string parms)
        {
            // parms is appended with '?' or '&', so an empty parms leaves a trailing '?' or '&'.
            if (url.IndexOf("?") != -1)
                url = url + "&" + parms;
            else
                url = url + "?" + parms;
            System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            // Timeout is in milliseconds, so 30000 gives 30 seconds. GetResponse throws a
            // WebException on error status codes.
            webRequest.Timeout = 30000;
            System.Net.WebResponse webResponse = webRequest.GetResponse();
            System.IO.Stream responseStream = webResponse.GetResponseStream();
            if (responseStream != null)
            {
                // Decodes with Encoding.Default, the system code page on .NET Framework, not the
                // charset sent in the response.
                System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream, Encoding.Default);
                string content = streamReader.ReadToEnd();
                streamReader.Close();
                responseStream.Close();
                return content;
            }
            else
                return "";
        }
        #endregion

        #region 导出编码处理---格式化文件名
        /// <summary>
        /// 格式化文件名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string FormatExportName(string fileName)
        {
            // A null user agent returns "". An agent containing "FIREFOX" gets the raw name. Every
            // other agent gets a URL-encoded name, in which UrlEncode turns spaces into '+'.
            string name = string.Empty;
            if (HttpContext.Current.Request.UserAgent != null)
            {
                string userAgent = HttpContext.Current.Request.UserAgent.ToUpper();
                if (userAgent.Contains("MS") && userAgent.Contains("IE"))
                {
                    name = HttpUtility.UrlEncode(fileName);//IE浏览器
                }
                else if (userAgent.Contains("FIREFOX"))
                {
                    name = fileName;//火狐浏览器
                }
                else
                {
                    name = HttpUtility.UrlEncode(fileName);//IE浏览器
                }
            }
            return name;
        }

        #endregion

        #region 图片处理

         

        /// <summary>
        /// 统一格式
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string FormatSaveUBB(string content)
        {
            // Turns each img tag into "[g]src[g]", dropping all other attributes. TrimEnd strips
            // trailing slashes from src. Replace changes every identical tag at once, for example
            // <img src="a/b.jpg" /> becomes [g]a/b.jpg[g].
            Regex r = new Regex("<img([^>]*)src=\"(.*?)\"[^>]*[>/>]", RegexOptions.IgnoreCase);
            MatchCollection cs = r.Matches(content);
            foreach (Match m in cs)
            {
                content = content.Replace(m.Groups[0].ToString(), "[g]" + m.Groups[2].ToString().TrimEnd('/') + "[g]");
            }
            return content;
        }
        /// <summary>
        /// 编辑器显示图片
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string FormatShowUBB(string content)
        {
            // Reverses FormatSaveUBB. The class [^([)] excludes '(', '[' and ')', so a [g] pair
            // whose URL holds any of them is left as text.
            Regex r = new Regex(@"\[g\]([^([)]*)\[g\]", RegexOptions.IgnoreCase);
            MatchCollection cs = r.Matches(content);
            foreach (Match m in cs)
            {
                content = content.Replace(m.Groups[0].ToString(), "<img src=\"" + m.Groups[1] + "\" >");
            }
            // Runs after the [g] conversion, and only img tags that carry a cvideo attribute
            // match. Each one is replaced by videoStr with the cvideo value as its src.
            MatchCollection cs2 = videoRegex.Matches(content);
            foreach (Match m in cs2)
            {
                content =
                    content.Replace(m.Groups[0].ToString(),
                                    string.Format(videoStr, m.Groups[1]));
            }

            MatchCollection cs3 = videoRegex2.Matches(content);
            foreach (Match m in cs3)
            {
                content =
                    content.Replace(m.Groups[0].ToString(),
                                    string.Format(videoStr, m.Groups[1]));
            }

            return content;
        }


        /// <summary>
        //替换固定路径
        /// </summary>
        public static string ReplaceImage(string path, string content)
        {
            // Creates the target folder under ImageHandler.ImagePath when needed. Only images
            // marked iu="1" whose src contains "tmp/" are processed.
            string LocalPath = Path.Combine(Utils.ImageUtils.ImageHandler.ImagePath, path);
            if (!Directory.Exists(LocalPath))
                Directory.CreateDirectory(LocalPath);
            MatchCollection cs = imageRegex.Matches(content);
            foreach (Match m in cs)
            {
                string str = m.Groups[1].ToString();
                if (str.IndexOf("tmp/") == -1)
                    continue;
                // Cuts from the first "tmp/". Trace: src "/upload/tmp/x.jpg" with path "news/1"
                // gives tmp "tmp/x.jpg" and newStr "news/1/x.jpg", so the src becomes
                // "/upload/news/1/x.jpg".
                string tmp = str.Substring(str.IndexOf("tmp/"));
                string localFile = Path.Combine(Utils.ImageUtils.ImageHandler.ImagePath, tmp);
                string newStr = path + "/" + Path.GetFileName(localFile);
                string newFile = Path.Combine(Utils.ImageUtils.ImageHandler.ImagePath, newStr);
                // A missing temporary file leaves the src unchanged.
                if (File.Exists(localFile))
                {
                    // File.Copy without overwrite throws if the target name already exists. The
                    // temporary file is deleted only after the copy succeeds.
                    File.Copy(localFile, newFile);
                    File.Delete(localFile);
                    str = str.Replace(tmp, newStr);
                    content = content.Replace(m.Groups[1].ToString(), str);
                }
            }
            return content;
        }

        #endregion

        #region 记录日志内容

        /// <summary>
        /// 格式化错误记录
        /// </summary>
        /// <param name="user">操作用户</param>
        /// <param name="errMsg">错误信息</param>
        /// <param name="exception">异常</param>
        /// <returns></returns>
        public static string FormatErrorMsg(string user, string errMsg, Exception exception)
        {
            // Builds one line each for user, ClientIP, page URL and message. The exception message
            // is cut to 3000 characters, and the method needs HttpContext.Current.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("操作用户：{0}\n", user);
            sb.AppendFormat("IP地址：{0}\n", ClientIP);
            sb.AppendFormat("操作页面：{0}\n", HttpContext.Current.Request.Url);
            sb.AppendFormat("错误描述：{0}\n", errMsg);
            if (exception != null)
            {
                sb.AppendFormat("异常信息:{0}\n", exception.Message.Length > 3000 ? exception.Message.Substring(0, 3000) : exception.Message);

            }
            return sb.ToString();
        }

        #endregion
        /// <summary>
        /// 字符串替换函数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetNoneZero(string str)
        {
            // Strips leading '0' characters: "00120" gives "120". An all-zero string gives "",
            // because i reaches the length and Substring(length) is empty.
            int charArrayLength = str.Length;
            int i = 0;
            for (i = 0; i < charArrayLength; i++)
            {
                if (str[i] != '0')
                {
                    break;
                }
            }
            return str.Substring(i);
        }
        #region 缓存值

        /// <summary>
        /// Absolute expiry of 0.5 hour, which is 30 minutes.
        /// </summary>
        public static void AddCache(string cKey, object cValue)
        {
            AddCacheWithTime(cKey, cValue, 0.5);
        }

        public static void AddCacheWithTime(string cKey, object cValue, double hour)
        {
            // Adds only when the key is absent and the value is not null, so an existing entry is
            // never replaced or extended. TimeSpan.Zero means no sliding expiry.
            if (HttpContext.Current.Cache[cKey] == null && cValue != null)
                HttpContext.Current.Cache.Add(cKey, cValue
                    , null
                    , DateTime.Now.AddHours(hour)
                    , TimeSpan.Zero
                    , System.Web.Caching.CacheItemPriority.Normal
                    , null);
        }

        /// <summary>
        /// Same rules as AddCacheWithTime with a fixed one-day absolute expiry.
        /// </summary>
        public static void AddDayCache(string cKey, object cValue)
        {
            if (HttpContext.Current.Cache[cKey] == null && cValue != null)
                HttpContext.Current.Cache.Add(cKey, cValue
                    , null
                    , DateTime.Now.AddDays(1)
                    , TimeSpan.Zero
                    , System.Web.Caching.CacheItemPriority.Normal
                    , null);
        }


        /// <summary>
        /// Returns null when the key is missing or has expired.
        /// </summary>
        public static object GetCache(string cKey)
        {
            return HttpContext.Current.Cache[cKey];
        }

        /// <summary>
        /// Removes the entry only when it is present.
        /// </summary>
        public static void RemoveCache(string cKey)
        {
            if (HttpContext.Current.Cache[cKey] != null)
                HttpContext.Current.Cache.Remove(cKey);
        }

        #endregion

        #region 距离计算
        /// <summary>
        /// 地球半径(公里)
        /// </summary>
        const double EARTH_RADIUS = 6378.137;

        /// <summary>
        /// Converts degrees to radians: 180 gives π.
        /// </summary>
        private static double Rad(double d)
        {
            return d * Math.PI / 180.0;
        }

        /// <summary>
        /// Great-circle (haversine) distance in kilometres. Longitude comes before latitude in each
        /// pair. Trace: (lng 0, lat 0) to (lng 1, lat 0) gives 2·asin(sin(0.0087266)) ≈ 0.0174533
        /// rad, times 6378.137, which is 111.3195 km.
        /// </summary>
        public static double DistanceOfTwoPoints(double lng1, double lat1, double lng2, double lat2)
        {
            double radLat1 = Rad(lat1);
            double radLat2 = Rad(lat2);
            double a = radLat1 - radLat2;
            double b = Rad(lng1) - Rad(lng2);

            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));
            result = result * EARTH_RADIUS;
            // Keeps four decimals. Math.Round rounds exact midpoints to even.
            result = Math.Round(result * 10000) / 10000;
            return result;
        }

        /// <summary>
        /// 用来处理米到公里的转换，需要保留两位小数
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static object GetKmDistance(object distance)
        {
            // Divides metres by 1000 and formats with "N2", which adds culture group separators.
            // 1234567 gives "1,234.57" under en-US.
            double dist = Convert.ToDouble(distance);
            return (dist / 1000.0).ToString("N2");
        }
        #endregion


        /// <summary>
        /// 获取区域WHERE查询串
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public static string GetRegionWhere(string region)
        {
            // Substring(4) equals "00" only for a six-character code ending in "00". Such a code
            // matches its whole four-character prefix ("110100" gives like '1101%'), while any
            // other code matches exactly. Codes shorter than four characters throw. Single quotes
            // are doubled.
            if (region.Substring(4) == "00")
            {
                return string.Format(" RegionCode like '{0}%'", region.Substring(0, 4).Replace("'", "''"));
            }
            //已经是末尾那一级区域
            else
                return string.Format(" RegionCode='{0}'", region.Replace("'", "''"));
        }


        /// <summary>
        /// 获取区域WHERE查询串
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public static string GetRegionWhere(string region, string where)
        {
            // Same region rule as the one-argument overload, with where appended verbatim after "
            // and ".
            if (region.Substring(4) == "00")
            {
                return string.Format(" RegionCode like '{0}%'  and {1} ", region.Substring(0, 4).Replace("'", "''"), where);
            }
            //已经是末尾那一级区域
            else
                return string.Format(" RegionCode='{0}' and {1} ", region.Replace("'", "''"), where);
        }





        #region 全角半角转换

        /// <summary>
        /// 转全角的函数(SBC case)
        /// </summary>
        /// <param name="input">任意字符串</param>
        /// <returns>全角字符串</returns>
        ///<remarks>
        ///全角空格为12288，半角空格为32
        ///其他字符半角(33-126)与全角(65281-65374)的对应关系是：均相差65248
        ///</remarks>
        public static string ToSBC(string input)
        {
            // A space becomes 12288. Every other character below 127 is shifted up by 65248, for
            // example 'A' (65) becomes 65313.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                    continue;
                }
                if (c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 转半角的函数(DBC case)
        /// </summary>
        /// <param name="input">任意字符串</param>
        /// <returns>半角字符串</returns>
        ///<remarks>
        ///全角空格为12288，半角空格为32
        ///其他字符半角(33-126)与全角(65281-65374)的对应关系是：均相差65248
        ///</remarks>
        public static string ToDBC(string input)
        {
            // Inverse of ToSBC: 12288 becomes a space, and 65281 to 65374 shift down by 65248, so
            // 65313 becomes 'A'.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        #endregion

        /// <summary>
        /// 判断IP是否恶意频繁访问
        /// </summary>
        /// <param name="maxNum"></param>
        /// <returns></returns>
        public static bool IsValidVisit(int maxNum)
        {
            // Counts requests per page path and client address in the cache over a fixed 0.1-hour
            // (six-minute) window. It returns false once the count reaches maxNum.
            HttpContext context = HttpContext.Current;
            string ip = context.Request.UserHostAddress;
            if (context.Request.Browser.Crawler)      //是搜索引擎过滤
            {
                return false;
            }

            
            // '/' becomes '$', and the key is the path followed by the client address.
            string fileName = context.Request.Url.AbsolutePath.Replace("/", "$");
            string visitUrl = fileName + ip;

            int[] vCount = (int[])context.Cache[visitUrl]; //读出同时访问次数计数
            if (vCount == null)
            {
                // The window starts at the first request and is not renewed, because
                // AddCacheWithTime never replaces an existing entry.
                AddCacheWithTime(visitUrl, new int[1], 0.1);    //指定访问时建立相应hash值进行计数
                // Re-reads from the cache, so concurrent first requests end up sharing whichever
                // array was actually stored.
                vCount = (int[])context.Cache[visitUrl];
            }
            // Locks on the cached array, so concurrent requests for the same key update the
            // counter one at a time.
            lock (vCount)
            {
                // With maxNum 3, the first three requests in the window return true and the fourth
                // returns false until the entry expires.
                if (vCount[0] >= maxNum)
                {
                    return false;
                }
                else
                {
                    vCount[0] = vCount[0] + 1;         //计数器, 只改数组, 缓存项的过期时间不变
                    return true;
                }
            }
        }


    }
}
