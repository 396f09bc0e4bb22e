/*
 * Calls a remote member platform over HTTP for member lookup, point changes, stored-value pay,
 * refund and recharge, coupon checks and write-off, and gift-card lookup and pay. Each public
 * method builds a URL from Cymedor2oConfig and, for writes, assembles a JSON body by string
 * concatenation. It then calls HttpService, compares the elapsed time with 5000, logs through
 * Global.log4, and parses the reply with Newtonsoft.Json. The reply is reshaped into a result
 * string from MyUtil.SetResultJson or MyUtil.GetErrorStr. Methods share no state and need no call
 * order, since each creates its own config and HTTP objects. Most write replies are judged by a
 * "code" of "200000", and the three point methods have no try block, so their failures reach the
 * caller as exceptions.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ZenriVel
{
    /// <summary>
    /// Holds no fields; every method creates a new Cymedor2oConfig and a new HttpService on each
    /// call.
    /// </summary>
    public class WebCardApiCymeDor2o
    {
        /// <summary>
        /// Normalizes a caller amount into a JSON number literal for the hand-built bodies.
        /// decimal.Parse with NumberStyles.Number and the invariant culture accepts a sign,
        /// surrounding spaces and thousands separators, but not an exponent. Decimal formatting
        /// keeps the scale, so " 1,234.50" becomes "1234.50" and "-5" stays "-5". An empty or
        /// non-numeric string throws FormatException, which callers without a try pass on to their
        /// own caller.
        /// </summary>
        private static string JsonNumber(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /* 会员   */
        public string MemberInfoQuery(string inPara,String inType)
        {
            // Looks up one member and returns a single reshaped record. inType "5" treats inPara
            // as card track text, "2" as a phone number, and anything else as a card number. The
            // chosen filter drives a members list query, and the first member returned is mapped
            // to the result fields. Points and stored value come from the list record when
            // present, otherwise from extra account calls.
            string param = "";
            string cardNumber = "";

            string rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();
            

            // This trimming runs before the try, so an empty inPara throws
            // ArgumentOutOfRangeException at the first Substring. It reaches the caller as an
            // exception, not as an error string.
            if (inType == "5")
            {
                // Strips one leading ";" and, below, one trailing "?", so only the data between
                // these track delimiters remains.
                if (inPara.Substring(0, 1) == ";")
                {
                    inPara = inPara.Substring(1);
                }
                if (inPara.Substring(inPara.Length - 1, 1) == "?")
                {
                    inPara = inPara.Substring(0, inPara.Length - 1);
                }
                
                // Drops the last seven characters of the track data and keeps the rest as the card
                // key. Example: ";12345678901234567890123?" trims to 23 digits, leaving
                // "1234567890123456" (16 characters). Track data shorter than seven characters
                // throws here, outside the try.
                param = inPara.Substring(0, inPara.Length - 7);
            }
            else if (inType == "2")
            {
                // The phone number is carried in cardNumber and is used only by the phone filter,
                // because param stays empty for this type.
                cardNumber = inPara;
            }
            else
            {
                // Any other type passes the input through unchanged. An empty input therefore
                // leaves param empty and falls into the phone branch with an empty phone value.
                param = inPara;
            }


            try
            {
                string sURL;
                // Every branch below appends status=true to this members list URL.
                sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members?";
                if (param != "")
                {
                    // Length picks the field: 15 or more characters search cardNumber with an
                    // exact-match condition, and shorter keys search oldCardNumber. Example: the
                    // 16-character key above searches cardNumber, while "123456789012" (12
                    // characters) searches oldCardNumber.
                    if (param.Length >= 15)
                    {
                        sURL = sURL + "cardNumber=" + param + "&cardNumberCondition=eq&status=true";
                    }
                    else
                    {
                        sURL = sURL + "oldCardNumber=" + param + "&oldCardNumberCondition=eq&status=true";
                    }
                }
                else
                {
                        sURL = sURL + "phone=" + cardNumber + "&status=true";
                }
                //登录日志
                Global.log4.Debug("[会员查询]调用参数:" + sURL);

                // nowTime is taken once and reused by the later account calls, so their elapsed
                // times are cumulative from this point.
                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Get(sURL);

                // The span is compared with 5000, which the warning text calls five seconds. A
                // slow call is only logged, never aborted.
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[会员查询]调用耗时1超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[会员查询]结果:" + MyUtil.UnicodeToGB(rtnStr));

                // A reply that is not a JSON object throws here and ends in the catch with code
                // "10".
                JObject jStr = JObject.Parse(rtnStr);
                // When the total check fails, a "-1" error string is returned through
                // MyUtil.UnicodeToGB. The other returns of this method do not pass through that
                // conversion.
                if (MyUtil.CheckJsonKey(jStr, "total") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[会员查询]错误：返回数据格式错误(total)。");
                    Global.log4.Error("[会员查询]错误：返回数据格式错误(total)。");
                    return MyUtil.UnicodeToGB(rtnStr);
                }

                // total is parsed as a short, so a value above 32767 or non-integer text throws
                // and is reported through the catch. Zero yields a code "1" result carrying the
                // no-records message rather than an error code.
                short intTotal = short.Parse(jStr["total"].ToString());
                if (intTotal == 0)
                {
                    rtnStr = MyUtil.GetErrorStr("1", "[会员查询]完成：没有查询到符合条件的记录。");
                }
                else
                {
                    // Only the first record in data is used, even when total is larger. Fields
                    // read without a key check, such as cardNumber, realName, phone and id, throw
                    // if absent and end in the catch.
                    JArray jData = JArray.Parse(jStr["data"].ToString());
                    JObject jMembInfo = new JObject();
                    // code and message are also placed inside the record, so the caller sees code
                    // "0" there as well as in the "0" passed to MyUtil.SetResultJson.
                    jMembInfo.Add("code", "0");
                    jMembInfo.Add("message", "");
                    jMembInfo.Add("member_id", jData[0]["cardNumber"].ToString());
                    // An empty realName falls back to nickname; a missing realName throws instead
                    // of falling back.
                    if(jData[0]["realName"].ToString()!="")
                    {
                        jMembInfo.Add("member_name", jData[0]["realName"].ToString());
                    }
                    else
                    {
                        jMembInfo.Add("member_name", jData[0]["nickname"].ToString());
                    }
                    
                    // exp_date, status and id_card are constants the same for every member found;
                    // the platform reply does not feed them.
                    jMembInfo.Add("exp_date", "2099/12/31");
                    jMembInfo.Add("status", "01");
                    jMembInfo.Add("cardno", jData[0]["cardNumber"].ToString());
                    jMembInfo.Add("phone_no", jData[0]["phone"].ToString());
                   
                    jMembInfo.Add("id_card", "");
                    // card_level and card_levelname are added only when their key checks pass, so
                    // the result may lack either key. The second source key is read as
                    // cardlevelName.
                    if(MyUtil.CheckJsonKey((JObject)jData[0],"cardLevel"))
                    {
                        jMembInfo.Add("card_level", jData[0]["cardLevel"].ToString());
                    }

                    if(MyUtil.CheckJsonKey((JObject)jData[0],"cardlevelName"))
                    {
                        jMembInfo.Add("card_levelname", jData[0]["cardlevelName"].ToString());
                    }
                    // Four more fixed values, identical for every member found.
                    jMembInfo.Add("istauts", "1");
                    jMembInfo.Add("ccardstatus", "0");
                    jMembInfo.Add("cusetype", "21");
                    jMembInfo.Add("ibirthday", "0");
                    
                    // paidMember is always present in the result as the string "true" or "false".
                    // Lower-casing handles a JSON boolean, whose ToString gives "True"; any other
                    // value, or a failed key check, gives "false".
                    if(MyUtil.CheckJsonKey((JObject)jData[0],"paidMember"))
                    {
                        if (jData[0]["paidMember"].ToString().ToLower() == "true")
                            jMembInfo.Add("paidMember","true");
                        else
                            jMembInfo.Add("paidMember","false");
                    }
                    else
                    {
                        jMembInfo.Add("paidMember", "false");
                    }
                    

                    //新方法取积分
                    if (MyUtil.CheckJsonKey((JObject)jData[0],"pointTotal"))
                    {
                        jMembInfo.Add("member_point", jData[0]["pointTotal"].ToString());
                    }
                    else
                    {
                        sURL = config.memberUrl + "/member-service/api/members/getMemberAccount?";
                        sURL = sURL + "memberId=" + jData[0]["id"].ToString() + "&type=01";
                        //登录日志
                        Global.log4.Debug("[会员积分帐户]调用参数:" + sURL);
                        rtnStr = http.Get(sURL);
                        //登录日志
                        Global.log4.Debug("[会员积分帐户]结果:" + rtnStr);

                        // Measured from nowTime, so this includes the first call. Example: 3000
                        // for the list plus 2500 here gives 5500 and a warning, even though
                        // neither call alone passed 5000.
                        int spanTime2 = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                        if (spanTime2 > 5000)
                        {
                            Global.log4.Debug("警告[会员积分帐户]调用耗时2超过5秒:" + spanTime2.ToString());
                        }

                        // The account reply must be a JSON array of objects; any other shape
                        // throws into the catch. rtnStr is overwritten here but reassigned before
                        // the method returns.
                        JArray jPointAccounts = JArray.Parse(rtnStr);
                        if (jPointAccounts.Count > 0)
                        {
                            if (MyUtil.CheckJsonKey((JObject)jPointAccounts[0], "balance"))
                            {
                                jMembInfo.Add("member_point", jPointAccounts[0]["balance"].ToString());
                            }
                        }
                        if (MyUtil.CheckJsonKey(jMembInfo, "member_point") == false)
                        {
                            jMembInfo.Add("member_point", "0.00");
                        }
                    }

                    //新方法取储值
                    if (MyUtil.CheckJsonKey((JObject)jData[0], "storedValueTotal"))
                    {
                        jMembInfo.Add("save_balance", jData[0]["storedValueTotal"].ToString());
                    }
                    else
                    {
                        sURL = config.memberUrl + "/member-service/api/members/getMemberAccount?";
                        sURL = sURL + "memberId=" + jData[0]["id"].ToString() + "&type=03";
                        //登录日志
                        Global.log4.Debug("[会员储值帐户]调用参数:" + sURL);
                        rtnStr = http.Get(sURL);
                        //登录日志
                        Global.log4.Debug("[会员储值帐户]结果:" + rtnStr);

                        // Cumulative again: this covers the list call and any point account call
                        // as well.
                        int spanTime3 = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                        if (spanTime3 > 5000)
                        {
                            Global.log4.Debug("警告[会员储值帐户]调用耗时3超过5秒:" + spanTime3.ToString());
                        }

                        JArray jStoreAccounts = JArray.Parse(rtnStr);
                        if (jStoreAccounts.Count > 0)
                        {
                            if (MyUtil.CheckJsonKey((JObject)jStoreAccounts[0], "balance"))
                            {
                                jMembInfo.Add("save_balance", jStoreAccounts[0]["balance"].ToString());
                            }
                        }
                        if (MyUtil.CheckJsonKey(jMembInfo, "save_balance") == false)
                        {
                            jMembInfo.Add("save_balance", "0.00");
                        }
                    }

                    // The single record is wrapped in a one-element array and passed to
                    // MyUtil.SetResultJson with "0" and "OK".
                    JArray _result = new JArray();
                    _result.Add(jMembInfo);

                    rtnStr = MyUtil.SetResultJson("0", "OK", _result);
                }
            
               
                return rtnStr;
            }
            catch (Exception err)
            {
                // Any exception inside the try, including parse, cast and missing-field errors, is
                // returned as an error string with code "10". The returned text keeps its line
                // breaks, while the logged copy has them removed and each % doubled.
                rtnStr = MyUtil.GetErrorStr("10", err.Message);
                //登录日志
                Global.log4.Error("[会员资料查询]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return rtnStr;
            }
        }

        /* 会员积分   */
        public string MemberPointAdd(String cardNumber, String orgCode, String terminalsCode,String saleNo, String pointNumber)
        {
            // Credits points to a card for a sale by posting one pointList entry whose
            // pointSubtract is 0. The reply object is then returned wrapped by
            // MyUtil.SetResultJson.
            string sURL, param, rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();
            sURL = config.memberUrl + "/point-service/api" + config.erpVersion + "/pointList";
            // Card and bill numbers are quoted and escaped by JsonConvert.ToString, and
            // pointTypeCode is the fixed "01". pointNumber goes in unquoted as normalized by
            // JsonNumber, so an invalid amount throws before any request is sent.
            param = "{\"cardNumber\":" + JsonConvert.ToString(cardNumber) + ",\"pointTypeCode\":\"01\",\"organizationCode\":\"" + config.OrganizationCode
                    + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\",\"billNum\":" + JsonConvert.ToString(saleNo)
                    + ",\"pointSubtract\":0, \"pointAdd\":" + JsonNumber(pointNumber) + "}";
            //登录日志
            Global.log4.Debug("[会员积分增加]参数:" + param);
            Global.log4.Debug("[会员积分增加]url:" + sURL);

            DateTime nowTime = DateTime.Now;
            HttpService http = new HttpService();
            // There is no try here, so a failed post or a reply that is not a JSON object throws
            // to the caller.
            rtnStr = http.Post(param, sURL, config.timeOut);
            int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
            if (spanTime > 5000)
            {
                Global.log4.Debug("警告[会员积分增加]调用耗时超过5秒:" + spanTime.ToString());
            }

            //登录日志
            Global.log4.Debug("[会员积分增加]结果:" + rtnStr);
            JObject jStr = JObject.Parse(rtnStr);
            // When the code check fails, a "-1" error string is returned instead of the wrapped
            // reply.
            if (MyUtil.CheckJsonKey(jStr, "code") == false)
            {
                rtnStr = MyUtil.GetErrorStr("-1", "[会员积分增加]错误：返回数据格式错误(code)。");
                return rtnStr;
            }
            // Both branches return envelope code "0" with the reply object inside. Only the
            // "200000" case rewrites the inner code to "0", and any other code comes back
            // unchanged, so callers must read the inner code to tell success from a rejected
            // request.
            if (jStr["code"].ToString().Equals("200000"))
            {
                JArray _returnJsonArray = new JArray();
                JObject jStr1 = JObject.Parse(rtnStr);
                jStr1["code"] = "0";
                _returnJsonArray.Add(jStr1);
                return MyUtil.SetResultJson("0", "", _returnJsonArray);
            }
            else
            {
                JArray _returnJsonArray = new JArray();
                JObject jStr1 = JObject.Parse(rtnStr);
                _returnJsonArray.Add(jStr1);
                return MyUtil.SetResultJson("0", "", _returnJsonArray);
            }
        }

        /* 会员积分   */
        public string MemberPointReduce(String cardNumber, String orgCode, String terminalsCode,String saleNo, String pointNumber)
        {
            // Mirrors the add call with the amounts swapped: pointAdd is 0 and pointSubtract comes
            // from JsonNumber(pointNumber), posted to the same pointList URL. It shares the add
            // call's result rules and likewise has no try block.
            String sURL, param, rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();
            sURL = config.memberUrl + "/point-service/api" + config.erpVersion + "/pointList";
            param = "{\"cardNumber\":" + JsonConvert.ToString(cardNumber) + ",\"pointTypeCode\":\"01\",\"organizationCode\":\"" + config.OrganizationCode
                    + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\",\"billNum\":" + JsonConvert.ToString(saleNo)
                    + ",\"pointAdd\":0, \"pointSubtract\":" + JsonNumber(pointNumber) + "}";
            //登录日志
            Global.log4.Debug("[会员积分减少]参数:" + param);

            DateTime nowTime = DateTime.Now;
            HttpService http = new HttpService();
            rtnStr = http.Post(param, sURL, config.timeOut);
            int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
            // Unlike the add call, the elapsed time is logged on every call, not only when it
            // exceeds 5000.
            Global.log4.Debug("[会员积分减少]调用耗时:" + spanTime.ToString());
            if (spanTime > 5000)
            {
                Global.log4.Debug("警告[会员积分减少]调用耗时超过5秒:" + spanTime.ToString());
            }
            //登录日志
            Global.log4.Debug("[会员积分减少]结果:" + MyUtil.UnicodeToGB(rtnStr));
            JObject jStr = JObject.Parse(rtnStr);

            if (MyUtil.CheckJsonKey(jStr, "code") == false)
            {
                rtnStr = MyUtil.GetErrorStr("-1", "[会员积分减少]错误：返回数据格式错误(code)。");
                return rtnStr;
            }
            // As in the add call, the inner code becomes "0" only for "200000"; otherwise the
            // reply is returned untouched inside a "0" envelope.
            if (jStr["code"].ToString().Equals("200000"))
            {
                JArray _returnJsonArray = new JArray();
                JObject jStr1 = JObject.Parse(rtnStr);
                jStr1["code"] = "0";
                _returnJsonArray.Add(jStr1);
                return MyUtil.SetResultJson("0", "", _returnJsonArray);
            }
            else
            {
                JArray _returnJsonArray = new JArray();
                JObject jStr1 = JObject.Parse(rtnStr);
                _returnJsonArray.Add(jStr1);
                return MyUtil.SetResultJson("0", "", _returnJsonArray);
            }
        }

        /* 会员积分明细查询   */
        public int MemberPointRecord(String cardNumber, String orgCode, String terminalsCode,String saleNo)
        {
            // Counts the point entries recorded for a card and bill number with a GET on the
            // pointList URL, and returns the reply's total as an int. Only the first page of ten
            // is requested, but total is returned as reported. A failed total check returns -1.
            // There is no try, so transport and parse errors throw.
            String sURL, param, rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();

            sURL = config.memberUrl + "/point-service/api" + config.erpVersion + "/pointList";
            // saleNo must have at least eight characters; its first eight are sent as dateTime,
            // and a shorter value throws here. Example: saleNo "ABCDEFGH123" gives
            // dateTime=ABCDEFGH.
            param = "pageIndex=1&pageSize=10&cardNumber=" + cardNumber + "&billNum=" + saleNo + "&dateTime=" + saleNo.Substring(0,8);
            //登录日志
            Global.log4.Debug("[积分明细查询]参数:" + param);

            DateTime nowTime = DateTime.Now;
            HttpService http = new HttpService();
            rtnStr = http.Get(sURL + "?" + param);
            int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
            if (spanTime > 5000)
            {
                Global.log4.Debug("警告[积分明细查询]调用耗时超过5秒:"+ spanTime.ToString());
            }
            //登录日志
            Global.log4.Debug("[积分明细查询]结果:" + rtnStr);

            JObject jStr = JObject.Parse(rtnStr);
            if (MyUtil.CheckJsonKey(jStr, "total") == false)
            {
                rtnStr = MyUtil.GetErrorStr("-1", "[积分明细查询]错误：返回数据格式错误(total)。");
                Global.log4.Error("[积分明细查询]错误：返回数据格式错误(total)。");
                return -1;
            }

            // Parsed as a short, so a total above 32767 throws OverflowException; zero means no
            // matching entries.
            short intTotal = short.Parse(jStr["total"].ToString());

            return intTotal;
        }

        /* 会员储值   */
        public string MemberStoreQuery(string inPara,String inType)
        {
            // Looks up a member by card number or phone and returns the same record shape as the
            // member query. Here member_point is fixed at "0.00", and save_balance always comes
            // from a separate type=03 account call. Unlike the member query, a card number of any
            // length searches cardNumber.
            string sURL, rtnStr;
            string cardNumber = "";
            string phoneNumber = "";

            Cymedor2oConfig config = new Cymedor2oConfig();
            // Only the track delimiters are stripped for type 5, and the rest is the card number.
            // The input must be non-empty, and this code runs outside the try.
            if (inType == "5")    //5->条码
            {
                if (inPara.Substring(0, 1) == ";")
                {
                    inPara = inPara.Substring(1);
                }
                if (inPara.Substring(inPara.Length - 1, 1) == "?")
                {
                    inPara = inPara.Substring(0, inPara.Length - 1);
                }
                cardNumber = inPara;
            }
            else if (inType == "2")
            {
                phoneNumber = inPara;
            }
            else
            {
                // Any other type is treated as a card number. An empty one leaves cardNumber
                // empty, so the phone branch is taken with an empty phone.
                cardNumber = inPara;
            }

            try
            {
                sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members?";
                // A non-empty cardNumber always takes this branch; there is no oldCardNumber
                // search in this method, whatever the length.
                if (cardNumber != "")
                {
                    sURL = sURL + "cardNumber=" + cardNumber + "&cardNumberCondition=eq&status=true";
                }
                else
                {
                    sURL = sURL + "phone=" + phoneNumber + "&status=true";
                }
                //登录日志
                Global.log4.Debug("[会员储值查询]调用参数:" + sURL);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Get(sURL);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值查询]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[会员储值查询]结果:" + MyUtil.UnicodeToGB(rtnStr));

                JObject jStr = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr, "total") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[会员储值查询]错误：返回数据格式错误(total)。");
                    return rtnStr;
                }

                // As in the member query, total must fit a short, and zero gives a code "1"
                // result.
                short intTotal = short.Parse(jStr["total"].ToString());
                if (intTotal == 0)
                {
                    rtnStr = MyUtil.GetErrorStr("1", "[会员储值查询]完成：没有查询到符合条件的记录。");
                }
                else
                {

                    // Only the first record is mapped. realName, nickname, cardNumber, phone and
                    // id are read without key checks and throw into the catch if absent.
                    JArray jData = JArray.Parse(jStr["data"].ToString());
                    JObject jMembInfo = new JObject();
                    jMembInfo.Add("code", "0");
                    jMembInfo.Add("message", "");
                    jMembInfo.Add("member_id", jData[0]["cardNumber"].ToString());
                    if(jData[0]["realName"].ToString()!="")
                    {
                        jMembInfo.Add("member_name", jData[0]["realName"].ToString());
                    }
                    else
                    {
                        jMembInfo.Add("member_name", jData[0]["nickname"].ToString());
                    }
                    jMembInfo.Add("exp_date", "2099/12/31");
                    jMembInfo.Add("status", "01");
                    jMembInfo.Add("cardno", jData[0]["cardNumber"].ToString());
                    jMembInfo.Add("phone_no", jData[0]["phone"].ToString());
                    // member_point is a constant here; no point data is fetched by this method.
                    jMembInfo.Add("member_point", "0.00");
                    jMembInfo.Add("id_card", "");
                    if(MyUtil.CheckJsonKey((JObject)jData[0],"cardLevel"))
                    {
                        jMembInfo.Add("card_level", jData[0]["cardLevel"].ToString());
                    }
                    if(MyUtil.CheckJsonKey((JObject)jData[0],"cardlevelName"))
                    {
                        jMembInfo.Add("card_levelname", jData[0]["cardlevelName"].ToString());
                    }
                    jMembInfo.Add("istauts", "1");
                    jMembInfo.Add("ccardstatus", "0");
                    jMembInfo.Add("cusetype", "21");
                    jMembInfo.Add("ibirthday", "0");

                    //新方法取储值
                    sURL = config.memberUrl + "/member-service/api/members/getMemberAccount?";
                    // The stored-value account call is made even when the list record carries a
                    // total, and its time is not compared with 5000.
                    sURL = sURL + "memberId=" + jData[0]["id"].ToString() + "&type=03";
                    //登录日志
                    Global.log4.Debug("[会员储值查询]调用参数:" + sURL);
                    rtnStr = http.Get(sURL);
                    //登录日志
                    Global.log4.Debug("[会员储值查询]结果:" + rtnStr);

                    // The first account's balance becomes save_balance, and an empty array or a
                    // failed balance check gives "0.00". A reply that is not an array throws into
                    // the catch.
                    JArray jStoreAccounts = JArray.Parse(rtnStr);
                    if (jStoreAccounts.Count > 0)
                    {
                        if (MyUtil.CheckJsonKey((JObject)jStoreAccounts[0], "balance"))
                        {
                            jMembInfo.Add("save_balance", jStoreAccounts[0]["balance"].ToString());
                        }
                    }
                    if (MyUtil.CheckJsonKey(jMembInfo, "save_balance") == false)
                    {
                        jMembInfo.Add("save_balance", "0.00");
                    }

                    JArray _result = new JArray();
                    _result.Add(jMembInfo);

                    rtnStr = MyUtil.SetResultJson("0", "OK", _result);

                    //登录日志
                    Global.log4.Debug("[会员储值查询]--返回结果:" + MyUtil.UnicodeToGB(rtnStr));
                }
                return rtnStr;
            }
            catch (Exception err)
            {
                // Exceptions return code "10", as in the member query.
                rtnStr = MyUtil.GetErrorStr("10", err.Message);
                //登录日志
                Global.log4.Error("[会员储值查询]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return rtnStr;
            }
        }

        /// <summary>
        /// Charges or reverses a stored-value payment. sparams is a JSON array, and its first
        /// element holds the fields; later elements are ignored. A missing or empty correctFlag
        /// posts a charge to savingsPay, and any other value posts a refund by order number. The
        /// inner result code is "0" only when the reply code is "200000" and data is "SUCCESS";
        /// other outcomes give "-1".
        /// </summary>
        public string MemberStorePay(String sparams) 
        {
            string sURL, param, info, cardNo, tradeNo, storeNo, operAmt, operUser, saleAmount, cardBillNo, correctFlag;
            string rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();
            rtnStr =  MyUtil.GetErrorStr("SYSTEM_ERROR","系统异常:[会员储值消费]");

            try
            {
                JArray jStr = JArray.Parse(sparams);

                MyData Mydata = new MyData();
                Mydata.FromJsonStr(jStr[0].ToString());

                // A failed key check and an empty string both give "", so later steps cannot tell
                // them apart.
                if (Mydata.IsSet("cardNo") == true && Mydata.GetValue("cardNo").ToString() != "")
                {
                    cardNo = Mydata.GetValue("cardNo").ToString();
                }
                else
                {
                    cardNo = "";
                }

                if (Mydata.IsSet("tradeNo") == true && Mydata.GetValue("tradeNo").ToString() != "")
                {
                    tradeNo = Mydata.GetValue("tradeNo").ToString();
                }

                if (Mydata.IsSet("storeId") == true && Mydata.GetValue("storeId").ToString() != "")
                {
                    storeNo = Mydata.GetValue("storeId").ToString();
                }
                if (Mydata.IsSet("operAmt") == true && Mydata.GetValue("operAmt").ToString() != "")
                {
                    operAmt = Mydata.GetValue("operAmt").ToString();
                }
                else
                {
                    operAmt = "";
                }

                if (Mydata.IsSet("operUser") == true && Mydata.GetValue("operUser").ToString() != "")
                {
                    operUser = Mydata.GetValue("operUser").ToString();
                }
                if (Mydata.IsSet("saleAmount") == true && Mydata.GetValue("saleAmount").ToString() != "")
                {
                    saleAmount = Mydata.GetValue("saleAmount").ToString();
                }
                else
                {
                    saleAmount = "";
                }
                // cardBillNo is sent as orderId for both the charge and the reversal.
                if (Mydata.IsSet("cardBillNo") == true)
                {
                    cardBillNo = Mydata.GetValue("cardBillNo").ToString();
                }
                else
                {
                    cardBillNo = "";
                }


                if (Mydata.IsSet("correctFlag") == true)
                {
                    correctFlag = Mydata.GetValue("correctFlag").ToString();
                }
                else
                {
                    correctFlag = "";
                }
                // An absent flag and an explicit empty one both mean a charge.
                if (correctFlag == "")
                {
                    correctFlag = "0";
                }
                // saleAmount is required: an empty value makes double.Parse throw before any
                // request, landing in the catch. The absolute value is formatted with two
                // decimals, so "-12.5" becomes "12.50" for salePrice.
                string absSaleAm = string.Format("{0:F2}", Math.Abs(double.Parse(saleAmount)));
                if (correctFlag.CompareTo("0") == 0)
                {
                    sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members/savingsPay";
                    // payMoney is operAmt with its sign kept by JsonNumber, while salePrice is the
                    // absolute sale amount. Point and growth accrual are switched off, and
                    // usePoint is 0.
                    param = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"payMoney\":" + JsonNumber(operAmt) + "" +
                                ",\"salePrice\":" + absSaleAm + ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"pointAdd\":false,\"organizationCode\":\"" + config.OrganizationCode
                                + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\",\"growthAdd\":false,\"usePoint\":0 }";
                    Global.log4.Debug("[会员储值消费]参数:" + param);
                }
                else //撤销
                {
                    // The reversal sends operAmt as money against the same orderId and card.
                    sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members/savingsPayRefundByOrderNum";
                    param = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"money\":" + JsonNumber(operAmt) + ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"organizationCode\":\"" + config.OrganizationCode
                    + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\"}";
                    Global.log4.Debug("[会员储值消费]参数:" + param);
                }
                
                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                // One POST serves either path; the reply must be a JSON object, or the catch
                // returns "-1".
                rtnStr = http.Post(param, sURL, config.timeOut);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值消费]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[会员储值消费]结果:" + rtnStr);
                JObject jStr1 = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr1, "code") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[会员储值消费]错误：返回数据格式错误(code)。");
                    return rtnStr;
                }
                // Any code other than "200000" is a failure, whose text is the reply's message or
                // a fixed fallback when the message check fails.
                if (jStr1["code"].ToString().CompareTo("200000") != 0)
                {
                    if (MyUtil.CheckJsonKey(jStr1, "message") == true)
                        info = jStr1["message"].ToString();
                    else
                       info = "通讯错误，支付失败";

                    rtnStr = MyUtil.GetErrorStr("-1", info);
                    //登录日志
                    Global.log4.Error("[会员储值消费]--返回结果:" + rtnStr.Replace("\n", "").Replace("\r", ""));
                    return rtnStr;
                }
                else
                {
                    if (MyUtil.CheckJsonKey(jStr1, "data") == false)
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[会员储值消费]错误：返回数据格式错误(data)。");
                        //登录日志
                        Global.log4.Error("[会员储值消费]--返回结果:" + rtnStr.Replace("\n", "").Replace("\r", ""));
                        return rtnStr;
                    }

                    // A "200000" code alone is not enough; data must equal "SUCCESS" exactly.
                    // Otherwise the result carries inner code "-1" with data as its message,
                    // inside an envelope whose code is still "0".
                    if (jStr1["data"].ToString().CompareTo("SUCCESS") == 0)
                    {
                        JObject jResult = new JObject();
                        JArray _returnJsonArray = new JArray();
                        jResult.Add("code", "0");
                        jResult.Add("message", "");
                        _returnJsonArray.Add(jResult);

                        //登录日志
                        Global.log4.Debug("[会员储值消费]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray).Replace("\n", "").Replace("\r", ""));
                        // The logged envelope uses an empty message, while the caller receives
                        // "OK".
                        return MyUtil.SetResultJson("0", "OK", _returnJsonArray);
                    }
                    else
                    {
                        JArray _returnJsonArray = new JArray();
                        JObject jResult = new JObject();
                        jResult.Add("code", "-1");
                        jResult.Add("message", jStr1["data"].ToString());
                        _returnJsonArray.Add(jResult);

                        //登录日志
                        Global.log4.Error("[会员储值消费]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray).Replace("\n", "").Replace("\r", ""));
                        return MyUtil.SetResultJson("0", "", _returnJsonArray);
                    }
                }
            }
            catch (Exception err)
            {
                // Parse, missing-field and format errors return a "-1" error string. Unlike the
                // refund method, this string is not passed through MyUtil.UnicodeToGB.
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return rtnStr;
            }
        }

        /// <summary>
        /// Refunds a stored-value payment by order number, always through
        /// savingsPayRefundByOrderNum, with no correctFlag choice. The amount sent is the absolute
        /// saleAmount formatted with two decimals, so an empty saleAmount throws before the
        /// request. Result rules match the pay method.
        /// </summary>
        public string MemberStoreRefund(String sparams)
        {
            string sURL, param, info, cardNo, tradeNo, storeNo, operAmt, operUser, saleAmount, cardBillNo;
            string rtnStr;

            Cymedor2oConfig config = new Cymedor2oConfig();
            rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值退款]");
            try
            {
                JArray jStr = JArray.Parse(sparams);
                MyData Mydata = new MyData();
                Mydata.FromJsonStr(jStr[0].ToString());
                if (Mydata.IsSet("cardNo") == true && Mydata.GetValue("cardNo").ToString() != "")
                {
                    cardNo = Mydata.GetValue("cardNo").ToString();
                }
                else
                {
                    cardNo = "";
                }

                if (Mydata.IsSet("tradeNo") == true && Mydata.GetValue("tradeNo").ToString() != "")
                {
                    tradeNo = Mydata.GetValue("tradeNo").ToString();
                }
                if (Mydata.IsSet("storeId") == true && Mydata.GetValue("storeId").ToString() != "")
                {
                    storeNo = Mydata.GetValue("storeId").ToString();
                }
                if (Mydata.IsSet("operAmt") == true && Mydata.GetValue("operAmt").ToString() != "")
                {
                    operAmt = Mydata.GetValue("operAmt").ToString();
                }


                if (Mydata.IsSet("operUser") == true && Mydata.GetValue("operUser").ToString() != "")
                {
                    operUser = Mydata.GetValue("operUser").ToString();
                }
                if (Mydata.IsSet("saleAmount") == true && Mydata.GetValue("saleAmount").ToString() != "")
                {
                    saleAmount = Mydata.GetValue("saleAmount").ToString();
                }
                else
                {
                    saleAmount = "";
                }
                if (Mydata.IsSet("cardBillNo") == true && Mydata.GetValue("cardBillNo").ToString() != "")
                {
                    cardBillNo = Mydata.GetValue("cardBillNo").ToString();
                }
                else
                {
                    cardBillNo = "";
                }
                // Example: saleAmount "-30" gives money 30.00 in the body.
                string absSaleAm = string.Format("{0:F2}", Math.Abs(double.Parse(saleAmount)));
                sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members/savingsPayRefundByOrderNum";
                param = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"money\":" + absSaleAm + ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"organizationCode\":\"" + config.OrganizationCode
                + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\"}";
                Global.log4.Debug("[会员储值退款]参数:" + param);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Post(param, sURL, config.timeOut);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[会员储值退款]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[会员储值退款]结果:" + rtnStr);
                JObject jStr1 = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr1, "code") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[会员储值退款]错误：返回数据格式错误(code)。");
                    return rtnStr;
                }
                // Same rule as the pay method: codes other than "200000" give a "-1" error string,
                // taken from message or a fixed text.
                if (jStr1["code"].ToString().CompareTo("200000") != 0)
                {
                    if (MyUtil.CheckJsonKey(jStr1, "message") == true)
                        info = jStr1["message"].ToString();
                    else
                        info = "通讯错误，支付失败";

                    rtnStr = MyUtil.GetErrorStr("-1", info);
                    Global.log4.Error("[会员储值退款]--返回结果:" + rtnStr);
                    return rtnStr;
                }
                else
                {
                    if (MyUtil.CheckJsonKey(jStr1, "data") == false)
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[会员储值退款]错误：返回数据格式错误(data)。");
                        Global.log4.Error("[会员储值退款]--返回结果:" + rtnStr);
                        return rtnStr;
                    }

                    // Success needs data equal to "SUCCESS"; anything else is reported as inner
                    // code "-1" inside a "0" envelope.
                    if (jStr1["data"].ToString().CompareTo("SUCCESS") == 0)
                    {
                        JObject jResult = new JObject();
                        JArray _returnJsonArray = new JArray();
                        jResult.Add("code", "0");
                        jResult.Add("message", "");
                        _returnJsonArray.Add(jResult);

                        Global.log4.Debug("[会员储值退款]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                        return MyUtil.SetResultJson("0", "OK", _returnJsonArray);
                    }
                    else
                    {
                        JArray _returnJsonArray = new JArray();
                        JObject jResult = new JObject();
                        jResult.Add("code", "-1");
                        jResult.Add("message", jStr1["data"].ToString());
                        _returnJsonArray.Add(jResult);

                        Global.log4.Error("[会员储值退款]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                        return MyUtil.SetResultJson("0", "", _returnJsonArray);
                    }
                }
            }
            catch (Exception err)
            {
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[会员储值退款]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                // Unlike the pay method, the returned error string passes through
                // MyUtil.UnicodeToGB.
                return MyUtil.UnicodeToGB(rtnStr);
            }
        }

        /// <summary>
        /// Tops up stored value or reverses a top-up, using a PUT rather than a POST. A missing or
        /// empty correctFlag sends a recharge with tradeNo as id and the absolute operAmt. Any
        /// other value calls fallbackRecharge with only the id and the card. Every return value
        /// passes through MyUtil.UnicodeToGB, and a "200000" reply is accepted without checking
        /// data.
        /// </summary>
        public string MemberStoreRecharge(String sparams)
        {
            string sURL, param, info, cardNo, tradeNo, storeNo, operAmt, operUser, correctFlag;
            string rtnStr;
            // logstr labels log lines with the recharge or reversal name; both branches set it
            // before it is used.
            string logstr = "";

            Cymedor2oConfig config = new Cymedor2oConfig();
            rtnStr =  MyUtil.GetErrorStr("SYSTEM_ERROR","系统异常:[会员储值充值]");

            try
            {
                JArray jStr = JArray.Parse(sparams);

                MyData Mydata = new MyData();
                Mydata.FromJsonStr(jStr[0].ToString());

                if (Mydata.IsSet("cardNo") == true && Mydata.GetValue("cardNo").ToString() != "")
                {
                    cardNo = Mydata.GetValue("cardNo").ToString();
                }
                else
                {
                    cardNo = "";
                }

                if (Mydata.IsSet("tradeNo") == true && Mydata.GetValue("tradeNo").ToString() != "")
                {
                    tradeNo = Mydata.GetValue("tradeNo").ToString();
                }
                else
                {
                    tradeNo = "";
                }
                

                if (Mydata.IsSet("storeId") == true && Mydata.GetValue("storeId").ToString() != "")
                {
                    storeNo = Mydata.GetValue("storeId").ToString();
                }
                if (Mydata.IsSet("operAmt") == true && Mydata.GetValue("operAmt").ToString() != "")
                {
                    operAmt = Mydata.GetValue("operAmt").ToString();
                }
                else
                {
                    operAmt = "";
                }

                if (Mydata.IsSet("operUser") == true && Mydata.GetValue("operUser").ToString() != "")
                {
                    operUser = Mydata.GetValue("operUser").ToString();
                }

                if (Mydata.IsSet("correctFlag") == true)
                {
                    correctFlag = Mydata.GetValue("correctFlag").ToString();
                }
                else
                {
                    correctFlag = "";
                }
                // An absent or empty correctFlag means a recharge.
                if (correctFlag == "")
                {
                    correctFlag = "0";
                }
                // This formatting runs for both paths, so operAmt is required even for a reversal,
                // which does not send it; an empty value throws into the catch. Example: "-100"
                // becomes "100.00".
                operAmt = string.Format("{0:F2}", Math.Abs(double.Parse(operAmt)));
                if (correctFlag == "0")
                {
                    sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members/recharge";
                    logstr = "[会员储值充值]";
                    // customerTotalAmount is the absolute amount. The id is the caller's tradeNo,
                    // the same key the reversal sends.
                    param = "{\"id\":" + JsonConvert.ToString(tradeNo) + ",\"customerTotalAmount\":" + operAmt + "" +
               ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"organizationCode\":\"" + config.OrganizationCode
               + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\"}";
                }
                else
                {
                    sURL = config.memberUrl + "/member-service/api" + config.erpVersion + "/members/fallbackRecharge";
                    logstr = "[会员储值充值冲正]";
                    // The reversal body carries only the trade id, the card and the configured
                    // codes, with no amount.
                    param = "{\"id\":" + JsonConvert.ToString(tradeNo) + "" +
                            ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"organizationCode\":\"" + config.OrganizationCode
                         + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\"}";
                }
                Global.log4.Debug(logstr + "参数:" + param + " -->url:" + sURL);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();

                // This is a PUT, whereas the stored-value pay and refund calls use POST.
                rtnStr = http.Put(param, sURL, config.timeOut);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告"+logstr+"调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug(logstr+"结果:" + MyUtil.UnicodeToGB(rtnStr));
                JObject jStr1 = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr1, "code") == false)
                {
                        rtnStr = MyUtil.UnicodeToGB(MyUtil.GetErrorStr("-1", logstr+"错误：返回数据格式错误(code)。"));
                        //登录日志
                        return MyUtil.UnicodeToGB(rtnStr);
                }
                // For a recharge, any code other than "200000" is a failure. For a reversal, two
                // failure replies are still turned into success results.
                if (jStr1["code"].ToString().CompareTo("200000") != 0)
                {


                    //充值撤销：平台记录已冲正但返回(500)系统故障时，按成功处理
                    if (correctFlag != "0" && rtnStr.IndexOf("(500) 内部服务器错误") > 0 && jStr1["code"].ToString().CompareTo("-1") == 0)
                    {
                        // All three conditions are needed: a reversal, code "-1", and the error
                        // text found past the first character of the raw reply. The position test,
                        // IndexOf > 0, holds for any JSON object text, since that starts with "{".
                        JObject jResult =new JObject();
                        JArray _returnJsonArray = new JArray();
                        jResult.Add("code", "0");
                        jResult.Add("message", "");
                        _returnJsonArray.Add(jResult);
                        //登录日志
                        Global.log4.Debug(logstr +"--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                        return MyUtil.UnicodeToGB(MyUtil.SetResultJson("0", "OK", _returnJsonArray));
                       
                    }
                    else if (correctFlag != "0" && jStr1["code"].ToString().CompareTo("210500") == 0)
                    {
                        
                        // A reversal answered with code "210500" is also reported as success, with
                        // the same result shape as a normal success.
                        JObject jResult = new JObject();
                        JArray _returnJsonArray = new JArray();
                        jResult.Add("code", "0");
                        jResult.Add("message", "");
                        _returnJsonArray.Add(jResult);
                        //登录日志
                        Global.log4.Debug(logstr + "--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                        return MyUtil.UnicodeToGB(MyUtil.SetResultJson("0", "OK", _returnJsonArray));

                    }
                    else
                    {
                        // Remaining failures use the reply's message, or a fixed fallback text,
                        // under code "-1".
                        if (MyUtil.CheckJsonKey(jStr1, "message") == true)
                            info = jStr1["message"].ToString();
                        else
                            info = "通讯错误，充值失败";

                        rtnStr = MyUtil.GetErrorStr("-1", info);

                        Global.log4.Error(logstr+"--返回结果:" + MyUtil.UnicodeToGB(rtnStr));
                        return MyUtil.UnicodeToGB(rtnStr);
                    }
                }
                else
                {
                        // Success rests on "200000" alone; unlike the pay calls, data is not
                        // checked, and nothing is logged on this path.
                        JObject jResult = new JObject();
                        JArray _returnJsonArray = new JArray();
                        jResult.Add("code", "0");
                        jResult.Add("message", "");
                        _returnJsonArray.Add(jResult);
                        return MyUtil.UnicodeToGB(MyUtil.SetResultJson("0", "OK", _returnJsonArray));
                }
            }
            catch (Exception err)
            {
                // The catch label always names the recharge, even when a reversal failed.
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[会员储值充值]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return MyUtil.UnicodeToGB(rtnStr);
            }
        }


        /* 优惠券   */
        public string CouponInfoQuery(String couponNo)
        {
            // Checks whether a coupon is usable with a GET to couponInfo/isuse, sending money=1 as
            // a fixed value. The reply is passed through MyUtil.UnicodeToGB before parsing. Both
            // outcomes return an envelope with code "0" holding one item whose own code and data
            // carry the real result: a one-coupon list on success, or the reason on refusal.
            Cymedor2oConfig config = new Cymedor2oConfig();
            string rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[券信息查询]");

            try
            {
                string sURL;
                sURL = config.memberUrl + "/coupon-service/api" + config.erpVersion + "/couponInfo/isuse";
                sURL = sURL + "?couponNo=" + couponNo + "&money=1";
                //登录日志
                Global.log4.Debug("[券信息查询]参数:" + sURL);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Get(sURL);

                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[券信息查询]调用耗时超过5秒:" + spanTime.ToString());
                }

                rtnStr = MyUtil.UnicodeToGB(rtnStr);
                //登录日志
                Global.log4.Debug("[券信息查询]结果:" + rtnStr);

                JObject jStr = JObject.Parse(rtnStr);
                // When the isuse check fails, a reply that passes both the code and message checks
                // is reported with the server message; any other shape is a format error.
                if (MyUtil.CheckJsonKey(jStr, "isuse") == false)
                {
                    if (MyUtil.CheckJsonKey(jStr, "code") == true && MyUtil.CheckJsonKey(jStr, "message") == true)
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[券信息查询]错误：" + jStr["message"].ToString());
                        return rtnStr;
                    }
                    rtnStr = MyUtil.GetErrorStr("-1", "[券信息查询]错误：返回数据格式错误(isuse)。");
                    return rtnStr;
                }
                // Lower-casing accepts a JSON boolean true, whose text is "True". Any other value,
                // including false, is treated as unusable.
                if (jStr["isuse"].ToString().ToLower().Equals("true"))
                {
                    JObject jCoupon = new JObject();
                    // couponInfo and its couponNo, couponStatus and facevalue fields are read
                    // without key checks and throw into the catch if missing.
                    JObject jCouponInfo = jStr["couponInfo"].ToObject<JObject>();
                    jCoupon.Add("code", "0");
                    jCoupon.Add("message", "");
                    jCoupon.Add("couponNo", jCouponInfo["couponNo"].ToString());
                    // vltrtype is a fixed value, and denomination takes the platform's facevalue.
                    jCoupon.Add("vltrtype", "1");
                    jCoupon.Add("couponStatus", jCouponInfo["couponStatus"].ToString());
                    jCoupon.Add("denomination", jCouponInfo["facevalue"].ToString());

                    JArray jCouponList = new JArray();
                    jCouponList.Add(jCoupon);

                    // The result has two levels: the envelope array holds one item with code,
                    // message and data, and data holds the coupon list.
                    JArray jArrVltItem = new JArray();
                    JObject jStrVltItem = new JObject();
                    jStrVltItem.Add("code", "0");
                    jStrVltItem.Add("message", "");
                    jStrVltItem.Add("data", jCouponList);
                    jArrVltItem.Add(jStrVltItem);

                    //登录日志
                    Global.log4.Debug("[券信息查询]--返回结果:" + MyUtil.SetResultJson("0", "", jArrVltItem));
                    return MyUtil.SetResultJson("0", "OK", jArrVltItem);
                }
                else
                {
                    // The refusal item mirrors that nesting with code "-1" at both levels. The
                    // reply's reason becomes the outer message, and the inner message is empty; a
                    // missing reason throws into the catch.
                    JArray jArrErr = new JArray();
                    JObject jStrErr = new JObject();
                    JObject jStrErr1 = new JObject();
                    jStrErr.Add("code", "-1");
                    jStrErr.Add("message", "");
                    jArrErr.Add(jStrErr);

                    JArray jArrVltItem = new JArray();
                    jStrErr1.Add("code", "-1");
                    jStrErr1.Add("message", jStr["reason"].ToString());
                    jStrErr1.Add("data", jArrErr);

                    jArrVltItem.Add(jStrErr1);

                    //登录日志
                    Global.log4.Error("[券信息查询]--返回结果:" + MyUtil.SetResultJson("0", "", jArrVltItem));
                    return MyUtil.SetResultJson("0", "", jArrVltItem);
                }
            }
            catch (Exception err)
            {
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);

                //登录日志
                Global.log4.Error("[券信息查询]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return rtnStr;
            }
        }

        /// <summary>
        /// Writes off one or more coupons in a single PUT. sparams is a JSON array with one element
        /// per coupon. Each couponNo is escaped with JsonConvert.ToString and joined into
        /// couponCodeList. cardBillNo is taken from the last element, since each pass overwrites
        /// it. Success is a reply status of true; otherwise loserReason becomes the message of an
        /// inner "-1" item.
        /// </summary>
        public string CouponVerification(String sparams)
        {
            Cymedor2oConfig config = new Cymedor2oConfig();
            string rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[券核销]");

            string strVltData, couponNo, strVltInfo, cardBillNo;
            strVltData = "";
            cardBillNo = "";
            strVltInfo = "";
            try
            {
                JArray jsonArr = JArray.Parse(sparams);
                // Example: elements with couponNo "A1" and "B2" build "\"A1\",\"B2\"," before the
                // trailing comma is cut.
                for (int i = 0; i < jsonArr.Count; i++)
                {
                    MyData Mydata = new MyData();
                    Mydata.FromJsonStr(jsonArr[i].ToString());

                    if (Mydata.GetValue("couponNo").ToString() == null)
                    {
                        couponNo = "";
                    }
                    else
                    {
                        couponNo = Mydata.GetValue("couponNo").ToString();
                    }
                    if (Mydata.IsSet("cardBillNo") == true && Mydata.GetValue("cardBillNo").ToString() != "")
                    {
                        cardBillNo = Mydata.GetValue("cardBillNo").ToString();
                    }
                    else
                    {
                        cardBillNo = "";
                    }

                    strVltData = strVltData + JsonConvert.ToString(couponNo) + ",";
                }
                // An empty array leaves strVltData empty, so the body sends an empty
                // couponCodeList and an empty orderId.
                if (strVltData.Length > 0)
                {
                    strVltData = strVltData.Substring(0, strVltData.Length - 1);
                }
                string sURL;
                sURL = config.memberUrl + "/coupon-service/api" + config.erpVersion + "/couponInfo/couponsWriteOff";
                // channel and terminal come from config; this body has no organization code,
                // unlike the member and stored-value bodies.
                strVltInfo = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"couponCodeList\":[" + strVltData + "],\"channel\":\"" + config.Channel + "\",\"terminal\":\"" + config.Terminal + "\" }";
                //登录日志
                Global.log4.Debug("[券核销]参数:" + strVltInfo);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                // The reply is passed through MyUtil.UnicodeToGB before parsing, so both the
                // logged and the parsed text are the converted form.
                rtnStr = http.Put(strVltInfo, sURL, config.timeOut);
                rtnStr = MyUtil.UnicodeToGB(rtnStr);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[券核销]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[券核销]结果:" + rtnStr);

                JObject myJson = JObject.Parse(rtnStr);
                // A failed status check is a format error with code "-1".
                if (MyUtil.CheckJsonKey(myJson, "status") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[券核销]错误：返回数据格式错误(status 缺失)。");
                    return rtnStr;
                }
                // Only status text "true", in any letter case, counts as success. A missing
                // loserReason on refusal throws into the catch.
                if (myJson["status"].ToString().ToLower().Equals("true"))
                {
                    JObject jResult = new JObject();
                    JArray _returnJsonArray = new JArray();
                    jResult.Add("code", "0");
                    jResult.Add("message", "");
                    _returnJsonArray.Add(jResult);

                    //登录日志
                    Global.log4.Debug("[券核销]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                    return MyUtil.SetResultJson("0", "OK", _returnJsonArray);
                }
                else
                {
                    JArray _returnJsonArray = new JArray();
                    JObject jResult = new JObject();
                    jResult.Add("code", "-1");
                    jResult.Add("message", myJson["loserReason"].ToString());
             
                    _returnJsonArray.Add(jResult);
                    //登录日志
                    Global.log4.Error("[券核销]--返回结果:" + MyUtil.SetResultJson("0", "", _returnJsonArray));
                    return MyUtil.SetResultJson("0", "", _returnJsonArray);
                }
            }
            catch (Exception err)
            {
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[券核销]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return rtnStr;
            }
        }

        /* 会员券列表   */
        public string CouponInfoList(String cardNo) 
        {
            // Lists a card's coupons with a GET filtered by type=01 and couponStatus=1. It returns
            // the converted reply text itself rather than a reshaped result.
            Cymedor2oConfig config = new Cymedor2oConfig();
            string rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员券列表]");

            try
            {
                string sURL;
                sURL = config.memberUrl + "/coupon-service/api" + config.erpVersion + "/couponInfo";
                sURL = sURL + "?cardNumber=" + cardNo + "&type=01&couponStatus=1";
                //登录日志
                Global.log4.Debug("[会员券列表]参数:" + sURL);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Get(sURL);
                rtnStr = MyUtil.UnicodeToGB(rtnStr);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[会员券列表]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[会员券列表]结果:" + rtnStr);

                // The parse only checks that the reply is a JSON object; anything else throws, and
                // the catch returns a "-1" error string.
                JObject jStr = JObject.Parse(rtnStr);
                return rtnStr;
            }
            catch (Exception err)
            {
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);

                //登录日志
                Global.log4.Error("[会员券列表]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return rtnStr;
            }
        }

        /* 礼品卡   */
        public string GiftCardQuery(String cardNo)
        {
            // Looks up a gift card by number and reshapes the first record. A positive total
            // returns an envelope holding one item whose data lists the card with its status,
            // balance and member id, with the card's statusName in message. Zero or a negative
            // total returns a code "1" not-found item inside an envelope whose code is "0".
            Cymedor2oConfig config = new Cymedor2oConfig();
            string rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[礼品卡信息查询]");

            try
            {
                string sURL;
                sURL = config.memberUrl + "/sale-service/api" + config.erpVersion + "/giftCards";
                sURL = sURL + "?cardNumber=" + cardNo;
                //登录日志
                Global.log4.Debug("[礼品卡信息查询]参数:" + sURL);

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Get(sURL);
                rtnStr = MyUtil.UnicodeToGB(rtnStr);

                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[礼品卡信息查询]调用耗时超过5秒:" + spanTime.ToString());
                }
                //登录日志
                Global.log4.Debug("[礼品卡信息查询]结果:" + rtnStr);

                JObject jStr = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr, "total") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡信息查询]错误：返回数据格式错误(total)。");
                    return rtnStr;
                }
                // total must fit a short; larger or non-integer values throw into the catch.
                if (short.Parse(jStr["total"].ToString()) > 0)
                {
                    JObject jGiftCard = new JObject();
                    JArray jData = JArray.Parse(jStr["data"].ToString());

                    jGiftCard.Add("code", "0");
                    // statusName, cardNumber, status, balance and memberId are read without key
                    // checks and throw into the catch if missing.
                    jGiftCard.Add("message", jData[0]["statusName"].ToString());
                    jGiftCard.Add("cardNo", jData[0]["cardNumber"].ToString());
                    jGiftCard.Add("status", jData[0]["status"].ToString());
                    jGiftCard.Add("balance", jData[0]["balance"].ToString());
                    jGiftCard.Add("memberId", jData[0]["memberId"].ToString());

                    JArray jGiftCardList = new JArray();
                    jGiftCardList.Add(jGiftCard);

                    JArray jArrGift = new JArray();
                    JObject jStrGift = new JObject();

                    jStrGift.Add("code", "0");
                    jStrGift.Add("message", "");
                    jStrGift.Add("data", jGiftCardList);
                    jArrGift.Add(jStrGift);

                    Global.log4.Debug("[礼品卡信息查询]--返回结果:" + MyUtil.SetResultJson("0", "", jArrGift));
                    return MyUtil.SetResultJson("0", "OK", jArrGift);
                }
                else
                {
                    // The not-found result repeats the same code and message at both levels of the
                    // nesting.
                    JArray jArrErr = new JArray();
                    JObject jStrErr = new JObject();
                    JObject jStrErr1 = new JObject();
                    jStrErr.Add("code", "1");
                    jStrErr.Add("message", "没有查找到符合条件的数据。");
                    jArrErr.Add(jStrErr);

                    JArray jArrGift = new JArray();
                    jStrErr1.Add("code", "1");
                    jStrErr1.Add("message", "没有查找到符合条件的数据。");
                    jStrErr1.Add("data", jArrErr);

                    jArrGift.Add(jStrErr1);

                    //登录日志
                    Global.log4.Error("[礼品卡信息查询]--返回结果:" + MyUtil.SetResultJson("0", "", jArrGift));
                    return MyUtil.SetResultJson("0", "", jArrGift);
                }
            }
            catch (Exception err)
            {

                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[礼品卡信息查询]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return rtnStr;
            }
        }

        /// <summary>
        /// Pays with or reverses a gift card. Unlike the stored-value calls, sparams is a JSON
        /// object, and the fields come from the first element of its itemList array. A missing or
        /// empty correctFlag posts to payGitCard, and any other value posts to refundByOrderNum;
        /// both send the absolute operAmt. Success needs code "200000" and data "SUCCESS", and
        /// every failure returns a "-1" error string.
        /// </summary>
        public string GiftCardPay(String sparams)
        {
            Cymedor2oConfig config = new Cymedor2oConfig();
            string rtnStr = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[礼品卡支付]");

            //日志
            Global.log4.Debug("[礼品卡支付]入参:" + sparams);
            string cardNo, gftCardMoney, memberId, sURL, absSaleAm, cardBillNo, param, correctFlag;

            try
            {
                param = "";
                // A missing itemList makes ToString throw, and an empty itemList makes the
                // first-element access throw; both end in the catch.
                JObject jStr = JObject.Parse(sparams);
                string s = jStr["itemList"].ToString();
                JArray jStr2 = JArray.Parse(s);

                MyData Mydata = new MyData();
                Mydata.FromJsonStr(jStr2[0].ToString());

                cardNo = ((Mydata.IsSet("cardNo") == true) ? Mydata.GetValue("cardNo").ToString() : "");
                gftCardMoney = ((Mydata.IsSet("operAmt") == true) ? Mydata.GetValue("operAmt").ToString() : "");
                // A space after the first character splits cardNo: the text before it stays the
                // card number, and the text after it becomes memberId, overriding any memberId
                // field. Example: "G100 M7" gives card "G100" and member "M7". A leading space
                // does not split, since IndexOf must be above 0.
                if (cardNo.IndexOf(" ") > 0)
                {
                    memberId = cardNo.Substring(cardNo.IndexOf(" ") + 1);
                    cardNo = cardNo.Substring(0, cardNo.IndexOf(" "));
                }
                else
                {
                    memberId = ((Mydata.IsSet("memberId") == true) ? Mydata.GetValue("memberId").ToString() : "");
                }

                cardBillNo = ((Mydata.IsSet("cardBillNo") == true) ? Mydata.GetValue("cardBillNo").ToString() : "");

                correctFlag = ((Mydata.IsSet("correctFlag") == true) ? Mydata.GetValue("correctFlag").ToString() : "");
                if (correctFlag == "")
                {
                    correctFlag = "0";
                }
                // operAmt is required on both paths, since empty or non-numeric text throws into
                // the catch. The absolute value with two decimals is sent as payMoney and
                // salePrice, or as money for a reversal.
                absSaleAm = string.Format("{0:F2}", Math.Abs(double.Parse(gftCardMoney)));
                if (correctFlag.CompareTo("0") == 0)
                {
                    sURL = config.memberUrl + "/sale-service/api" + config.erpVersion + "/giftCardPayment/payGitCard";
                    // memberId is sent as a JSON string and may be empty; point and growth accrual
                    // are switched off.
                    param = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"payMoney\":" + absSaleAm + ",\"salePrice\":" + absSaleAm
                            + ",\"cardNumber\":" + JsonConvert.ToString(cardNo) + ",\"pointAdd\":false,\"organizationCode\":\"" + config.OrganizationCode
                                + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\",\"growthAdd\":false,\"usePoint\":0,\"memberId\":" + JsonConvert.ToString(memberId) + "}";
                    Global.log4.Debug("[礼品卡支付]参数:" + param);
                }
                else //撤销
                {
                    sURL = config.memberUrl + "/sale-service/api" + config.erpVersion + "/giftCardPayment/refundByOrderNum";
                    param = "{\"orderId\":" + JsonConvert.ToString(cardBillNo) + ",\"money\":" + absSaleAm + ",\"memberCard\":" + JsonConvert.ToString(cardNo) + ",\"organizationCode\":\"" + config.OrganizationCode
                    + "\",\"channelsCode\":\"" + config.Channel + "\",\"terminalsCode\":\"" + config.Terminal + "\",\"memberId\":" + JsonConvert.ToString(memberId) + "}";
                    Global.log4.Debug("[礼品卡退款]参数:" + param);
                }

                DateTime nowTime = DateTime.Now;
                HttpService http = new HttpService();
                rtnStr = http.Post(param, sURL, config.timeOut);
                int spanTime = MyUtil.DateTimeSpan(nowTime, DateTime.Now);
                if (spanTime > 5000)
                {
                    Global.log4.Debug("警告[礼品卡支付]调用耗时超过5秒:" + spanTime.ToString());
                }
                // The reply is converted with MyUtil.UnicodeToGB before it is logged and parsed.
                rtnStr = MyUtil.UnicodeToGB(rtnStr);
                //登录日志
                Global.log4.Debug("[礼品卡支付]结果:" + rtnStr);
                JObject jStr1 = JObject.Parse(rtnStr);
                if (MyUtil.CheckJsonKey(jStr1, "code") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误：返回数据格式错误(code)。");
                    Global.log4.Error("[礼品卡支付]错误：返回数据格式错误(code)。");
                    return rtnStr;
                }
                // A failing code uses the reply's message when that check passes; the fallback
                // reuses the (code) format-error wording.
                if (jStr1["code"].ToString() != "200000")
                {
                    if (MyUtil.CheckJsonKey(jStr1, "message") == true)
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误：" + jStr1["message"].ToString());
                    }
                    else
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误：返回数据格式错误(code)。");
                    }
                    Global.log4.Error("[礼品卡支付]错误：" + rtnStr);
                    return rtnStr;
                }
                if (MyUtil.CheckJsonKey(jStr1, "data") == false)
                {
                    rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误：返回数据格式错误(data)。");
                    Global.log4.Error("[礼品卡支付]错误：返回数据格式错误(data)。");
                    return rtnStr;
                }

                // data other than "SUCCESS" reports detail when that check passes, and a generic
                // error otherwise.
                if (jStr1["data"].ToString() != "SUCCESS")
                {
                    if (MyUtil.CheckJsonKey(jStr1, "detail") == true)
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误：" + jStr1["detail"].ToString());
                    }
                    else
                    {
                        rtnStr = MyUtil.GetErrorStr("-1", "[礼品卡支付]错误.");
                    }
                    Global.log4.Error("[礼品卡支付]错误：" + rtnStr);
                    return rtnStr;
                }
                else
                {
                    // The success item itself carries message "OK". The logged envelope has an
                    // empty message, while the returned one has "OK".
                    JArray _result = new JArray();
                    JObject jResult = new JObject();
                    jResult.Add("code", "0");
                    jResult.Add("message", "OK");
                    _result.Add(jResult);
                    //登录日志
                    Global.log4.Debug("[礼品卡支付]结果:" + rtnStr);
                    Global.log4.Debug("[礼品卡支付]--返回结果:" + MyUtil.SetResultJson("0", "", _result));
                    return MyUtil.SetResultJson("0", "OK", _result);
                }
            }
            catch (Exception err)
            {
                // Any exception, including bad input JSON, returns a "-1" error string that is not
                // passed through MyUtil.UnicodeToGB.
                rtnStr = MyUtil.GetErrorStr("-1", err.Message);
                //登录日志
                Global.log4.Error("[礼品卡支付]--返回结果:" + MyUtil.UnicodeToGB(rtnStr.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return rtnStr;
            }
        }
    }
}
