using System.Web.Configuration;

namespace ZenriVel
{
    /// <summary>
    /// 会员服务配置
    /// </summary>
    public class MyConfig
    {
        public string connStr;                              // 数据库连接串

        public MyConfig()
        {
            connStr = WebConfigurationManager.ConnectionStrings["obbevan"].ConnectionString;
        }
    }
}
