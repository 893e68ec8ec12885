/*
 * Declares one method mapping a play URL string to VideoInfo.
 */
using System;

namespace Utils.Net.Video
{
    public interface IVideoSpider
    {
        VideoInfo GetInfo(String playUrl);
    }
}
