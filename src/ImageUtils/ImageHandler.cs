using System.Configuration;

namespace Utils.ImageUtils
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public class ImageHandler
    {
        /// <summary>
        /// 上传图片的本地文件夹，取自 web.config 的 appSettings 项 ImagePath
        /// </summary>
        public static readonly string ImagePath = ConfigurationManager.AppSettings["ImagePath"];
    }
}
