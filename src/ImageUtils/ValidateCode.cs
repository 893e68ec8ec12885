/*
 * Builds a captcha image and records its text in the current session. GetRandomCode draws each
 * character from a cryptographic random source and stores the lowercase code as "vCode". The
 * private CreateImage then stores the code as generated under "CaptchaCode". It paints a random
 * background, 10 random lines, each character rotated and colored, and 80 noise pixels, then
 * encodes the result as PNG. The public CreateImage() writes that PNG to the HTTP response and
 * ends it, while GetByteImage returns the bytes instead. Both need a current HTTP context with
 * session state.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Security.Cryptography;

namespace Utils.ImageUtils
{
    /// <summary>
    /// 校验码
    /// </summary>
    public class ValidateCode
    {
        private readonly int _width;
        /// <summary>
        /// 生成校验码的图片宽度，为0时按字符数计算。
        /// </summary>
        private int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// 生成校验码的图片高度。
        /// </summary>
        private int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// 随机字符串长度
        /// </summary>
        private int StrLen
        {
            get { return _strlen; }
        }

        /// <summary>
        /// Field initializers run before constructor bodies, so constructors that assign these
        /// replace the defaults of height 21 and length 4.
        /// </summary>
        private readonly int _height = 21;
        private readonly int _strlen = 4;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ValidateCode()
        { 

        }

        /// <summary>
        /// Keeps height 21 and width 0, so the image width is computed from strLen.
        /// </summary>
        public ValidateCode(int strLen)
        {
            this._strlen = strLen;
        }

        /// <summary>
        /// Keeps the code length at 4.
        /// </summary>
        public ValidateCode(int Width,int Height)
        {
            this._width = Width;
            this._height = Height;
        }

        public ValidateCode(int strLen, int Width, int Height)
        {
            this._strlen = strLen;
            this._width = Width;
            this._height = Height;
        }

        /// <summary>
        /// 返回校验码
        /// </summary>
        /// <returns></returns>
        private string GetRandomCode()
        {
            int number;
            char code;
            string checkCode = String.Empty;

            RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
            byte[] buffer = new byte[4];

            for (int i = 0; i < _strlen; i++)
            {
                random.GetBytes(buffer);
                // Masking with int.MaxValue clears the sign bit, so every modulo below is
                // non-negative.
                number = BitConverter.ToInt32(buffer, 0) & int.MaxValue;

                // An even number gives a digit, an odd multiple of 3 a lowercase letter, any other
                // odd number an uppercase letter. Because 10 and 26 are even, digits come only
                // from 0, 2, 4, 6, 8, and letters only from odd offsets: 9 gives 'j', and 7 gives
                // 'H'.
                if (number % 2 == 0)
                    code = (char)('0' + number % 10);
                else if (number % 3 == 0)
                    code = (char)('a' + number % 26);
                else
                    code = (char)('A' + number % 26);

                checkCode += code.ToString();
            }

            random.Dispose();

            // Needs HttpContext.Current with session state; the case-preserved code is stored
            // separately by CreateImage.
            HttpContext.Current.Session["vCode"] = checkCode.ToLower();

            return checkCode;
        }

        /// <summary>
        /// 返回随机颜色
        /// </summary>
        /// <returns></returns>
        public Color GetRandomColor()
        {
            Random rdm1 = new Random(unchecked((int)DateTime.Now.Ticks));
            Thread.Sleep(rdm1.Next(50));
            // Seeded from the tick count after a sleep of 0 to 49 ms, so the seed differs from
            // rdm1's only if the ticks advanced.
            Random rdm2 = new Random(unchecked((int)DateTime.Now.Ticks));
            int icolor1 = rdm1.Next(256);
            int icolor2 = rdm2.Next(256);
            // Blue brings the channel sum toward 400 where possible. Red 100 and green 50 give
            // blue 250. Red 250 and green 200 (sum 450) give 0. Red 10 and green 20 give 370,
            // which is clamped to 255.
            int icolor3 = (icolor1 + icolor2) > 400 ? 0 : (400 - icolor1 - icolor2);
            icolor3 = icolor3 > 255 ? 255 : icolor3;
            return Color.FromArgb(icolor1, icolor2, icolor3);
        }

        /// <summary>
        /// 返回随机角度
        /// </summary>
        /// <returns></returns>
        public int GetRandomAngle()
        {
            Random rdm = new Random(unchecked((int)DateTime.Now.Ticks));
            Thread.Sleep(rdm.Next(5));
            // The upper bound is exclusive, so angles run from -45 to 44 degrees.
            return rdm.Next(-45, 45);
        }

        /// <summary>
        /// 获取验证码图片
        /// </summary>
        /// <returns></returns>
        public Byte[] GetByteImage()
        {
            Byte[] image = null;
            // Passing false keeps the PNG bytes instead of writing them to the response.
            CreateImage(false,out image);
            return image;
        }


        /// <summary>
        /// 输出图片到web页面
        /// </summary>
        public void CreateImage()
        {
            Byte[] image = null;
            // The bytes are written to the response, so image stays null.
            CreateImage(true, out image);
        }

        /// <summary>
        /// 创建验证图片
        /// </summary>
        /// <param name="show">是否输出到页面,false输出到imgByte</param>
        private void CreateImage(Boolean show, out Byte[] imgByte)
        {
            imgByte = null;

            String code = this.GetRandomCode();

            HttpContext.Current.Session["CaptchaCode"] = code;

            // Font size and spacing scale with height: at the default 21, fontsWidth is about
            // 15.22 and fontsOffset about 2.17.
            float fontsWidth = this.Height / 1.38f;
            float fontsOffset = fontsWidth / 7;
            Font font = new Font("Arial", fontsWidth);

            // With width 0, length 4 and height 21, this gives 4*15 + 2*5 = 70 pixels.
            int imageWidth = this.Width == 0 ? (this.StrLen * (int)fontsWidth) + ((int)fontsOffset * (this.StrLen + 1)) : this.Width;
            int imageHeight = this.Height;
            Bitmap bitmap = new Bitmap(imageWidth, imageHeight);
            // g is used only to clear the background of bitmap, which is then copied into image.
            Graphics g = Graphics.FromImage(bitmap);   
            
            //添加随机颜色
            g.Clear(GetRandomColor());    

            // This default-seeded generator drives line endpoints, character jitter and noise
            // pixels.
            Random random = new Random();

            Bitmap image = new Bitmap(imageWidth, imageHeight);
            Graphics imageGraphics = Graphics.FromImage(image);

            //图片
            imageGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            imageGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            imageGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            imageGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Copies the background-filled bitmap onto image. Everything after this is drawn on
            // image, and image is the one that gets saved.
            imageGraphics.DrawImage(bitmap, new Rectangle(0, 0, imageWidth, imageHeight), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
            imageGraphics.DrawRectangle(new Pen(Color.Transparent, 1), 0, 0, imageWidth - 1, imageHeight - 1);

            GraphicsPath gp = null;

            try
            {
                //画干扰线
                for (int i = 0; i < 10; i++)
                {
                    int index1 = random.Next(image.Width);
                    int index2 = random.Next(image.Width);
                    int index3 = random.Next(image.Height);
                    int index4 = random.Next(image.Height);
                    imageGraphics.DrawLine(new Pen(GetRandomColor()), index1, index3, index2, index4);
                }                

                for (int i = 0; i < this.StrLen; i++)
                {
                    // Substring(i, 1) relies on code having StrLen characters, which holds because
                    // GetRandomCode loops _strlen times.
                    string t = code.Substring(i, 1);
                    Brush newBrush = new SolidBrush(GetRandomColor());
                    // Each character starts at i*(fontsWidth+fontsOffset) plus 0 to 2 pixels of
                    // jitter. At height 21, character i=2 starts at x 34 to 36, with y from 1 to
                    // 3.
                    Point thePos = new Point((int)(i * (fontsWidth + fontsOffset)) + random.Next(3), 1 + random.Next(3));
                    // Each iteration disposes the previous gp; the last one is disposed in the finally block.
                    if (gp != null)
                        gp.Dispose();
                    gp = new GraphicsPath();
                    gp.AddString(t, font.FontFamily, (int)FontStyle.Regular, fontsWidth, thePos, new StringFormat());

                    //旋转字符
                    Matrix matrix = new Matrix();
                    int angle = GetRandomAngle();
                    // Rotation is about a point half a font size right of and below the
                    // character's origin.
                    PointF pointF = new PointF(thePos.X + fontsWidth / 2, thePos.Y + fontsWidth / 2);
                    matrix.RotateAt(angle, pointF);
                    imageGraphics.Transform = matrix;
                    // The 2-pixel white outline is drawn before the fill, so its outer part
                    // remains as a halo around the colored glyph.
                    imageGraphics.DrawPath(new Pen(Color.White, 2), gp);
                    imageGraphics.FillPath(newBrush, gp);
                    // Resetting keeps this rotation from carrying over to the next character and
                    // to the noise pixels.
                    imageGraphics.ResetTransform();
                    newBrush.Dispose();
                    matrix.Dispose();
                }

                //画杂点
                for (int i = 0; i < 80; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);
                    // FromArgb(int) takes alpha from the top byte, and Next() is non-negative, so
                    // noise alpha ranges from 0 to 127; SetPixel stores it without blending.
                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }

                //保存图片数据
                MemoryStream stream = new MemoryStream();

                image.Save(stream, ImageFormat.Png);

                if (show)
                {
                    //输出图片流
                    HttpContext.Current.Response.ClearContent();
                    HttpContext.Current.Response.ContentType = "image/Png";
                    // The PNG bytes are sent as the whole response body, since the content was
                    // cleared above.
                    HttpContext.Current.Response.BinaryWrite(stream.ToArray());

                    if (stream != null)
                        stream.Dispose();

                    // Response.End stops further request processing; the finally block below still
                    // runs and disposes the drawing objects.
                    HttpContext.Current.Response.End();
                }
                else
                {
                    // These are the bytes GetByteImage returns.
                    imgByte = stream.ToArray();
                }


            }
            finally
            {
                // Runs on success or exception, so every graphics object, bitmap, path and font
                // created above is disposed.
                imageGraphics.Dispose();
                image.Dispose();

                bitmap.Dispose();
                g.Dispose();

                if(gp!=null)
                    gp.Dispose();
                font.Dispose();
            }
        }

    }
}
