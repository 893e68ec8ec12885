/*
 * Tests the captcha generator against a context that has an in-process session, because the
 * generated code is read back from the session: "CaptchaCode" holds it as drawn and "vCode" in
 * lower case. Also checks the ranges of the random colours and angles, and that a caller can
 * implement IVideoSpider.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using Utils.ImageUtils;
using Utils.Net.Video;
using Xunit;

namespace Utils.Tests
{
    public class ValidateCodeTests
    {
        private static HttpContext StartSession(StringWriter output)
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Captcha.ashx", ""), new HttpResponse(output));
            // Gives the context a new, writable in-process session with a 20-minute timeout, so
            // the generator can store its code.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }

        [Fact]
        public void CaptchaImageAndItsCodeInTheSession()
        {
            HttpContext context = StartSession(new StringWriter());
            byte[] png = new ValidateCode().GetByteImage();
            using (Bitmap image = new Bitmap(new MemoryStream(png)))
            {
                // The default is a 70×21 image with a four-character alphanumeric code.
                Assert.Equal(new Size(70, 21), image.Size);
            }
            string code = (string)context.Session["CaptchaCode"];
            Assert.Matches("^[0-9a-zA-Z]{4}$", code);
            Assert.Equal(code.ToLower(), context.Session["vCode"]);

            // The arguments are the code length, then the width and height.
            png = new ValidateCode(6, 120, 30).GetByteImage();
            using (Bitmap image = new Bitmap(new MemoryStream(png)))
            {
                Assert.Equal(new Size(120, 30), image.Size);
            }
            Assert.Equal(6, ((string)context.Session["CaptchaCode"]).Length);
        }

        [Fact]
        public void CreateImageWritesAPngAnswer()
        {
            HttpContext context = StartSession(new StringWriter());
            // If the response is ended, a ThreadAbortException follows; ResetAbort stops it from
            // being re-thrown at the end of the catch, so the assertion still runs.
            try
            {
                new ValidateCode().CreateImage();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            // The comparison is exact, so the casing "image/Png" matters.
            Assert.Equal("image/Png", context.Response.ContentType);
        }

        [Fact]
        public void RandomColorKeepsBrightnessNear400AndAnglesStayWithin45()
        {
            ValidateCode validateCode = new ValidateCode();
            for (int i = 0; i < 5; i++)
            {
                Color color = validateCode.GetRandomColor();
                // Blue is derived as 400 − R − G, clamped to 0–255.
                Assert.Equal(System.Math.Min(255, System.Math.Max(0, 400 - color.R - color.G)), color.B);
                int angle = validateCode.GetRandomAngle();
                // Angles fall between −45 and 44 inclusive.
                Assert.InRange(angle, -45, 44);
            }
        }

        private class Spider : IVideoSpider
        {
            public VideoInfo GetInfo(string playUrl)
            {
                return new VideoInfo();
            }
        }

        [Fact]
        public void CallersImplementTheVideoSpider()
        {
            IVideoSpider spider = new Spider();
            Assert.NotNull(spider.GetInfo("http://v/1"));
        }
    }
}
