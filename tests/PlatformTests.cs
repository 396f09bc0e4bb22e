/*
 * Exercises the cymeDor2O channel, whose list methods answer with a top-level code plus one data
 * entry per item. Each entry has its own code and message, so a failing item can sit under an
 * overall code of 0. Balances are read before and after each change. Unique supplies fresh order,
 * trade and bill numbers, and refunds and reversals repeat the number of the payment they undo.
 * The channel name is sent both as cymeDor2O and as cymedor2o, and both spellings must succeed.
 * PointRecords leaves HTTP altogether and runs the probe program under mono.
 */
using System.Text.Json.Nodes;
using Xunit;
using static Till;

/// <summary>Channel cymeDor2O: the remote member platform (its stand-in in stubs/).</summary>
public class PlatformTests
{
    /// <summary>
    /// Card holds enough points and stored value for the changing tests. PoorCard serves the
    /// shortfall case and the lookups by old number or by phone.
    /// </summary>
    const string Card = "880000000000001", PoorCard = "880000000000002";

    /// <summary>
    /// inType defaults to "1". The lookup test also passes "2" for a phone number and "5" for track
    /// data.
    /// </summary>
    static JsonNode Member(string inPara, string inType = "1") => First("MemberInfoQuery", new { channel = "cymeDor2O", inPara, inType });
    static decimal Points() => Number(Member(Card)["member_point"]);
    static decimal Stored() => Number(First("MemberStoreQuery", new { channel = "cymeDor2O", inPara = Card, inType = "1" })["save_balance"]);
    /// <summary>
    /// Returns the whole answer, because callers read both the top-level code and the per-item
    /// codes under data.
    /// </summary>
    static JsonNode Items(string method, params object[] items) => Call(method, new { channel = "cymeDor2O", itemList = items });
    static JsonNode CouponList(string cardNo) => Call("GetCouponList", new { channel = "cymeDor2O", cardNo });
    static JsonNode Coupon(string couponNo) => First("CouponInfoQuery", new { channel = "cymeDor2O", couponNo });
    /// <summary>
    /// Gift card answers nest one level deeper: First gives data[0], whose own data[0] holds the
    /// balance.
    /// </summary>
    static decimal GiftBalance(string cardNo) => Number(First("GiftCardQuery", new { channel = "cymeDor2O", cardNo })["data"][0]["balance"]);

    [Fact]
    public void MemberInfoQuery_maps_the_member_with_its_accounts()
    {
        var member = Member(Card);
        Assert.Equal(Card, (string)member["cardno"]);
        Assert.Equal("张三", (string)member["member_name"]);
        Assert.Equal("13800000001", (string)member["phone_no"]);
        Assert.Equal("true", (string)member["paidMember"]);
        Assert.True(Number(member["member_point"]) > 0);
        Assert.True(Number(member["save_balance"]) > 0);
    }

    [Fact]
    public void MemberPointAdd_adds_points()
    {
        decimal before = Points();
        // tradeNo is fresh on each run, and the lower-case channel spelling must still answer 0.
        var answer = First("MemberPointAdd", new { channel = "cymedor2o", cardNo = Card, integral = "5", tradeNo = Unique("P", 12) });
        Assert.Equal("0", (string)answer["code"]);
        Assert.Equal(before + 5, Points());
    }

    [Fact]
    public void MemberPointReduce_takes_points()
    {
        decimal before = Points();
        var answer = First("MemberPointReduce", new { channel = "cymedor2o", cardNo = Card, integral = "2", tradeNo = Unique("P", 12) });
        Assert.Equal("0", (string)answer["code"]);
        Assert.Equal(before - 2, Points());
    }

    [Fact]
    public void MemberStoreQuery_gives_the_stored_value()
    {
        Assert.Equal(Number(Member(Card)["save_balance"]), Stored());
    }

    [Fact]
    public void MemberStorePay_takes_stored_value()
    {
        decimal before = Stored();
        // The bill number is fresh, so this is a new payment rather than a repeat of an earlier
        // one.
        var answer = Items("MemberStorePay", new { cardNo = Card, operAmt = "10", saleAmount = "10", cardBillNo = Unique("S", 12) });
        Assert.Equal("0", (string)answer["data"][0]["code"]);
        Assert.Equal(before - 10, Stored());
    }

    [Fact]
    public void MemberStoreRefund_gives_back_what_the_order_paid()
    {
        string order = Unique("S", 12);
        Items("MemberStorePay", new { cardNo = Card, operAmt = "12", saleAmount = "12", cardBillNo = order });
        // The balance is read after the payment, so the assertion covers only the refund. The
        // refund names the same order with a negative saleAmount.
        decimal before = Stored();
        var answer = Items("MemberStoreRefund", new { cardNo = Card, operAmt = "12", saleAmount = "-12", cardBillNo = order });
        Assert.Equal("0", (string)answer["data"][0]["code"]);
        Assert.Equal(before + 12, Stored());
    }

