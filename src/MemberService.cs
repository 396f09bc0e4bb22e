/*
 * Exposes ASMX web methods for member cards, points, stored value, coupons and gift cards. Each
 * method reads a raw JSON request body, checks the fields it needs, and hands the values to
 * WebCardApiObbevan or WebCardApiCymeDor2o, chosen by a case-insensitive "channel" value. The
 * reply is held in one local string per call. It starts as a SYSTEM_ERROR message and is then
 * replaced by one of four things: a -1 message for a missing field or an exception, a -2 message
 * for an unknown channel, or the backend's result. A finally block writes that string as JSON and
 * ends the response, so every method returns void and nothing is serialized by the web service
 * itself. The only shared state the methods touch is the static Global.log4 logger and
 * Global.webVersion.
 */
using System;
using System.Web;
using System.Web.Services;

namespace ZenriVel
{
    /// <summary>
    /// The class holds no fields, and every call creates its own backend object, so nothing carries
    /// over between requests on the same instance. The WebService namespace is a plain label used
    /// in the generated service description. ScriptService lets script clients call the methods as
    /// well as SOAP clients. Every method writes its own body and ends the response, so the
    /// service's normal result envelope never appears.
    /// </summary>
    [WebService(Namespace = "MemberCard")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class MemberService : System.Web.Services.WebService
    {
        /// <summary>
        /// 获取会员服务版本
        /// </summary>
        [WebMethod(Description = "会员服务版本信息")]
        public void GetVersion()
        {
            // Unlike the other methods, the reply starts as an empty string rather than a
            // SYSTEM_ERROR message, because this method reads no request body and has no
            // validation step that could return early.
            string sOut = "";
            try
            {
                Global.log4.Debug("[会员服务版本信息]入口。");
                // The version data is built by string concatenation. With Global.webVersion "2.1"
                // this gives [{"Version":"2.1"}]. A double quote or backslash inside the version
                // value would make the later JObject.Parse throw, and that exception lands in the
                // catch below as a -1 reply.
                string versionText = "[{\"Version\":\"" + Global.webVersion + "\"}]";
                // The braces are added on the next line, after formatting, because literal braces
                // inside a String.Format pattern are read as placeholders. For version "2.1" the
                // text becomes {"code":"0","message":"","data":[{"Version":"2.1"}]}.
                sOut = String.Format("\"code\":\"0\",\"message\":\"\",\"data\":{0}", versionText);
                sOut = "{" + sOut + "}";
                // The parsed object from the previous step becomes the only element of a JArray.
                // That array is passed as the data argument of MyUtil.SetResultJson with code "0"
                // and an empty message, and the text SetResultJson returns is what the client
                // receives.
                Newtonsoft.Json.Linq.JArray dataArray = new Newtonsoft.Json.Linq.JArray();
                Newtonsoft.Json.Linq.JObject tmpObj = Newtonsoft.Json.Linq.JObject.Parse(sOut);
                dataArray.Add(tmpObj);
                sOut = MyUtil.SetResultJson("0", "", dataArray);
                // Line breaks are removed only from the logged copy; the reply written in finally
                // keeps whatever formatting SetResultJson produced.
                Global.log4.Debug("[会员服务版本信息]结果:" + sOut.Replace("\n", "").Replace("\r", ""));
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including a JSON parse error, becomes a -1 reply
                // that carries the exception message.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                // The newline removal and the doubling of percent signs apply only to this log
                // entry. The reply text sent in finally is not changed by these replacements.
                Global.log4.Error("[会员服务版本信息]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // The finally block runs on every path, so the client always receives a body.
                // Response.End ends request processing right after the flush, which is why the
                // method returns void and no other output follows the JSON text.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END GetVersion()

        /// <summary>
        /// 会员资料查询
        /// </summary>
        [WebMethod(Description = "会员资料查询")]
        public void MemberInfoQuery()
        {
            // inPara is the only field whose absence stops the call outright. channel gets a
            // default below, and whether an empty inType is allowed depends on the channel it ends
            // up with.
            string sOut, inSendText, inPara, inType, storeId, channel;
            // The start time is taken before the body is read, so the elapsed-time check in
            // finally covers reading, validation and the backend call.
            DateTime dtBegin = DateTime.Now;
            // This is the default reply. Every early return, the normal path and both catch
            // clauses overwrite it before finally writes it out.
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员资料查询]");
            try
            {
                // The stream is rewound before reading, so the body is read from its first byte
                // even if its position has already moved. The buffer is sized from soap.Length,
                // and that long value is cast to int for Read.
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                // The body is decoded as UTF-8 whatever charset the request declares, and is
                // logged unchanged, line breaks included.
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员资料查询]入参:" + inSendText);

                MyData aData = new MyData();

                // MyData is filled from the JSON text. Each check below requires both IsSet and a
                // non-empty string value, so a key sent with an empty value is treated the same as
                // a missing key.
                aData.FromJsonStr(inSendText);
                //检查inPara是否正确传入
                if (aData.IsSet("inPara") && aData.GetValue("inPara").ToString() != "") //查询参数
                {
                    inPara = aData.GetValue("inPara").ToString();
                }
                else
                {
                    //不存在inPara 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，inPara(查询参数)不允许为空。 ");
                    // Returning inside try still runs the finally block, which writes this -1
                    // reply and ends the response. Every early return in this class relies on
                    // this.
                    return;
                }
                //检查inType是否正确传入
                if (aData.IsSet("inType") && aData.GetValue("inType").ToString() != "") //参数类型
                {
                    inType = aData.GetValue("inType").ToString();
                }
                else
                {
                    // A missing inType becomes an empty string instead of an error here. The
                    // decision waits until channel is known, because only non-obbevan channels
                    // require it.
                    inType = "";
                }
                if (aData.IsSet("storeId") && aData.GetValue("storeId").ToString() != "") //卡分店
                {
                    storeId = aData.GetValue("storeId").ToString();
                }
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    // A missing or empty channel falls back to obbevan, so requests that omit it
                    // are sent to WebCardApiObbevan.
                    channel = "obbevan";
                }
                //不存在inType 错误返回
                if (inType.Equals("") && string.Compare(channel, "obbevan", true) != 0)
                {
                    // This is reached only when inType is empty and channel is anything other than
                    // obbevan in any letter case. {"inPara":"A1","channel":"cymeDor2O"} stops here
                    // with -1, while {"inPara":"A1"} passes because channel defaulted to obbevan.
                    // An unknown channel sent without inType is also rejected here with -1, before
                    // the -2 channel check is reached.
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，inType(参数类型)不允许为空。 ");
                    return;
                }
                
                    // string.Compare with ignoreCase true matches channel names regardless of
                    // letter case, so "OBBEVAN", "obbevan" and "Obbevan" all take this branch. The
                    // obbevan backend receives only inPara; the cymeDor2O backend also receives
                    // inType.
                    if (string.Compare(channel, "obbevan", true) == 0)
                    {
                        WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                        sOut = oWebCardApiObbevan.MemberInfoQuery(inPara);
                    }
                    else if (string.Compare(channel, "cymeDor2O", true) == 0)
                    {
                        WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                        sOut = oWebCardApiCymeDor2o.MemberInfoQuery(inPara, inType);
                    }
                    else
                    {
                        // Any other channel name gets code -2 with the name echoed in the message,
                        // which keeps it apart from the -1 input errors.
                        sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                    }
                // This is logged only on the normal path. Early validation returns skip it and
                // leave no result entry in the log.
                Global.log4.Debug("[会员资料查询]返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }//END try
            catch (MyException ex)
            {
                // MyException and every other exception produce the same reply: code -1 with the
                // exception message. Because the following clause catches all exceptions, this
                // first clause changes only which block runs, not what the client receives.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员资料查询]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员资料查询]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // The elapsed value is computed on every path, including early returns. Exceeding
                // 5000 only adds a warning log entry; the reply is the same either way.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员查询]接口耗时:" + lsWorkeTime.ToString());
                }
                // This is the same closing sequence used by every method here: JSON content type,
                // no-cache, write through MyUtil.UnicodeToGB, flush, then end.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberInfoQuery()

        /// <summary>
        /// 会员积分增加
        /// </summary>
        [WebMethod(Description = "会员积分增加")]
        public void MemberPointAdd()
        {
            // Three fields are required, checked in the order cardNo, channel, integral. The first
            // one that is missing or empty decides the -1 message. All other fields receive fixed
            // defaults.
            string sOut, inSendText, cardNo, storeId, PosId, ReferId, operUser, integral, CardBillNo, useType, CorrectFlag, channel;
            // Start time for the slow-call warning in finally.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员积分增加]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                // Line breaks are removed from the logged request body here, unlike the query
                // methods, which log the body as received.
                Global.log4.Debug("[会员积分增加]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));

                MyData aData = new MyData();

                // As in the query methods, a key whose value converts to an empty string counts as
                // absent.
                aData.FromJsonStr(inSendText);
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //会员卡号
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    //不存在cardNo 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，cardNo(会员卡号)不允许为空。 ");
                    // Here each validation failure is logged before returning. Finally still
                    // writes the same reply to the client.
                    Global.log4.Debug("[会员积分增加]返回结果:" + MyUtil.UnicodeToGB(sOut));
                    return;
                }
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道号
                {
                    // Unlike MemberInfoQuery and MemberStoreQuery, channel has no default in this
                    // method and is mandatory.
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    Global.log4.Debug("[会员积分增加]返回结果:" + MyUtil.UnicodeToGB(sOut));
                    return;
                }

                //检查integral是否正确传入
                if (aData.IsSet("integral") && aData.GetValue("integral").ToString() != "") //积分值
                {
                    // integral is kept as the request's text. No numeric check happens in this
                    // method, so the backend receives the value exactly as sent, including a
                    // negative or non-numeric string.
                    integral = aData.GetValue("integral").ToString();
                }
                else
                {
                    //不存在integral 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，Integral(积分值)不允许为空。 ");
                    Global.log4.Debug("[会员积分增加]返回结果:" + MyUtil.UnicodeToGB(sOut));
                    return;
                }
                if (aData.IsSet("posNo") && aData.GetValue("posNo").ToString() != "") //pos 机号
                {
                    PosId = aData.GetValue("posNo").ToString();
                }
                else
                {
                    // Defaults used when a field is absent or empty: posNo becomes "011", tradeNo
                    // and cardBillNo become empty, storeId becomes "001", correctFlag "0", useType
                    // "21" and operUser "99997". These literals are passed to the backend
                    // unchanged.
                    PosId = "011";
                }
                if (aData.IsSet("tradeNo") && aData.GetValue("tradeNo").ToString() != "") //交易流水号
                {
                    ReferId = aData.GetValue("tradeNo").ToString();
                }
                else
                {
                    ReferId = "";
                }
                if (aData.IsSet("storeId") && aData.GetValue("storeId").ToString() != "") //店面号
                {
                    storeId = aData.GetValue("storeId").ToString();
                }
                else
                {
                    storeId = "001";
                }
                if (aData.IsSet("cardBillNo") && aData.GetValue("cardBillNo").ToString() != "") //POS小票号
                {
                    CardBillNo = aData.GetValue("cardBillNo").ToString();
                }
                else
                {
                    CardBillNo = "";
                }
                if (aData.IsSet("correctFlag") && aData.GetValue("correctFlag").ToString() != "")
                {
                    // correctFlag is forwarded only on the obbevan branch below.
                    CorrectFlag = aData.GetValue("correctFlag").ToString();
                }
                else
                {
                    CorrectFlag = "0";
                }
                if (aData.IsSet("useType") && aData.GetValue("useType").ToString() != "") //storeCost 或销售交易中传0，如果是optCardCost和distoreCost传 1，如果是outbranchCost和indexCardCost 传 2
                {
                    useType = aData.GetValue("useType").ToString();
                }
                else
                {
                    // useType falls back to "21" when absent. Like operUser, CardBillNo and
                    // CorrectFlag, it reaches only the obbevan backend.
                    useType = "21";
                }
                if (aData.IsSet("operUser") && aData.GetValue("operUser").ToString() != "") //操作员编号
                {
                    operUser = aData.GetValue("operUser").ToString();
                }
                else
                {
                    operUser = "99997";
                }
                // Only the obbevan branch receives all nine values. The cymedor2o branch receives
                // cardNo, storeId, PosId, ReferId and integral. For example,
                // {"cardNo":"C9","channel":"CymeDor2O","integral":"50"} calls the cymedor2o
                // backend with storeId "001", PosId "011" and an empty ReferId.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    // Argument order must match the backend signature: cardNo, useType, storeId,
                    // integral, ReferId, operUser, PosId, CardBillNo, CorrectFlag. This is not the
                    // order in which the fields are read above.
                    sOut = oWebCardApiObbevan.MemberPointAdd(cardNo, useType, storeId, integral, ReferId, operUser, PosId, CardBillNo, CorrectFlag);
                }
                else if (string.Compare(channel, "cymedor2o", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberPointAdd(cardNo, storeId, PosId, ReferId, integral);
                }
                else
                {
                    // Any channel outside the two accepted names gets a -2 reply with the name
                    // included.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道["+channel+"]");
                }
                Global.log4.Debug("[会员积分增加]返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            } //END try
            catch (Exception ex)
            {
                // There is only a general catch here. Any exception, including one thrown inside a
                // backend call, becomes a -1 reply with its message.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员积分增加]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Same slow-call warning as the other methods; it only adds a log line.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员积分增加]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing write-and-end sequence as the other methods.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberPointAdd()

        /// <summary>
        /// 会员积分减少
        /// </summary>
        [WebMethod(Description = "会员积分减少")]
        public void MemberPointReduce()
        {
            // Input rules and defaults are the same as in MemberPointAdd: cardNo, channel and
            // integral are required in that order, and the rest take the same fixed defaults.
            // Validation failures here return without a log entry, and the backends'
            // MemberPointReduce methods are called.
            string sOut, inSendText, cardNo, storeId, PosId, ReferId, operUser, integral, CardBillNo, useType, CorrectFlag, channel;
            // Start time for the slow-call check in finally.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员积分减少]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员积分减少]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));

                MyData aData = new MyData();

                // A key with an empty value counts as missing, as in the other MyData-based
                // methods.
                aData.FromJsonStr(inSendText);
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //会员卡号
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    //不存在cardNo 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，cardNo(会员卡号)不允许为空。 ");
                    // Returning inside try still runs finally, so this reply is sent.
                    return;
                }
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                //检查integral是否正确传入
                if (aData.IsSet("integral") && aData.GetValue("integral").ToString() != "") //积分值
                {
                    integral = aData.GetValue("integral").ToString();
                }
                else
                {
                    //不存在integral 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，Integral(积分值)不允许为空。 ");
                    // integral is not checked for being numeric or positive here; the backend
                    // receives the text as sent.
                    return;
                }
                if (aData.IsSet("posNo") && aData.GetValue("posNo").ToString() != "") //pos 机号
                {
                    PosId = aData.GetValue("posNo").ToString();
                }
                else
                {
                    PosId = "011";
                }
                if (aData.IsSet("tradeNo") && aData.GetValue("tradeNo").ToString() != "") //交易流水号
                {
                    ReferId = aData.GetValue("tradeNo").ToString();
                }
                else
                {
                    ReferId = "";
                }
                if (aData.IsSet("storeId") && aData.GetValue("storeId").ToString() != "") //店面号
                {
                    storeId = aData.GetValue("storeId").ToString();
                }
                else
                {
                    storeId = "001";
                }
                if (aData.IsSet("cardBillNo") && aData.GetValue("cardBillNo").ToString() != "") //POS小票号
                {
                    CardBillNo = aData.GetValue("cardBillNo").ToString();
                }
                else
                {
                    CardBillNo = "";
                }
                if (aData.IsSet("correctFlag") && aData.GetValue("correctFlag").ToString() != "")
                {
                    CorrectFlag = aData.GetValue("correctFlag").ToString();
                }
                else
                {
                    CorrectFlag = "0";
                }
                if (aData.IsSet("useType") && aData.GetValue("useType").ToString() != "") //storeCost 或销售交易中传0，如果是optCardCost和distoreCost传 1，如果是outbranchCost和indexCardCost 传 2
                {
                    useType = aData.GetValue("useType").ToString();
                }
                else
                {
                    // The "21" default reaches only the obbevan backend, as in MemberPointAdd.
                    useType = "21";
                }
                if (aData.IsSet("operUser") && aData.GetValue("operUser").ToString() != "") //操作员编号
                {
                    operUser = aData.GetValue("operUser").ToString();
                }
                else
                {
                    operUser = "99997";
                }
                // Channel names are matched case-insensitively. obbevan receives nine values, in
                // the same order as MemberPointAdd; cymedor2o receives cardNo, storeId, PosId,
                // ReferId and integral.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.MemberPointReduce(cardNo, useType, storeId, integral, ReferId, operUser, PosId, CardBillNo, CorrectFlag);
                }
                else if (string.Compare(channel, "cymedor2o", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberPointReduce(cardNo, storeId, PosId, ReferId, integral);
                }
                else
                {
                    // Unknown channel: -2 reply.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[会员积分减少]返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            } //END try
            catch (Exception ex)
            {
                // Any exception becomes a -1 reply with its message.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员积分减少]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Warning log only when the elapsed value exceeds 5000.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员积分减少]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence as every other method.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberPointReduce()

        /// <summary>
        /// 会员储值查询
        /// </summary>
        [WebMethod(Description = "会员储值查询")]
        public void MemberStoreQuery()
        {
            // Follows the same rules as MemberInfoQuery: inPara is required, channel defaults to
            // obbevan, and inType is needed only for other channels. The call goes to the
            // backends' MemberStoreQuery.
            string sOut, inSendText, inPara, inType, storeId, channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值查询]");
            try
            {

                // Rewinds and reads the whole body, as in the other methods.
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员储值查询]入参:" + inSendText);

                MyData aData = new MyData();

                // Empty values count as missing in the checks that follow.
                aData.FromJsonStr(inSendText);
                //检查inPara是否正确传入
                if (aData.IsSet("inPara") && aData.GetValue("inPara").ToString() != "") //查询参数
                {
                    inPara = aData.GetValue("inPara").ToString();
                }
                else
                {
                    //不存在inPara 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，inPara(查询参数)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }
                //检查inType是否正确传入
                if (aData.IsSet("inType") && aData.GetValue("inType").ToString() != "") //参数类型
                {
                    inType = aData.GetValue("inType").ToString();
                }
                else
                {
                    inType = "";
                }
                if (aData.IsSet("storeId") && aData.GetValue("storeId").ToString() != "") //卡分店
                {
                    storeId = aData.GetValue("storeId").ToString();
                }
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    // With no channel sent, the request is routed to obbevan and inType becomes
                    // optional.
                    channel = "obbevan";
                }
                //不存在inType 错误返回
                if (inType.Equals("") && string.Compare(channel, "obbevan", true) != 0)
                {
                    // {"inPara":"13800","channel":"cymedor2o"} carries no inType and is rejected
                    // here with -1. The same body without channel passes, because channel defaults
                    // to obbevan.
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，inType(参数类型)不允许为空。 ");
                    return;
                }

                // Case-insensitive match. obbevan receives inPara only; cymeDor2O receives inPara
                // and inType.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.MemberStoreQuery(inPara);
                }
                else if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberStoreQuery(inPara, inType);
                }
                else
                {
                    // Unknown channel: -2 with the name echoed.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[会员储值查询]返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }//END try
            catch (MyException ex)
            {
                // Both catch clauses give the same -1 reply.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值查询]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值查询]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Adds a warning log entry when the elapsed value exceeds 5000.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值查询]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberStoreQuery()

        /// <summary>
        /// 会员储值退款
        /// </summary>
        [WebMethod(Description = "会员储值退款")]
        public void MemberStoreRefund()
        {
            // This method uses JObject directly instead of MyData, because the itemList node is
            // forwarded as JSON text rather than read field by field.
            string sOut, inSendText,channel;

            // Start time for the slow-call check.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值退款]");

            try
            {
                // The body is read the same way as in the MyData-based methods.
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;
                byte[] postBytes = new byte[soap.Length];
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员储值退款]入参:" + inSendText);
                // JObject.Parse throws on text that is not a JSON object, such as an empty body or
                // a top-level array. The catch turns that into a -1 reply with the parser's
                // message.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // itemList is read before the channel check, so a body without itemList throws at
                // this line and returns -1, even if channel is also missing. For an array or
                // object node, ToString yields indented JSON text, and that text is what the
                // backend receives.
                string itemList = obj["itemList"].ToString();
                // MyUtil.CheckJsonKey decides whether channel counts as present. When it reports
                // false, the call stops with -1.
                if (!MyUtil.CheckJsonKey(obj,"channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                channel = obj["channel"].ToString();


                // Both backends take the same single itemList string; the channel name is matched
                // case-insensitively.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.MemberStoreRefund(itemList);
                }
                else if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberStoreRefund(itemList);
                }
                else
                {
                    // Unknown channel: -2.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                // The backend reply is logged with line breaks removed.
                Global.log4.Debug("[会员储值退款]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }//END try
            catch (MyException ex)
            {
                // MyException and other exceptions give the same -1 reply.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值退款]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值退款]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值退款]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberStoreRefund()

        /// <summary>
        /// 会员卡消费
        /// </summary>
        [WebMethod(Description = "会员储值消费")]
        public void MemberStorePay()
        {
            // Same shape as MemberStoreRefund: parse the body, read itemList, require channel, and
            // forward itemList to the backends' MemberStorePay.
            string sOut, inSendText, channel;
            DateTime dtBegin = DateTime.Now;
            // This default is overwritten on every path before finally.
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值消费]");
            try
            {
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;
                byte[] postBytes = new byte[soap.Length];
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员储值消费]入参:" + inSendText);
                // Parse failures, including an empty body, end in the catch with -1.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // Read before the channel check. A body without itemList raises an exception that
                // the catch turns into -1.
                string itemList = obj["itemList"].ToString();
                if (!MyUtil.CheckJsonKey(obj, "channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                channel = obj["channel"].ToString();


                // Here each branch logs its own result instead of using one shared log line after
                // the branches.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.MemberStorePay(itemList);
                    Global.log4.Debug("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
                }
                else if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberStorePay(itemList);
                    Global.log4.Debug("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
                }                
                else
                {
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                    // The -2 reply is logged without removing line breaks.
                    Global.log4.Debug("[会员储值消费]调用返回结果:" + MyUtil.UnicodeToGB(sOut));
                }
            }//END try
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值消费]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberStorePay()

        /// <summary>
        /// 会员充值
        /// </summary>
        [WebMethod(Description = "会员储值消费")]
        public void MemberStoreRecharge()
        {
            // Reads itemList and channel the same way as MemberStorePay and passes itemList to the
            // backend chosen by channel.
            string sOut, inSendText, channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值消费]");
            try
            {
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;
                byte[] postBytes = new byte[soap.Length];
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员储值充值]入参:" + inSendText);
                // Non-object or empty JSON throws here and becomes -1.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // A missing itemList throws here, before channel is checked.
                string itemList = obj["itemList"].ToString();
                if (!MyUtil.CheckJsonKey(obj, "channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                channel = obj["channel"].ToString();


                // Case-insensitive channel match. Each branch passes itemList unchanged and logs
                // the backend reply with line breaks removed.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.MemberStoreRefund(itemList);
                    Global.log4.Debug("[会员储值充值]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
                }
                else if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.MemberStoreRecharge(itemList);
                    Global.log4.Debug("[会员储值充值]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
                }
                else
                {
                    // Unknown channel: -2 reply.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                    Global.log4.Debug("[会员储零]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
                }
            }//END try
            catch (MyException ex)
            {
                // Both catch clauses give a -1 reply with the exception message.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值充值]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员储值充值]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值充值]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberStoreRecharge()

        /// <summary>
        /// 会员卡记录流水号
        /// </summary>
        [WebMethod(Description = "会员卡记录流水号")]
        public void GetMemberCardBillNo()
        {
            // channel and param are both required, channel first. Only obbevan is supported, so
            // any other channel, including cymeDor2O, gets -2.
            string sOut, inSendText, param,channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员卡记录流水号]");
            try
            {
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;
                byte[] postBytes = new byte[soap.Length];
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员卡记录流水号]入参:" + inSendText);
                MyData aData = new MyData();
                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道编号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }
                //检查param是否正确传入
                if (aData.IsSet("param") && aData.GetValue("param").ToString() != "") //店码+销售日期+POS机号
                {
                    // param is forwarded as one string. This method does not split or check the
                    // parts named in the inline comment.
                    param = aData.GetValue("param").ToString();
                }
                else
                {
                    //不存在param 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，param(店码+销售日期+POS机号)不允许为空。 ");
                    return;
                }

                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    // The obbevan backend method here is MemberCardBillNo, which receives param
                    // only.
                    sOut = oWebCardApiObbevan.MemberCardBillNo(param);
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                // The result is logged without removing line breaks.
                Global.log4.Debug("[会员卡记录流水号]调用返回结果:" + MyUtil.UnicodeToGB(sOut));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员卡记录流水号]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员卡记录流水号]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员卡记录流水号]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END GetMemberCardBillNo()

        /// <summary>
        /// 储值卡当天的消费金额
        /// </summary>
        [WebMethod(Description = "储值卡当天消费金额")]
        public void MemberTodayMagCardCost()
        {
            // Requires channel, then cardNo. Only obbevan is handled; every other channel gets -2.
            string sOut, inSendText, cardNo,channel;
            // Start time for the slow-call check.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[储值卡当天消费金额]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[储值卡当天消费金额]入参:" + inSendText);

                MyData aData = new MyData();

                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道编号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //储值卡号码
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，cardNo(储值卡号码)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }


                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    // The obbevan backend receives the card number alone.
                    sOut = oWebCardApiObbevan.MemberTodayMagCardCost(cardNo);
                }
                else
                {
                    // No success log is written in this method. Only errors, through the catch
                    // clauses, and the slow-call warning reach the log.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
            }
            catch (MyException ex)
            {
                // Both catch clauses give the same -1 reply.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[储值卡当天消费金额]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[储值卡当天消费金额]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[储值卡当天消费金额]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberTodayMagCardCost()

        /// <summary>
        /// 获取会员券列表
        /// </summary>
        [WebMethod(Description = "会员券列表")]
        public void GetCouponList()
        {
            // Requires channel, then cardNo. Only cymeDor2O is handled, so obbevan requests
            // receive -2.
            string sOut, inSendText, cardNo, channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员券列表]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员券列表]入参:" + inSendText);

                MyData aData = new MyData();

                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道编号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[会员券列表]参数错误，channel(渠道号)不允许为空。 ");
                    // The messages in this method carry the method's label inside the message text
                    // itself.
                    return;
                }
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //会员号码
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-1", "[会员券列表]参数错误，cardNo(会员号码)不允许为空。 ");
                    return;
                }
                if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    // The cymeDor2O backend method called here is CouponInfoList, with the card
                    // number alone.
                    sOut = oWebCardApiCymeDor2o.CouponInfoList(cardNo);
                }
                else
                {
                    // Any channel other than cymeDor2O, in any letter case, gets -2.
                    sOut = MyUtil.GetErrorStr("-2", "[会员券列表]系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[会员券列表]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员券列表]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员券列表]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员券列表]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END GetCouponList()

        /// <summary>
        /// 查询券信息
        /// </summary>
        [WebMethod(Description = "查询券信息")]
        public void CouponInfoQuery()
        {
            // Requires channel, then couponNo. Both backends take the coupon number alone.
            string sOut, inSendText, couponNo,channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[查询券信息]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[查询券信息]入参:" + inSendText.Replace("\n","").Replace("\r",""));

                MyData aData = new MyData();

                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道编号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                //检查couponNo是否正确传入
                if (aData.IsSet("couponNo") && aData.GetValue("couponNo").ToString() != "") //券号码
                {
                    couponNo = aData.GetValue("couponNo").ToString();
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，couponNo(券号码)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }

                // Case-insensitive match: obbevan and cymeDor2O each call their own
                // CouponInfoQuery with couponNo.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.CouponInfoQuery(couponNo);
                }
                else if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.CouponInfoQuery(couponNo);
                }
                else
                {
                    // Unknown channel: -2.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[查询券信息]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[查询券信息]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[查询券信息]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[查询券信息]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END CouponInfoQuery()

        /// <summary>
        /// 券核销
        /// </summary>
        [WebMethod(Description = "券核销")]
        public void CouponVerification()
        {
            // Uses the JObject style of the stored-value methods. itemList is forwarded to either
            // backend's CouponVerification.
            string sOut, inSendText, channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[券核销]");
            try
            {
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[券核销]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));

                // Non-object or empty JSON throws and becomes -1.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // Read before the channel check. A missing itemList throws and returns -1 whatever
                // channel holds. Array or object nodes are passed on as indented JSON text.
                string itemList = obj["itemList"].ToString();
                if (!MyUtil.CheckJsonKey(obj, "channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }
                channel = obj["channel"].ToString();

                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    sOut = oWebCardApiObbevan.CouponVerification(itemList);
                }
                else if (string.Compare(channel, "cymedor2o", true) == 0)
                {
                    // Reached for "cymedor2o" in any letter case, the same names the other methods
                    // write as "cymeDor2O".
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    sOut = oWebCardApiCymeDor2o.CouponVerification(itemList);
                }
                else
                {
                    // Unknown channel: -2.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[券核销]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[券核销]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[券核销]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[券核销]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END CouponVerification()

        /// <summary>
        /// 校验类支付核销
        /// </summary>
        [WebMethod(Description = "校验类支付核销")]
        public void CheckPayVerification()
        {
            // Only obbevan is handled. itemList is forwarded as JSON text to its
            // CheckPayVerification.
            string sOut, inSendText,channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[校验类支付核销]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[校验类支付核销]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));
                // Non-object or empty JSON throws and becomes -1.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // Read before the channel check, so a missing itemList fails first.
                string itemList = obj["itemList"].ToString();
                if (!MyUtil.CheckJsonKey(obj, "channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                channel = obj["channel"].ToString();

                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    // The obbevan backend receives itemList alone.
                    sOut = oWebCardApiObbevan.CheckPayVerification(itemList);
                }
                else
                {
                    // Every other channel, including cymeDor2O, gets -2.
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                Global.log4.Debug("[校验类支付核销]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[校验类支付核销]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[校验类支付核销]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[校验类支付核销]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END CheckPayVerification()

        /// <summary>
        /// 会员操作记录接口
        /// </summary>
        [WebMethod(Description = "会员操作记录")]
        public void MemberSaleRecorde()
        {
            // Four fields are required, checked in the order cardNo, channel, operAmt, operKind.
            // The first failure returns -1 with a message prefixed by the method label.
            string sOut, inSendText, cardNo,channel, storeId, tradeNo, useType, operKind, operAmt, operUser;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员操作记录]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[会员操作记录]入参:" + inSendText);

                MyData aData = new MyData();

                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //会员卡号
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    //不存在cardNo 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[会员操作记录]参数错误，cardNo(会员卡号)不允许为空。 ");
                    return;
                }
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[会员操作记录]参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                //检查operAmt是否正确传入
                if (aData.IsSet("operAmt") && aData.GetValue("operAmt").ToString() != "") //操作值
                {
                    // operAmt is kept as text and is not checked for being numeric here.
                    operAmt = aData.GetValue("operAmt").ToString();
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-1", "[会员操作记录]参数错误，operAmt(操作值)不允许为空。 ");
                    return;
                }
                //检查operKind是否正确传入
                if (aData.IsSet("operKind") && aData.GetValue("operKind").ToString() != "") //操作类型
                {
                    operKind = aData.GetValue("operKind").ToString();
                }
                else
                {
                    //不存在operKind 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[会员操作记录]参数错误，operKind(操作类型)不允许为空。 ");
                    return;
                }
                if (aData.IsSet("tradeNo") && aData.GetValue("tradeNo").ToString() != "") //交易流水号
                {
                    tradeNo = aData.GetValue("tradeNo").ToString();
                }
                else
                {
                    // Optional fields and their defaults: tradeNo becomes empty, storeId "001",
                    // useType "21" and operUser "99997", the same literals the point methods use.
                    tradeNo = "";
                }
                if (aData.IsSet("storeId") && aData.GetValue("storeId").ToString() != "") //卡分店
                {
                    storeId = aData.GetValue("storeId").ToString();
                }
                else
                {
                    storeId = "001";
                }
                if (aData.IsSet("useType") && aData.GetValue("useType").ToString() != "") //storeCost 或销售交易中传0，如果是optCardCost和distoreCost传 1，如果是outbranchCost和indexCardCost 传 2
                {
                    useType = aData.GetValue("useType").ToString();
                }
                else
                {
                    useType = "21";
                }
                if (aData.IsSet("operUser") && aData.GetValue("operUser").ToString() != "") //操作员编号
                {
                    operUser = aData.GetValue("operUser").ToString();
                }
                else
                {
                    operUser = "99997";
                }
                // Only obbevan is handled, matched case-insensitively; every other channel gets
                // -2.
                if (string.Compare(channel, "obbevan", true) == 0)
                {
                    WebCardApiObbevan oWebCardApiObbevan = new WebCardApiObbevan();
                    // MemberOperRecord takes cardNo, useType, operKind, storeId, operAmt, tradeNo,
                    // operUser in that order. This differs from the order in which the fields are
                    // read, so positions must be kept aligned when editing.
                    sOut = oWebCardApiObbevan.MemberOperRecord(cardNo, useType, operKind, storeId, operAmt, tradeNo, operUser);
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-2", "[会员操作记录]系统不支持渠道[" + channel + "]");
                }
                // The success log writes sOut as is, without UnicodeToGB and without removing line
                // breaks.
                Global.log4.Debug("[会员操作记录]返回结果:" + sOut);
            } //END try
            catch (Exception ex)
            {
                // There is only a general catch; every exception becomes -1 with its message.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[会员操作记录]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[会员操作记录]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END MemberSaleRecorde()

        /// <summary>
        /// 礼品卡信息查询
        /// </summary>
        [WebMethod(Description = "礼品卡信息查询")]
        public void GiftCardQuery()
        {
            // Requires channel, then cardNo. Only cymeDor2O is handled; obbevan and any other name
            // get -2.
            string sOut, inSendText, cardNo, channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[礼品卡信息查询]");
            try
            {

                System.IO.Stream soap = HttpContext.Current.Request.InputStream;

                byte[] postBytes = new byte[soap.Length];
                //Get the posted data.
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);

                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[礼品卡信息查询]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));

                MyData aData = new MyData();

                // Empty values count as missing.
                aData.FromJsonStr(inSendText);
                //检查channel是否正确传入
                if (aData.IsSet("channel") && aData.GetValue("channel").ToString() != "") //渠道编号
                {
                    channel = aData.GetValue("channel").ToString();
                }
                else
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[礼品卡信息查询]参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                //检查cardNo是否正确传入
                if (aData.IsSet("cardNo") && aData.GetValue("cardNo").ToString() != "") //礼品卡号码
                {
                    cardNo = aData.GetValue("cardNo").ToString();
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-1", "[礼品卡信息查询]参数错误，cardNo(礼品卡号码)不允许为空。 ");
                    // finally sends this -1 reply.
                    return;
                }

                if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    // The cymeDor2O backend receives the gift card number alone.
                    sOut = oWebCardApiCymeDor2o.GiftCardQuery(cardNo);
                }
                else
                {
                    sOut = MyUtil.GetErrorStr("-2", "系统不支持渠道[" + channel + "]");
                }
                // The backend reply is logged with line breaks removed.
                Global.log4.Debug("[查询券信息]调用返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "")));
            }
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[查询券信息]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[查询券信息]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[查询券信息]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END GiftCardQuery()

        /// <summary>
        /// 礼品卡支付调用
        /// </summary>
        [WebMethod(Description = "礼品卡支付")]
        public void GiftCardPay()
        {
            // Unlike the other JObject-based methods, no itemList node is read. The whole request
            // body, channel included, is passed to the backend.
            string sOut, inSendText,channel;
            // Start time for the slow-call warning.
            DateTime dtBegin = DateTime.Now;
            sOut = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[礼品卡支付]");

            try
            {
                System.IO.Stream soap = HttpContext.Current.Request.InputStream;
                byte[] postBytes = new byte[soap.Length];
                soap.Position = 0;
                soap.Read(postBytes, 0, (int)soap.Length);
                inSendText = System.Text.Encoding.UTF8.GetString(postBytes);
                Global.log4.Debug("[礼品卡支付]入参:" + inSendText.Replace("\n", "").Replace("\r", ""));
                // The body is parsed only to check and read channel. The parsed object is not what
                // gets forwarded, but a parse failure still ends in the catch with -1.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(inSendText);

                // CheckJsonKey decides whether channel counts as present; if it reports false, the
                // call returns -1.
                if (!MyUtil.CheckJsonKey(obj, "channel")) //渠道号
                {
                    //不存在channel 错误返回
                    sOut = MyUtil.GetErrorStr("-1", "[礼品卡支付]参数错误，channel(渠道号)不允许为空。 ");
                    return;
                }
                channel = obj["channel"].ToString();


                if (string.Compare(channel, "cymeDor2O", true) == 0)
                {
                    WebCardApiCymeDor2o oWebCardApiCymeDor2o = new WebCardApiCymeDor2o();
                    // inSendText goes to GiftCardPay exactly as received, so the backend sees
                    // every field the client sent.
                    sOut = oWebCardApiCymeDor2o.GiftCardPay(inSendText);
                }
                else
                {
                    // Any channel other than cymeDor2O gets -2 with the method label in the
                    // message.
                    sOut = MyUtil.GetErrorStr("-2", "[礼品卡支付]系统不支持渠道[" + channel + "]");
                }
                // This log entry writes the reply without UnicodeToGB.
                Global.log4.Debug("[礼品卡支付返回结果:" + sOut.Replace("\n","").Replace("\r",""));
            }//END try
            catch (MyException ex)
            {
                // Same -1 reply from either catch clause.
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[礼品卡支付]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            catch (Exception ex)
            {
                sOut = MyUtil.GetErrorStr("-1", ex.Message);
                Global.log4.Error("[礼品卡支付]--返回结果:" + MyUtil.UnicodeToGB(sOut.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
            }
            finally
            {
                // Slow-call warning only; the reply is unchanged.
                int lsWorkeTime = MyUtil.DateTimeSpan(dtBegin, System.DateTime.Now);
                if (lsWorkeTime > 5000)
                {
                    Global.log4.Debug("警告[礼品卡支付]接口耗时:" + lsWorkeTime.ToString());
                }
                // Same closing sequence: JSON content type, no-cache, write, flush and end.
                HttpContext.Current.Response.ContentType = "application/json; charset=utf-8";
                HttpContext.Current.Response.CacheControl = "no-cache";
                HttpContext.Current.Response.Write(MyUtil.UnicodeToGB(sOut));
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.End();
            }
        }//END GiftCardPay()
    }
}
