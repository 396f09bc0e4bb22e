using System;

namespace ZenriVel
{
    /// <summary>
    /// 会员服务异常
    /// </summary>
    public class MyException : Exception
    {
    }
}