    [Fact]
    public void MemberStoreRecharge_tops_up()
    {
        decimal before = Stored();
        var answer = Items("MemberStoreRecharge", new { cardNo = Card, operAmt = "100", tradeNo = Unique("R", 12) });
        Assert.Equal("0", (string)answer["data"][0]["code"]);
        Assert.Equal(before + 100, Stored());
    }

    [Fact]
    public void GetCouponList_gives_the_members_usable_coupons()
    {
        var list = CouponList(PoorCard);
        Assert.Contains(list["data"].AsArray(), c => (string)c["couponNo"] == "CP0100");
        // CP0900 is already used, as the used-coupon test shows, so the list leaves it out.
        Assert.DoesNotContain(list["data"].AsArray(), c => (string)c["couponNo"] == "CP0900");
        // total must equal the number of entries actually returned in data.
        Assert.Equal(list["data"].AsArray().Count, (int)list["total"]);
    }

    [Fact]
    public void CouponInfoQuery_gives_a_usable_coupon()
    {
        var coupon = Coupon("CP0100")["data"][0];
        Assert.Equal("0", (string)coupon["code"]);
        Assert.Equal("CP0100", (string)coupon["couponNo"]);
        Assert.Equal("50", (string)coupon["denomination"]);
    }

    [Fact]
    public void CouponVerification_redeems_a_coupon()
    {
        var before = CouponList(Card)["data"].AsArray();
        // Redeems whichever coupon Card lists first. The test needs at least one usable coupon
        // left on that card, and each run uses one up.
        string couponNo = (string)before[0]["couponNo"];
        var answer = Items("CouponVerification", new { couponNo, cardBillNo = Unique("C", 12) });
        Assert.Equal("0", (string)answer["data"][0]["code"]);
        // After redemption, the lookup answers with the same message the used-coupon test expects.
        Assert.Equal("券已使用", (string)Coupon(couponNo)["message"]);
        // The list must shrink by exactly one.
        Assert.Equal(before.Count - 1, CouponList(Card)["data"].AsArray().Count);
    }

    [Fact]
    public void GiftCardQuery_gives_status_and_balance()
    {
        var card = First("GiftCardQuery", new { channel = "cymeDor2O", cardNo = "GC0001" })["data"][0];
        Assert.Equal("GC0001", (string)card["cardNo"]);
        Assert.Equal("1", (string)card["status"]);
        Assert.Equal("M1001", (string)card["memberId"]);
        Assert.True(Number(card["balance"]) > 0);
    }

    [Fact]
    public void GiftCardPay_pays_and_a_correction_refunds()
    {
        string order = Unique("G", 12);
        decimal before = GiftBalance("GC0001");
        // Flag "0" pays 10. The same order with flag "1" reverses it and restores the balance.
        Assert.Equal("0", (string)Call("GiftCardPay", new { channel = "cymeDor2O", itemList = new[] { new { cardNo = "GC0001", operAmt = "10", cardBillNo = order, correctFlag = "0" } } })["code"]);
        Assert.Equal(before - 10, GiftBalance("GC0001"));
        Assert.Equal("0", (string)Call("GiftCardPay", new { channel = "cymeDor2O", itemList = new[] { new { cardNo = "GC0001", operAmt = "10", cardBillNo = order, correctFlag = "1" } } })["code"]);
        Assert.Equal(before, GiftBalance("GC0001"));
    }

    [Fact]
    public void MemberPointRecord_counts_the_point_records_of_a_card_and_bill()
    {
        // Today's date as yyyyMMdd plus six tick digits gives a sale number no earlier run used,
        // so the count starts at "0".
        string saleNo = DateTime.Today.ToString("yyyyMMdd") + Unique("", 6);
        Assert.Equal("0", PointRecords(saleNo));
        First("MemberPointAdd", new { channel = "cymedor2o", cardNo = Card, integral = "1", tradeNo = saleNo });
        // One point addition under this tradeNo must make exactly one record.
        Assert.Equal("1", PointRecords(saleNo));
    }

