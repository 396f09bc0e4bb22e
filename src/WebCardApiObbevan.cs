/*
 * Turns card, stored-value, coupon and payment requests into T-SQL text, runs it through
 * DBOperation, and returns the database's JSON reply inside the MyUtil result envelope.
 * Single-value queries pass the caller's string straight into a query or procedure call and read
 * back one record. Batch operations parse a JSON array, build one procedure call per element, and
 * hand the whole list to ExecuteSqlWithTran in a single call. Every text argument goes through
 * SqlText and every numeric argument through SqlNumber or SqlNegative before it is spliced into a
 * command. The class holds no state, and each method opens and disposes its own DBOperation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace ZenriVel
{
    /// <summary>
    /// Each public method returns a JSON string: on success SetResultJson with code "0", and in the
    /// methods that catch exceptions, GetErrorStr with code "-1" and the exception message.
    /// </summary>
    public class WebCardApiObbevan
    {
        /// <summary>
        /// 会员查询
        /// </summary>
        public string MemberInfoQuery(string sparams)
        {
                // The procedure name leads the batch without EXECUTE, which T-SQL accepts only for
                // the first statement. The card parameter is quoted text with its single quotes
                // doubled.
                string sql =  " psal_card_info_query '" + SqlText(sparams) + "'";
            Global.log4.Info("[会员查询]入参:" + sparams);
            DBOperation db = new DBOperation();
            // The reply must be the text of one JSON object, because JObject.Parse below throws on
            // an array or on malformed text.
            string sResult = db.GetMultiColumnRecord(sql); 
            Global.log4.Info("[会员查询]resutl:" + sResult);
            db.Dispose();
            // The single record is wrapped in a one-element array to match the shape the other
            // methods return. This method has no catch, so a database or parse failure reaches the
            // caller as an exception.
            JArray jarrResult = new JArray();
            JObject jResult = JObject.Parse(sResult);
            jarrResult.Add(jResult);

            return MyUtil.SetResultJson("0", "", jarrResult);        
        }

        /// <summary>
        /// 会员积分增加
        /// </summary>
        /// <param name="cardNo">会员卡号</param>
        /// <param name="useType">卡账户类型</param>
        /// <param name="storeId">门店编码</param>
        /// <param name="Integral">积分值</param>
        /// <param name="tradeNo">交易订单号</param>
        /// <param name="operUser">操作员</param>
        /// <param name="posNo">pos机号</param>
        /// <param name="cardBillNo">会员操作流水号</param>
        /// <param name="correctFlag">是否冲正</param>
        public string MemberPointAdd(string cardNo, string useType, string storeId, string Integral, string tradeNo, string operUser, string posNo, string cardBillNo, string correctFlag)
        {
            // The fifth argument is the fixed literal '7'. Integral and correctFlag go unquoted
            // through SqlNumber, so "15" is sent as 15, while "abc" or "" becomes NULL.
            string sql = "execute psal_save_card_reco_webservice '" + SqlText(cardNo) + "','" + SqlText(useType) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "','7'," + SqlNumber(Integral) + ",'" + SqlText(operUser) + "','" + SqlText(cardBillNo) + "'," + SqlNumber(correctFlag);
            // ExecuteSqlWithTran takes a list of commands, so the one call is wrapped in a list.
            List<string> listCmd = new List<string>();
            listCmd.Add(sql);
            Global.log4.Debug("[会员加积分]SQL命令:" + sql);
            DBOperation db = new DBOperation();
            string sResult = db.ExecuteSqlWithTran(listCmd);
            Global.log4.Info("[会员加积分]结果:"+sResult);
            db.Dispose();
            JArray jarrResult = new JArray();
            // The transaction call's reply must also parse as a single JSON object.
            JObject jResult = JObject.Parse(sResult);
            jarrResult.Add(jResult);

            return MyUtil.SetResultJson("0", "", jarrResult);
        }


        /// <summary>
        /// 会员积分减少
        /// </summary>
        /// <param name="cardNo">会员卡号</param>
        /// <param name="useType">卡账户类型</param>
        /// <param name="storeId">门店编码</param>
        /// <param name="Integral">积分值</param>
        /// <param name="tradeNo">交易订单号</param>
        /// <param name="operUser">操作员</param>
        /// <param name="posNo">pos机号</param>
        /// <param name="cardBillNo">会员操作流水号</param>
        /// <param name="correctFlag">是否冲正</param>
        public string MemberPointReduce(string cardNo, string useType, string storeId, string Integral, string tradeNo, string operUser, string posNo, string cardBillNo,string correctFlag)
        {
            // The reduction is the same call as MemberPointAdd with the points negated, so
            // Integral 100 is stored as -100.
            string sql = "execute psal_save_card_reco_webservice '" + SqlText(cardNo) + "','" + SqlText(useType) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "','7'," + SqlNegative(Integral) + ",'" + SqlText(operUser) + "','" + SqlText(cardBillNo) + "'," + SqlNumber(correctFlag);
            // Same one-command list and reply handling as MemberPointAdd; only the signed points
            // value differs.
            List<string> listCmd = new List<string>();
            listCmd.Add(sql);
            Global.log4.Debug("[会员减积分]SQL命令:" + sql);
            DBOperation db = new DBOperation();
            string sResult = db.ExecuteSqlWithTran(listCmd);
            Global.log4.Info("[会员减积分]结果:" + sResult);
            db.Dispose();
            JArray jarrResult = new JArray();
            JObject jResult = JObject.Parse(sResult);
            jarrResult.Add(jResult);

            return MyUtil.SetResultJson("0", "", jarrResult);
        
        }

        /// <summary>
        /// 会员储值查询
        /// </summary>
        public string MemberStoreQuery(string sparams)
        {
            // Unlike the member query, this call carries an explicit EXECUTE, and it reads through
            // the same multi-column record path.
            string sql = "execute pandroid_get_member_info '" + SqlText(sparams) + "'";

            Global.log4.Info("[会员储值查询]入参:" + sparams);
            DBOperation db = new DBOperation();
            string sResult = db.GetMultiColumnRecord(sql);
            Global.log4.Info("[会员储值查询]resutl:" + sResult);
            db.Dispose();
            JArray jarrResult = new JArray();
            // A reply that is not a single JSON object throws here, and no catch covers this
            // method.
            JObject jResult = JObject.Parse(sResult);
            jarrResult.Add(jResult);

            return MyUtil.SetResultJson("0", "", jarrResult);
        }

        /// <summary>
        /// 会员储值退款
        /// </summary>
        public string MemberStoreRefund(string sparams)
        {
            // These hold one array element's fields at a time and are reassigned on every pass of
            // the loop.
            string sCardNo, sOperAmt, sTradeNo, sStoreID, sSql, sOperUser, sCorrect, sCardBillNo, strRes;
            List<string> listCmd = new List<string>();
            strRes = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值充值]");
            try
            {
                // sparams must be a JSON array of request objects. A bare object or malformed text
                // makes JArray.Parse throw, which the catch below turns into a "-1" reply.
                JArray jarrOrderObj = JArray.Parse(sparams);
                for (int i = 0; i < jarrOrderObj.Count; i++)
                {
                    MyData md = new MyData();
                    // Each element is serialized back to text and loaded into a fresh MyData, so
                    // no field carries over from the previous element.
                    md.FromJsonStr(jarrOrderObj[i].ToString());


                    // Each field falls back to "" when it is missing or its text is empty. Later
                    // rules then depend on those empty strings, for example the length checks that
                    // pick the procedure.
                    if (!md.IsSet("cardNo") || md.GetValue("cardNo").ToString() == "")
                    {

                        sCardNo = "";
                    }
                    else
                    {
                        sCardNo = md.GetValue("cardNo").ToString();
                    }
                    if (!md.IsSet("tradeNo") || md.GetValue("tradeNo").ToString() == "")
                    {

                        sTradeNo = "";
                    }
                    else
                    {
                        sTradeNo = md.GetValue("tradeNo").ToString();
                    }
                    if (!md.IsSet("storeId") || md.GetValue("storeId").ToString() == "")
                    {

                        sStoreID = "";
                    }
                    else
                    {
                        sStoreID = md.GetValue("storeId").ToString();
                    }
                    if (!md.IsSet("operAmt") || md.GetValue("operAmt").ToString() == "")
                    {

                        sOperAmt = "";
                    }
                    else
                    {
                        sOperAmt = md.GetValue("operAmt").ToString();
                    }
                    if (!md.IsSet("operUser") || md.GetValue("operUser").ToString() == "")
                    {

                        sOperUser = "";
                    }
                    else
                    {
                        sOperUser = md.GetValue("operUser").ToString();
                    }
                    if (!md.IsSet("correctFlag") || md.GetValue("correctFlag").ToString() == "")
                    {
                        sCorrect = "";
                    }
                    else
                    {
                        sCorrect = md.GetValue("correctFlag").ToString();
                    }
                    if (!md.IsSet("cardBillNo") || md.GetValue("cardBillNo").ToString() == "")
                    {
                        sCardBillNo = "";
                    }
                    else
                    {
                        sCardBillNo = md.GetValue("cardBillNo").ToString();
                    }

                    // The checkpay procedure is chosen only when cardBillNo has at least two
                    // characters and correctFlag is non-empty. cardBillNo "A" with correctFlag "1"
                    // therefore takes the other branch.
                    if (sCardBillNo.Length > 1 && sCorrect.Length > 0)
                    {
                        // For a refund the amount is negated, so an operAmt of 20 is recorded as
                        // -20 under operation kind '8'.
                        sSql = " psal_save_checkpay_webservice  '4','" + SqlText(sCardNo) + "','" + SqlText(sTradeNo) + "','" + SqlText(sStoreID) + "','8'," + SqlNegative(sOperAmt) + ",'" + SqlText(sOperUser) + "','" + SqlText(sCardBillNo) + "'," + SqlNumber(sCorrect);
                    }
                    else
                    {
                        // The fallback call has no bill number or correction flag; it passes '8'
                        // and a fixed -1 before the negated amount. An empty or non-numeric
                        // operAmt is sent as NULL.
                        sSql = " pandroid_card_oper_reco  '" + SqlText(sCardNo) + "','" + SqlText(sTradeNo) + "','" + SqlText(sStoreID) + "','8',-1," + SqlNegative(sOperAmt) + ",'" + SqlText(sOperUser) + "'";
                    }
                    
                    // Commands are collected rather than run one by one, so the whole array
                    // reaches the database in one ExecuteSqlWithTran call.
                    listCmd.Add(sSql);



                }

                DBOperation db = new DBOperation();
                // The joined text is built only for the debug log; the list itself is what is
                // executed. An empty array still reaches ExecuteSqlWithTran, with no commands in
                // it.
                string sqlCmd = string.Join(",", listCmd.ToArray());
                Global.log4.Debug("[会员储值退款]调用参数:" + sqlCmd);
                strRes = db.ExecuteSqlWithTran(listCmd);
                db.Dispose();

                Global.log4.Info("[会员储值退款]--返回结果:" + strRes);
                JArray jarrResult = new JArray();
                // The transaction reply must be one JSON object; otherwise the catch below returns
                // the parse error.
                JObject jResult = JObject.Parse(strRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                // This catch covers array parsing, the database call and reply parsing alike, and
                // replaces the default error text with the exception message.
                strRes = MyUtil.GetErrorStr("-1", er.Message);
                // Line breaks are removed so the error sits on one log line, and each % is doubled
                // before the text is converted and logged.
                Global.log4.Error("[会员储值退款]--返回结果:" + MyUtil.UnicodeToGB(strRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return strRes;
            }
        }

        /// <summary>
        /// 会员储值消费
        /// </summary>
        public string MemberStorePay(string sparams)
        {
            string sCardNo, sOperAmt, sTradeNo,sStoreID,sSql,sOperUser,sCorrect,sCardBillNo,strRes;
            List<string> listCmd = new List<string>();
            strRes = MyUtil.GetErrorStr("SYSTEM_ERROR", "系统异常:[会员储值消费]");
            try
            {
                JArray jarrOrderObj = JArray.Parse(sparams);
                for (int i = 0; i < jarrOrderObj.Count; i++)
                {
                    MyData md = new MyData();
                    md.FromJsonStr(jarrOrderObj[i].ToString());


                    if (!md.IsSet("cardNo") || md.GetValue("cardNo").ToString() == "")
                    {

                        sCardNo = "";
                    }
                    else
                    {
                        sCardNo = md.GetValue("cardNo").ToString();
                    }
                    if (!md.IsSet("tradeNo") || md.GetValue("tradeNo").ToString() == "")
                    {

                        sTradeNo = "";
                    }
                    else
                    {
                        sTradeNo = md.GetValue("tradeNo").ToString();
                    }
                    if (!md.IsSet("storeId") || md.GetValue("storeId").ToString() == "")
                    {

                        sStoreID = "";
                    }
                    else
                    {
                        sStoreID = md.GetValue("storeId").ToString();
                    }
                    if (!md.IsSet("operAmt") || md.GetValue("operAmt").ToString() == "")
                    {

                        sOperAmt = "";
                    }
                    else
                    {
                        sOperAmt = md.GetValue("operAmt").ToString();
                    }
                    if (!md.IsSet("operUser") || md.GetValue("operUser").ToString() == "")
                    {

                        sOperUser = "";
                    }
                    else
                    {
                        sOperUser = md.GetValue("operUser").ToString();
                    }
                    if (!md.IsSet("correctFlag") || md.GetValue("correctFlag").ToString() == "")
                    {
                        sCorrect = "";
                    }
                    else
                    {
                        sCorrect = md.GetValue("correctFlag").ToString();
                    }
                    if (!md.IsSet("cardBillNo") || md.GetValue("cardBillNo").ToString() == "")
                    {
                        sCardBillNo = "";
                    }
                    else
                    {
                        sCardBillNo = md.GetValue("cardBillNo").ToString();
                    }

                    // Same branch rule as the refund: a bill number longer than one character plus
                    // a non-empty correctFlag selects the checkpay procedure. Here the amount
                    // keeps its sign through SqlNumber.
                    if (sCardBillNo.Length > 1 && sCorrect.Length>0)
                    {
                        sSql = " psal_save_checkpay_webservice  '4','" + SqlText(sCardNo) + "','" + SqlText(sTradeNo) + "','" + SqlText(sStoreID) + "','8'," + SqlNumber(sOperAmt) + ",'" + SqlText(sOperUser) + "','" + SqlText(sCardBillNo) + "'," + SqlNumber(sCorrect);
                    }
                    else
                    {
                        // In this fallback the amount is spliced as quoted text through SqlText
                        // rather than checked as a number. "20" is sent as '20', and an empty
                        // operAmt as ''.
                        sSql = " pandroid_card_oper_reco  '" + SqlText(sCardNo) + "','" + SqlText(sTradeNo) + "','" + SqlText(sStoreID) + "','8',-1,'" + SqlText(sOperAmt) + "','" + SqlText(sOperUser) + "'";
                    }
                    listCmd.Add(sSql);



                }

                DBOperation db = new DBOperation();
                string sqlCmd =string.Join(",",listCmd.ToArray());
                // As in the refund, the comma-joined command text is only logged.
                Global.log4.Debug("[会员储值消费]调用参数:" + sqlCmd);
                strRes = db.ExecuteSqlWithTran(listCmd);
                db.Dispose();
                
                Global.log4.Info("[会员储值消费]--SQL结果:" + strRes);
                JArray jarrResult = new JArray();
                JObject jResult = JObject.Parse(strRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                strRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[会员储值消费]--返回结果:" + MyUtil.UnicodeToGB(strRes.Replace("\n", "").Replace("\r", "").Replace("%","%%")));
                return strRes;
            }
        }

        /// <summary>
        /// 会员卡记录的流水号生成
        /// </summary>
        public string MemberCardBillNo(string sparams)
        {
            string sRes;
            try
            {
                // Among bill numbers whose first 14 characters equal sparams, the query takes the
                // largest and returns its last six characters. For example, if the largest match
                // ends in 000123, the reply carries 000123. If nothing matches, it carries '0'.
                string sSql = string.Format(" select isnull(convert(varchar(6),right(max(vbillno),6)),'0') as cardbillno from cad_bill_reco where left(vbillno,14) = '{0}' ", SqlText(sparams));
                DBOperation db = new DBOperation();
                Global.log4.Debug("[会员卡记录流水号]调用参数:" + sSql);
                sRes = db.GetMultiColumnRecord(sSql);
                db.Dispose();
                Global.log4.Debug("[会员卡记录流水号]调用返回结果:" + MyUtil.UnicodeToGB(sRes));
                JArray jarrResult = new JArray();
                // The aggregate always yields exactly one row, so the reply parses as one object
                // even when no bill matches.
                JObject jResult = JObject.Parse(sRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                sRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[会员卡记录流水号]--返回结果:" + MyUtil.UnicodeToGB(sRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return sRes;
            }
        }


        /// <summary>
        /// 查询当天消费金额
        /// </summary>
        public string MemberTodayMagCardCost(string sparams)
        {
            string sRes;
            try
            {
                // The query sums nopramt times -idirect over today's rows of kind '8' for the
                // given card, where datediff in days equal to 0 means created today. A row with
                // nopramt 20 and idirect -1 adds 20. With no rows the sum is NULL and isnull
                // returns '0.00'.
                string sSql = string.Format("select isnull(convert(varchar(20),sum(nopramt * - idirect)), '0.00') as vvalue from cad_multi_reco where coperkind = '8' and vmulticardno = '{0}' and datediff(dd, dcreatetime, getdate()) = 0 ", SqlText(sparams));
                DBOperation db = new DBOperation();
                Global.log4.Debug("[当天消费金额]调用参数:" + sSql);
                sRes = db.GetMultiColumnRecord(sSql);
                db.Dispose();
                Global.log4.Debug("[当天消费金额]调用返回结果:" + MyUtil.UnicodeToGB(sRes));
                JArray jarrResult = new JArray();
                // Like the bill-number query, the aggregate returns one row, so a single object is
                // expected here.
                JObject jResult = JObject.Parse(sRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                sRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[当天消费金额]--返回结果:" + MyUtil.UnicodeToGB(sRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return sRes;
            }
        }

        /// <summary>
        /// 查询卡券信息
        /// </summary>
        /// <param name="couponNo">卡券编号</param>
        public string CouponInfoQuery(string couponNo)
        {
            string sRes;
            try
            {
                // A coupon matches only if one of the three status and amount conditions holds and
                // today falls inside the start-to-end window, both end days included. Rows with
                // iusestatus 4 report a negated denomination, so ncirculation 50 is returned as
                // -50. couponStatus is always reported as '1'.
                string sSql = string.Format("select vrecordno AS couponNo, cltrtype AS vltrtype,(ncirculation * case iusestatus when 4 then -1 else 1 END ) AS denomination,couponStatus = '1'  from bas_replace_amt  where ((iusestatus = 1 and nuseamt = 0) or (iusestatus = 4 and nuseamt != 0 ) OR ( iusestatus = 1 and nuseamt > 0 AND creptype = '2' ))     and datediff(day,dstartdate,getdate()) >= 0     and datediff(day,getdate(),denddate) >= 0     and vrecordno = '{0}' ", SqlText(couponNo));
                DBOperation db = new DBOperation();
                Global.log4.Debug("[查询券信息]调用参数:" + sSql);
                sRes = db.GetMultiColumnRecord(sSql);
                db.Dispose();
                Global.log4.Debug("[查询券信息]调用返回结果:" + MyUtil.UnicodeToGB(sRes));
                // Unlike the other queries, the raw reply text is passed to SetResultJson without
                // being parsed into a one-element array.
                return MyUtil.SetResultJson("0", "", sRes);
            }
            catch (Exception er)
            {
                sRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[查询券信息]--返回结果:" + MyUtil.UnicodeToGB(sRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return sRes;
            }
        }

        /// <summary>
        /// 卡券核销
        /// </summary>
        public string CouponVerification(string sparams)
        {
            string couponNo, operAmt, tradeNo, storeId, sSql, operUser, correct, cardBillNo, strRes;

            List<string> listCmd = new List<string>();

            try
            {
                JArray jarrOrderObj = JArray.Parse(sparams);
                for (int i = 0; i < jarrOrderObj.Count; i++)
                {
                    MyData md = new MyData();
                    md.FromJsonStr(jarrOrderObj[i].ToString());


                    if (md.GetValue("couponNo").ToString() == null)
                    {

                        couponNo = "";
                    }
                    else
                    {
                        couponNo = md.GetValue("couponNo").ToString();
                    }
                    if (!md.IsSet("tradeNo") || md.GetValue("tradeNo").ToString() == "")
                    {

                        tradeNo = "";
                    }
                    else
                    {
                        tradeNo = md.GetValue("tradeNo").ToString();
                    }
                    if (!md.IsSet("storeId") || md.GetValue("storeId").ToString() == "")
                    {

                        storeId = "";
                    }
                    else
                    {
                        storeId = md.GetValue("storeId").ToString();
                    }
                    if (!md.IsSet("operAmt") || md.GetValue("operAmt").ToString() == "")
                    {

                        operAmt = "";
                    }
                    else
                    {
                        operAmt = md.GetValue("operAmt").ToString();
                    }
                    if (!md.IsSet("operUser") || md.GetValue("operUser").ToString() == "")
                    {

                        operUser = "";
                    }
                    else
                    {
                        operUser = md.GetValue("operUser").ToString();
                    }
                    if (!md.IsSet("correctFlag") || md.GetValue("correctFlag").ToString() == "")
                    {
                        correct = "";
                    }
                    else
                    {
                        correct = md.GetValue("correctFlag").ToString();
                    }
                    if (!md.IsSet("cardBillNo") || md.GetValue("cardBillNo").ToString() == "")
                    {
                        cardBillNo = "";
                    }
                    else
                    {
                        cardBillNo = md.GetValue("cardBillNo").ToString();
                    }
                    // Coupon calls pass the fixed type '6' and an empty operation-kind argument.
                    // operAmt and correctFlag go through SqlNumber, so empty values become NULL.
                    sSql = " psal_save_checkpay_webservice  '6','" + SqlText(couponNo) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "',''," + SqlNumber(operAmt) + ",'" + SqlText(operUser) + "','" + SqlText(cardBillNo) + "'," + SqlNumber(correct);

                    // As in the card methods, every coupon in the array joins one command list
                    // that runs in a single call.
                    listCmd.Add(sSql);
                }

                DBOperation db = new DBOperation();
                string sqlCmd = string.Join(",", listCmd.ToArray());
                Global.log4.Debug("[券核销]调用参数:" + sqlCmd);
                strRes = db.ExecuteSqlWithTran(listCmd);
                db.Dispose();
                Global.log4.Info("[券核销]--返回结果:" + strRes);
                JArray jarrResult = new JArray();
                JObject jResult = JObject.Parse(strRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                strRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[券核销]--返回结果:" + MyUtil.UnicodeToGB(strRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return strRes;
            }
        }


        /// <summary>
        /// 校验类支付核销
        /// </summary>
        public string CheckPayVerification(string sparams)
        {
            string payType, cardNo, tradeNo, storeId, sSql, operUser, correct, cardBillNo, strRes,operAmt,operKind,operIncr;

            List<string> listCmd = new List<string>();

            try
            {
                JArray jarrOrderObj = JArray.Parse(sparams);
                for (int i = 0; i < jarrOrderObj.Count; i++)
                {
                    MyData md = new MyData();
                    md.FromJsonStr(jarrOrderObj[i].ToString());

                    // payType decides below which procedure is called and is also passed through
                    // as its first argument.
                    if (!md.IsSet("payType") || md.GetValue("payType").ToString() == "")
                    {

                        payType = "";
                    }
                    else
                    {
                        payType = md.GetValue("payType").ToString();
                    }
                    // The request key payKind fills operKind, which becomes the operation-kind
                    // argument of either procedure.
                    if (!md.IsSet("payKind") || md.GetValue("payKind").ToString() == "")
                    {

                        operKind = "";
                    }
                    else
                    {
                        operKind = md.GetValue("payKind").ToString();
                    }
                    if (md.GetValue("cardNo").ToString() == null)
                    {

                        cardNo = "";
                    }
                    else
                    {
                        cardNo = md.GetValue("cardNo").ToString();
                    }
                    if (!md.IsSet("tradeNo") || md.GetValue("tradeNo").ToString() == "")
                    {

                        tradeNo = "";
                    }
                    else
                    {
                        tradeNo = md.GetValue("tradeNo").ToString();
                    }
                    if (!md.IsSet("storeId") || md.GetValue("storeId").ToString() == "")
                    {

                        storeId = "";
                    }
                    else
                    {
                        storeId = md.GetValue("storeId").ToString();
                    }
                    // Unlike the other methods, a missing amount defaults to "0.00", so SqlNumber
                    // sends 0.00 rather than NULL.
                    if (!md.IsSet("operAmt") || md.GetValue("operAmt").ToString() == "")
                    {

                        operAmt = "0.00";
                    }
                    else
                    {
                        operAmt = md.GetValue("operAmt").ToString();
                    }
                    // operIncr gets the same "0.00" default and is used only by the payType "22"
                    // call.
                    if (!md.IsSet("operIncr") || md.GetValue("operIncr").ToString() == "")
                    {

                        operIncr = "0.00";
                    }
                    else
                    {
                        operIncr = md.GetValue("operIncr").ToString();
                    }
                    if (!md.IsSet("operUser") || md.GetValue("operUser").ToString() == "")
                    {

                        operUser = "";
                    }
                    else
                    {
                        operUser = md.GetValue("operUser").ToString();
                    }
                    if (!md.IsSet("correctFlag") || md.GetValue("correctFlag").ToString() == "")
                    {
                        correct = "";
                    }
                    else
                    {
                        correct = md.GetValue("correctFlag").ToString();
                    }
                    if (!md.IsSet("cardBillNo") || md.GetValue("cardBillNo").ToString() == "")
                    {
                        cardBillNo = "";
                    }
                    else
                    {
                        cardBillNo = md.GetValue("cardBillNo").ToString();
                    }
                   
                    // payType "22" selects a different procedure whose argument list inserts
                    // operIncr after the operator and before the bill number. Every other payType
                    // uses the common checkpay call.
                    if(payType=="22")
                    {
                        sSql = " psal_save_checkpay22_webservice '" + SqlText(payType) + "','" + SqlText(cardNo) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "','" + SqlText(operKind) + "'," + SqlNumber(operAmt) + ",'" + SqlText(operUser) + "'," + SqlNumber(operIncr) + ",'" + SqlText(cardBillNo) + "'," + SqlNumber(correct);

                    }else{

                    // The common call has the same argument order as the card and coupon checkpay
                    // calls, with payType and operKind taken from the request instead of being
                    // fixed.
                    sSql = " psal_save_checkpay_webservice  '" + SqlText(payType) + "','" + SqlText(cardNo) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "','" + SqlText(operKind) + "'," + SqlNumber(operAmt) + ",'" + SqlText(operUser) + "','" + SqlText(cardBillNo) + "'," + SqlNumber(correct);
                    }

                    listCmd.Add(sSql);
                }

                DBOperation db = new DBOperation();
                string sqlCmd = string.Join(",", listCmd.ToArray());
                Global.log4.Debug("[校验类支付核销]调用参数:" + sqlCmd);
                // All elements, whichever procedure each one selected, go to the database together
                // in this one call.
                strRes = db.ExecuteSqlWithTran(listCmd);
                db.Dispose();
                Global.log4.Info("[校验类支付核销]--返回结果:" + strRes);
                JArray jarrResult = new JArray();
                JObject jResult = JObject.Parse(strRes);
                jarrResult.Add(jResult);

                return MyUtil.SetResultJson("0", "", jarrResult);
            }
            catch (Exception er)
            {
                strRes = MyUtil.GetErrorStr("-1", er.Message);
                Global.log4.Error("[校验类支付核销]--返回结果:" + MyUtil.UnicodeToGB(strRes.Replace("\n", "").Replace("\r", "").Replace("%", "%%")));
                return strRes;
            }
        }
        /// <summary>
        /// 会员操作记录插入
        /// </summary>
        public string MemberOperRecord(string cardNo, string useType, string operKind, string storeId, string operAmt, string tradeNo, string operUser)
        {
            // The bill-number argument is a fixed empty string and the correction flag a fixed 0.
            // operKind comes from the caller as quoted text, and operAmt goes through SqlNumber.
            string sql = "execute psal_save_card_reco_webservice '" + SqlText(cardNo) + "','" + SqlText(useType) + "','" + SqlText(tradeNo) + "','" + SqlText(storeId) + "','" + SqlText(operKind) + "'," + SqlNumber(operAmt) + ",'" + SqlText(operUser) + "','', 0";
            List<string> listCmd = new List<string>();
            listCmd.Add(sql);
            Global.log4.Debug("[会员操作记录]SQL命令:" + sql);
            DBOperation db = new DBOperation();
            // No parsing and no catch follow, so a database failure reaches the caller as an
            // exception.
            string sResult = db.ExecuteSqlWithTran(listCmd);
            Global.log4.Info("[会员操作记录]结果:" + sResult);
            db.Dispose();
            
            // The raw database result is returned without the SetResultJson envelope that the
            // other methods add.
            return sResult;

        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlText(string value)
        {
            // Each single quote is doubled so the value stays inside its quoted literal; O'Neil
            // becomes O''Neil. Null passes through as null, and string concatenation then inserts
            // nothing between the quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// SQL数值校验,非数值时使用NULL
        /// </summary>
        private static string SqlNumber(string value)
        {
            // Output is spliced without quotes, so it must be either a checked number or the
            // keyword NULL.
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty input goes as NULL, so the argument is never left empty.
                return "NULL";
            }
            decimal number;
            // Only a sign, one decimal point and surrounding spaces are accepted, read under the
            // invariant culture, so the separator is always "." whatever the server's culture.
            // Thus "1,5", "1e3" and "$5" all become NULL.
            if (decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out number))
            {
                // The trimmed input text is returned rather than a reformatted number, so " 007.50
                // " is sent as 007.50.
                return value.Trim();
            }
            return "NULL";
        }

        /// <summary>
        /// SQL数值取反,非数值时使用NULL
        /// </summary>
        private static string SqlNegative(string value)
        {
            // The sign is turned on the number, not by a minus before its text, so "20" is sent
            // as -20 and "-20" as 20.
            string number = SqlNumber(value);
            // decimal keeps the input's scale, so "20.50" becomes -20.50 and not -20.5. A NULL
            // from SqlNumber is passed on unchanged.
            return number == "NULL" ? number : (-decimal.Parse(number, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
        }

    }
}
