// Stands in for the remote member platform (its member, point, coupon and sale services) that
// WebCardApiCymeDor2o calls over HTTP, which can't be had here. It keeps members with their point
// (01) and stored-value (03) accounts, point entries, stored-value payments and top-ups, coupons
// and gift cards in memory, seeded at start from platform-data.json, and computes every answer
// from that state. Only the calls the service makes are answered; business failures answer
// HTTP 200 with a JSON body, as the callers expect.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

class PlatformStub
{
    class Member { public string id, cardNumber, oldCardNumber, realName, nickname, phone, cardLevel, cardlevelName; public bool paidMember; public decimal points, stored; }
    class Coupon { public string couponNo, cardNumber, couponStatus; public decimal facevalue; public int startDays, endDays; }
    class GiftCard { public string cardNumber, status, statusName, memberId; public decimal balance; }
    class Order { public string card; public decimal paid, refunded; }
    class TopUp { public string card; public decimal amount; public bool reversed; }
    class PointEntry { public string cardNumber, billNum, dateTime; public decimal pointAdd, pointSubtract; }
    class Data { public List<Member> members; public List<Coupon> coupons; public List<GiftCard> giftCards; }

    const string Ok = "200000";
    static readonly JsonSerializerOptions Json = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly object Success = new { code = Ok, data = "SUCCESS" };

    readonly Data data;
    readonly DateTime seedDay = DateTime.Today;
    readonly List<PointEntry> pointEntries = new();
    readonly Dictionary<string, Order> savingsOrders = new(), giftOrders = new();
    readonly Dictionary<string, TopUp> topUps = new();
    readonly Dictionary<string, Func<NameValueCollection, JsonNode, object>> routes;

