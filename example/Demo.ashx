<%@ WebHandler Language="C#" Class="Demo" %>
using System.Web;
using Utils;

/// <summary>
/// 显示当前请求的几个 CommonHelper 结果
/// </summary>
public class Demo : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "application/json";
        string ip = CommonHelper.GetString("ip");
        string result = "ClientIP=" + CommonHelper.ClientIP + "; page=" + CommonHelper.GetCurPageUrl()
            + "; ip=" + ip + "; city=" + CommonHelper.GetCityByIP(ip);
        CommonHelper.ReturnJsonMsg("success", HttpUtility.JavaScriptStringEncode(result));
    }

    public bool IsReusable
    {
        get { return false; }
    }
}
