/*
 * Reads the member-service settings from the web application's appSettings each time an instance
 * is built and exposes them as public fields. The five string settings are copied as they are,
 * while the timeout is parsed with fallback values.
 */
namespace ZenriVel
{
    using System;
    using System.Web.Configuration;

    /// <summary>
    /// YP会员配置
    /// </summary>
    public class Cymedor2oConfig
    {
        public string memberUrl;                            // url
        public string Channel;                              // 渠道ID
        public string Terminal;                             // 终端
        public string OrganizationCode;                     // 组织编码
        public string erpVersion;                           // erp版本
        public int timeOut;                                 // TimeOut

        public Cymedor2oConfig()
        {
            // AppSettings returns null for a missing key, so ToString throws here, which means
            // these five keys must be present.
            memberUrl = WebConfigurationManager.AppSettings["YP_Url"].ToString();
            Channel = WebConfigurationManager.AppSettings["YP_Channel"].ToString();
            Terminal = WebConfigurationManager.AppSettings["YP_Terminal"].ToString();
            OrganizationCode = WebConfigurationManager.AppSettings["YP_OrganizationCode"].ToString();
            erpVersion = WebConfigurationManager.AppSettings["YP_Erp"].ToString();

            string yp_TimeOut = WebConfigurationManager.AppSettings["YP_timeOut"];
            // A missing or empty timeout gives 30, unlike the 60 used for unusable values.
            if (yp_TimeOut == null || yp_TimeOut == "")
            {
                this.timeOut = 30;
            }
            else
            {
                try
                {
                    this.timeOut = int.Parse(yp_TimeOut);
                    // Values outside 10 to 120 become 60, so "5" or "200" yield 60 while "45"
                    // stays 45.
                    if (this.timeOut < 10 || this.timeOut > 120)
                    {
                        this.timeOut = 60;
                    }
                }
                catch (Exception)
                {
                    // Non-numeric or overflowing text such as "abc" ends here and yields 60.
                    this.timeOut = 60;
                }
            }
        }

        public static string PROXY_URL = "127.0.0.1";
    }
}
