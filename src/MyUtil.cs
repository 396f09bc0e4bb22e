using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenriVel
{
    /// <summary>
    /// 公共方法:结果JSON、编码转换、耗时
    /// </summary>
    public static class MyUtil
    {
        /// <summary>
        /// 结果JSON {"code":…,"message":…,"data":…}
        /// </summary>
        public static string SetResultJson(string code, string message, JArray data)
        {
            return SetResultJson(code, message, data.ToString(Formatting.None));
        }

        /// <summary>
        /// 结果JSON, data 为JSON文本,原样放入
        /// </summary>
        public static string SetResultJson(string code, string message, string data)
        {
            return "{\"code\":" + JsonConvert.ToString(code) + ",\"message\":" + JsonConvert.ToString(message) + ",\"data\":" + data + "}";
        }

        /// <summary>
        /// 错误JSON, data 为空数组
        /// </summary>
        public static string GetErrorStr(string code, string message)
        {
            return SetResultJson(code, message, new JArray());
        }

        /// <summary>
        /// \uXXXX 转为字符
        /// </summary>
        public static string UnicodeToGB(string text)
        {
            return Regex.Replace(text, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        /// <summary>
        /// 两个时间相差的毫秒数
        /// </summary>
        public static int DateTimeSpan(DateTime begin, DateTime end)
        {
            return (int)(end - begin).TotalMilliseconds;
        }

        /// <summary>
        /// JSON对象是否有该键
        /// </summary>
        public static bool CheckJsonKey(JObject obj, string key)
        {
            return obj.Property(key) != null;
        }
    }
}