    public PlatformStub(string dataFile, string erp)
    {
        data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), Json);
        routes = new()
        {
            ["GET /member-service/api" + erp + "/members"] = (q, b) => List(data.members.Where(m => q["cardNumber"] != null ? m.cardNumber == q["cardNumber"]
                : q["oldCardNumber"] != null ? m.oldCardNumber == q["oldCardNumber"] : m.phone == q["phone"])
                .Select(m => new { m.id, m.cardNumber, m.realName, m.nickname, m.phone, m.cardLevel, m.cardlevelName, m.paidMember })),
            ["GET /member-service/api/members/getMemberAccount"] = (q, b) => data.members.Where(m => m.id == q["memberId"] && (q["type"] == "01" || q["type"] == "03"))
                .Select(m => new { balance = q["type"] == "01" ? m.points : m.stored }),
            ["POST /point-service/api" + erp + "/pointList"] = (q, b) => WithMember(b["cardNumber"], m => ChangePoints(m, b)),
            ["GET /point-service/api" + erp + "/pointList"] = (q, b) => List(pointEntries.Where(e => e.cardNumber == q["cardNumber"] && e.billNum == q["billNum"] && e.dateTime == q["dateTime"])),
            ["POST /member-service/api" + erp + "/members/savingsPay"] = (q, b) => WithMember(b["memberCard"], m => Pay(savingsOrders, b, m.cardNumber, ref m.stored)),
            ["POST /member-service/api" + erp + "/members/savingsPayRefundByOrderNum"] = (q, b) => WithMember(b["memberCard"], m => Refund(savingsOrders, b, m.cardNumber, ref m.stored)),
            ["PUT /member-service/api" + erp + "/members/recharge"] = (q, b) => WithMember(b["memberCard"], m => TopUpStored(m, b)),
            ["PUT /member-service/api" + erp + "/members/fallbackRecharge"] = (q, b) => WithMember(b["memberCard"], m => ReverseTopUp(m, b)),
            ["GET /coupon-service/api" + erp + "/couponInfo/isuse"] = (q, b) => CouponUse(q["couponNo"]),
            ["PUT /coupon-service/api" + erp + "/couponInfo/couponsWriteOff"] = (q, b) => WriteOff(b["couponCodeList"].AsArray().Select(c => (string)c).ToList()),
            ["GET /coupon-service/api" + erp + "/couponInfo"] = (q, b) => List(data.coupons.Where(c => c.cardNumber == q["cardNumber"] && c.couponStatus == q["couponStatus"])
                .Select(c => new { c.couponNo, c.couponStatus, c.facevalue, startDate = Day(c.startDays), endDate = Day(c.endDays) })),
            ["GET /sale-service/api" + erp + "/giftCards"] = (q, b) => List(data.giftCards.Where(g => g.cardNumber == q["cardNumber"])),
            ["POST /sale-service/api" + erp + "/giftCardPayment/payGitCard"] = (q, b) => WithGiftCard(b["cardNumber"], g => Pay(giftOrders, b, g.cardNumber, ref g.balance)),
            ["POST /sale-service/api" + erp + "/giftCardPayment/refundByOrderNum"] = (q, b) => WithGiftCard(b["memberCard"], g => Refund(giftOrders, b, g.cardNumber, ref g.balance)),
        };
    }

    public void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
    }

    void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        int status = 200;
        object answer;
        try
        {
            JsonNode body = request.HasEntityBody ? JsonNode.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()) : null;
            if (routes.TryGetValue(request.HttpMethod + " " + request.Url.AbsolutePath, out var route))
                answer = route(request.QueryString, body);
            else
                (status, answer) = (404, Error("404", "no such call: " + request.HttpMethod + " " + request.Url.AbsolutePath));
        }
        catch (Exception ex)
        {
            (status, answer) = (400, Error("400", ex.Message));
        }
        byte[] reply = JsonSerializer.SerializeToUtf8Bytes(answer, Json);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(reply);
        context.Response.Close();
    }

    static object Error(string code, string message) => new { code, message };
    static object List<T>(IEnumerable<T> items) { var all = items.ToList(); return new { total = all.Count, data = all }; }
    static decimal Number(JsonNode value) => decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
    string Day(int offset) => seedDay.AddDays(offset).ToString("yyyy-MM-dd");

    object WithMember(JsonNode card, Func<Member, object> action)
    {
        var member = data.members.FirstOrDefault(m => m.cardNumber == (string)card);
        return member == null ? Error("210404", "会员卡不存在:" + card) : action(member);
    }

    object WithGiftCard(JsonNode card, Func<GiftCard, object> action)
    {
        var giftCard = data.giftCards.FirstOrDefault(g => g.cardNumber == (string)card);
        return giftCard == null ? Error("210404", "礼品卡不存在:" + card) : action(giftCard);
    }

    object ChangePoints(Member member, JsonNode body)
    {
        var entry = new PointEntry { cardNumber = member.cardNumber, billNum = (string)body["billNum"], dateTime = DateTime.Today.ToString("yyyyMMdd"),
            pointAdd = Number(body["pointAdd"]), pointSubtract = Number(body["pointSubtract"]) };
        if (member.points + entry.pointAdd - entry.pointSubtract < 0)
            return Error("210400", "积分不足,当前积分" + member.points);
        member.points += entry.pointAdd - entry.pointSubtract;
        pointEntries.Add(entry);
        return new { code = Ok, message = "success", data = new { member.cardNumber, balance = member.points } };
    }

    // Too little balance answers 200000 with the reason in data (read by savingsPay's caller) and
    // in detail (read by payGitCard's caller).
    static object Pay(Dictionary<string, Order> orders, JsonNode body, string card, ref decimal balance)
    {
        decimal money = Number(body["payMoney"]);
        if (balance < money)
            return new { code = Ok, data = "余额不足,当前余额" + balance, detail = "余额不足,当前余额" + balance };
        string orderId = (string)body["orderId"];
        if (!orders.TryGetValue(orderId, out var order))
            orders[orderId] = order = new Order { card = card };
        if (order.card != card)
            return Error("210400", "订单号已用于其他卡:" + orderId);
        balance -= money;
        order.paid += money;
        return Success;
    }

    static object Refund(Dictionary<string, Order> orders, JsonNode body, string card, ref decimal balance)
    {
        decimal money = Number(body["money"]);
        if (!orders.TryGetValue((string)body["orderId"], out var order) || order.card != card)
            return Error("210404", "该卡没有此订单:" + body["orderId"]);
        if (money > order.paid - order.refunded)
            return Error("210400", "退款金额超过可退金额" + (order.paid - order.refunded));
        balance += money;
        order.refunded += money;
        return Success;
    }

    object TopUpStored(Member member, JsonNode body)
    {
        string id = (string)body["id"];
        if (topUps.ContainsKey(id))
            return Error("210400", "充值单号已存在:" + id);
        topUps[id] = new TopUp { card = member.cardNumber, amount = Number(body["customerTotalAmount"]) };
        member.stored += topUps[id].amount;
        return Success;
    }

    object ReverseTopUp(Member member, JsonNode body)
    {
        if (!topUps.TryGetValue((string)body["id"], out var topUp) || topUp.card != member.cardNumber)
            return Error("210404", "该卡没有此充值单:" + body["id"]);
        if (topUp.reversed)
            return Error("210500", "充值已冲正");
        if (member.stored < topUp.amount)
            return Error("210400", "储值余额不足以冲正");
        member.stored -= topUp.amount;
        topUp.reversed = true;
        return Success;
    }

    // Why a coupon can't be used now, or null where it can.
    string Unusable(Coupon coupon) =>
        coupon.couponStatus != "1" ? "券已使用"
        : DateTime.Today < seedDay.AddDays(coupon.startDays) || DateTime.Today > seedDay.AddDays(coupon.endDays) ? "券不在有效期内"
        : null;

    object CouponUse(string couponNo)
    {
        var coupon = data.coupons.FirstOrDefault(c => c.couponNo == couponNo);
        if (coupon == null)
            return Error("210404", "券不存在:" + couponNo);
        string reason = Unusable(coupon);
        return reason != null ? new { isuse = false, reason }
            : new { isuse = true, couponInfo = new { coupon.couponNo, coupon.couponStatus, coupon.facevalue } };
    }

    // All or none: one coupon that can't be used leaves every coupon of the list as it was.
    object WriteOff(List<string> couponNos)
    {
        var coupons = new List<Coupon>();
        foreach (string couponNo in couponNos)
        {
            var coupon = data.coupons.FirstOrDefault(c => c.couponNo == couponNo);
            string reason = coupon == null ? "券不存在" : Unusable(coupon);
            if (reason != null)
                return new { status = false, loserReason = couponNo + ":" + reason };
            coupons.Add(coupon);
        }
        coupons.ForEach(c => c.couponStatus = "2");
        return new { status = true };
    }
}
