<%@ WebHandler Language="C#" Class="Captcha" %>
using System.Web;
using System.Web.SessionState;
using Utils.ImageUtils;

/// <summary>
/// 验证码图片，代码存入 Session
/// </summary>
public class Captcha : IHttpHandler, IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        new ValidateCode().CreateImage();
    }

    public bool IsReusable
    {
        get { return false; }
    }
}