    // MemberPointRecord has no web method: tests/PointRecordProbe calls it under Mono.
    static string PointRecords(string saleNo)
    {
        // The path runs from the test binaries' folder, three levels up, into the probe's own bin
        // folder.
        string probe = Path.Combine(AppContext.BaseDirectory, "../../../PointRecordProbe/bin/PointRecordProbe.exe");
        // Arguments go as a list, so each one reaches the probe whole. Standard output is
        // redirected so the printed count can be read.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", new[] { probe, Card, saleNo }) { RedirectStandardOutput = true });
        // All output is read before waiting, so the child cannot stall on a full output pipe.
        string count = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return count;
    }

    [Fact]
    public void Member_lookup_rules_of_inType_and_card_length()
    {
        // inType 5: track characters stripped, the last 7 dropped, 15 characters: cardNumber
        Assert.Equal(Card, (string)Member(";8800000000000011234567?", "5")["cardno"]);
        // under 15 characters: oldCardNumber; an empty realName gives the nickname
        var old = Member("A1002");
        Assert.Equal(PoorCard, (string)old["cardno"]);
        Assert.Equal("小李", (string)old["member_name"]);
        // inType 2: phone
        Assert.Equal(PoorCard, (string)Member("13800000002", "2")["cardno"]);
        // no match
        Assert.Equal("1", (string)Call("MemberInfoQuery", new { channel = "cymeDor2O", inPara = "NOBODY", inType = "1" })["code"]);
        // stored value by a track barcode
        Assert.Equal(PoorCard, (string)First("MemberStoreQuery", new { channel = "cymeDor2O", inPara = ";880000000000002?", inType = "5" })["cardno"]);
    }

    [Fact]
    public void A_payment_reversed_with_correctFlag_gives_the_money_back()
    {
        string order = Unique("S", 12);
        decimal before = Stored();
        Items("MemberStorePay", new { cardNo = Card, operAmt = "15", saleAmount = "15", cardBillNo = order });
        Assert.Equal(before - 15, Stored());
        // The reversal repeats the same order and amounts with correctFlag "1".
        var answer = Items("MemberStorePay", new { cardNo = Card, operAmt = "15", saleAmount = "15", cardBillNo = order, correctFlag = "1" });
        Assert.Equal("0", (string)answer["data"][0]["code"]);
        Assert.Equal(before, Stored());
    }

    [Fact]
    public void A_second_top_up_reversal_still_answers_OK()
    {
        string id = Unique("R", 12);
        decimal before = Stored();
        Items("MemberStoreRecharge", new { cardNo = Card, operAmt = "20", tradeNo = id });
        // The reversal is sent twice. Both must answer 0 and leave the balance at its starting
        // value, so the second reversal adds nothing.
        for (int i = 0; i < 2; i++)
        {
            var answer = Items("MemberStoreRecharge", new { cardNo = Card, operAmt = "20", tradeNo = id, correctFlag = "1" });
            Assert.Equal("0", (string)answer["data"][0]["code"]);
            Assert.Equal(before, Stored());
        }
    }

    [Fact]
    public void Too_little_stored_value_answers_inner_minus_one()
    {
        var answer = Items("MemberStorePay", new { cardNo = PoorCard, operAmt = "1000", saleAmount = "1000", cardBillNo = Unique("S", 12) });
        // The overall code stays 0. The shortfall shows only in the item's own code and message.
        Assert.Equal("0", (string)answer["code"]);
        Assert.Equal("-1", (string)answer["data"][0]["code"]);
        Assert.Contains("余额不足", (string)answer["data"][0]["message"]);
    }

    [Fact]
    public void A_used_coupon_is_not_usable_and_not_redeemed()
    {
        Assert.Equal("券已使用", (string)Coupon("CP0900")["message"]);
        var answer = Items("CouponVerification", new { couponNo = "CP0900", cardBillNo = Unique("C", 12) });
        Assert.Equal("-1", (string)answer["data"][0]["code"]);
        Assert.Contains("券已使用", (string)answer["data"][0]["message"]);
    }

    [Fact]
    public void A_gift_card_payment_over_its_balance_answers_the_detail()
    {
        // Unlike the per-item methods, GiftCardPay reports this failure in the top-level code and
        // message.
        var answer = Call("GiftCardPay", new { channel = "cymeDor2O", itemList = new[] { new { cardNo = "GC0002", operAmt = "1000", cardBillNo = Unique("G", 12) } } });
        Assert.Equal("-1", (string)answer["code"]);
        Assert.Contains("余额不足", (string)answer["message"]);
    }

    [Fact]
    public void MemberStoreRefund_without_saleAmount_answers_minus_one()
    {
        // Without saleAmount, the whole call is refused at the top level rather than per item.
        var answer = Items("MemberStoreRefund", new { cardNo = Card, operAmt = "1", cardBillNo = Unique("S", 12) });
        Assert.Equal("-1", (string)answer["code"]);
    }
}
