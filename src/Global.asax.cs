using System;
using System.Web;
using log4net;

namespace ZenriVel
{
    /// <summary>
    /// 应用程序入口(Global.asax)
    /// </summary>
    public class Global : HttpApplication
    {
        public static ILog log4 = LogManager.GetLogger(typeof(Global));    // 日志
        public static string webVersion = "1.0.0";                         // 会员服务版本

        protected void Application_Start(object sender, EventArgs e)
        {
            // Reads the log4net section of Web.config.
            log4net.Config.XmlConfigurator.Configure();
            log4.Info("[会员服务]启动,版本:" + webVersion);
        }
    }
}
