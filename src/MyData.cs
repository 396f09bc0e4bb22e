using LitJson;

namespace ZenriVel
{
    /// <summary>
    /// 入参JSON对象
    /// </summary>
    public class MyData
    {
        private JsonData data;

        public void FromJsonStr(string json)
        {
            data = JsonMapper.ToObject(json);
        }

        public bool IsSet(string key)
        {
            return data.ContainsKey(key);
        }

        /// <summary>
        /// 取值,键不存在时为null
        /// </summary>
        public JsonData GetValue(string key)
        {
            return IsSet(key) ? data[key] : null;
        }
    }
}
