namespace Utils.Net.Video
{
    /// <summary>
    /// 视频信息，由 IVideoSpider.GetInfo 返回
    /// </summary>
    public class VideoInfo
    {
    }
}
