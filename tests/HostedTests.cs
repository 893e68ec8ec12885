/*
 * Runs the CommonHelper calls that need the ASP.NET cache and web.config inside an AppDomain that
 * ASP.NET hosts. HostedApp copies the test output into a temp application's bin folder, writes a
 * web.config whose ImagePath points at an upload folder, and creates Host in that domain. Tests
 * call Host through a cross-domain proxy, so its methods return only serializable values. xUnit
 * shares one HostedApp across all tests in the class, so cache entries and visit counts carry over
 * between them.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Utils.Tests
{
    /// <summary>
    /// Runs calls inside an AppDomain that ASP.NET hosts, where HttpContext.Cache and web.config work.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// A fresh context per call makes each call count as a separate request for the named page.
        /// </summary>
        private static void StartRequest(string page)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, "", new StringWriter()));
        }

        public object[] Cache()
        {
            StartRequest("cache.aspx");
            // The second add leaves "v1" in place, so AddCache does not overwrite an existing key.
            CommonHelper.AddCache("k", "v1");
            CommonHelper.AddCache("k", "v2");
            object kept = CommonHelper.GetCache("k");
            CommonHelper.RemoveCache("k");
            object removed = CommonHelper.GetCache("k");
            CommonHelper.AddDayCache("d", 5);
            // An entry that expires in the past, and a null value, both read back as null.
            CommonHelper.AddCacheWithTime("old", 1, -1);
            CommonHelper.AddCache("null", null);
            return new object[] { kept, removed, CommonHelper.GetCache("d"), CommonHelper.GetCache("old"), CommonHelper.GetCache("null") };
        }

        public bool[] Visits(string page, int count, int maxNum)
        {
            bool[] results = new bool[count];
            for (int i = 0; i < count; i++)
            {
                StartRequest(page);
                // Successive calls with the same page share one count: with maxNum 2, the first
                // two calls are allowed and the rest refused, while a different page starts its
                // own count.
                results[i] = CommonHelper.IsValidVisit(maxNum);
            }
            return results;
        }

        public string ReplaceImage(string path, string content)
        {
            return CommonHelper.ReplaceImage(path, content);
        }

        public string ImagePath()
        {
            return ImageUtils.ImageHandler.ImagePath;
        }
    }

    public class HostedApp : IDisposable
    {
        /// <summary>
        /// A new GUID keeps every fixture in its own directory.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "utils-host-" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;

        public HostedApp()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "bin"));
            // The hosted domain loads assemblies from bin, so the Utils assembly and this test
            // assembly, which defines Host, must be copied there.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Dir, "bin", Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(Dir, "web.config"), "<configuration><appSettings><add key=\"ImagePath\" value=\""
                + Path.Combine(Dir, "upload") + "\" /></appSettings></configuration>");
            // The Host returned here is a proxy; its method calls run in the hosted domain.
            Host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    public class HostedTests : IClassFixture<HostedApp>
    {
        private readonly HostedApp app;

        public HostedTests(HostedApp app)
        {
            this.app = app;
        }

        [Fact]
        public void CacheKeepsTheFirstValueUntilRemoved()
        {
            object[] results = app.Host.Cache();
            Assert.Equal("v1", results[0]);
            Assert.Null(results[1]);
            Assert.Equal(5, results[2]);
            Assert.Null(results[3]);
            Assert.Null(results[4]);
        }

        [Fact]
        public void FrequentVisitsToOnePageAreRefused()
        {
            Assert.Equal(new bool[] { true, true, false, false }, app.Host.Visits("busy.aspx", 4, 2));
            Assert.Equal(new bool[] { true }, app.Host.Visits("other.aspx", 1, 2));
        }

        [Fact]
        public void ReplaceImageMovesTempImagesIntoTheFolder()
        {
            string upload = Path.Combine(app.Dir, "upload");
            Assert.Equal(upload, app.Host.ImagePath());
            Directory.CreateDirectory(Path.Combine(upload, "tmp"));
            File.WriteAllText(Path.Combine(upload, "tmp", "a.png"), "png");
            File.WriteAllText(Path.Combine(upload, "tmp", "b.png"), "png");

            // Only an image under tmp that is marked iu="1" and exists on disk is moved into the
            // named folder, and its src is rewritten.
            Assert.Equal("<p><img src=\"/upload/news1/a.png\" iu=\"1\"></p>", app.Host.ReplaceImage("news1", "<p><img src=\"/upload/tmp/a.png\" iu=\"1\"></p>"));
            Assert.True(File.Exists(Path.Combine(upload, "news1", "a.png")));
            Assert.False(File.Exists(Path.Combine(upload, "tmp", "a.png")));

            // Each img here misses one condition: no iu mark, a missing file, or a folder other
            // than tmp.
            string untouched = "<img src=\"/upload/tmp/b.png\"><img src=\"/upload/tmp/c.png\" iu=\"1\"><img src=\"/upload/old/b.png\" iu=\"1\">";
            Assert.Equal(untouched, app.Host.ReplaceImage("news2", untouched));
            Assert.True(File.Exists(Path.Combine(upload, "tmp", "b.png")));
        }
    }
}
