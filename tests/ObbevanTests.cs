/*
 * Exercises the obbevan channel by reading a value, calling the method that changes it and reading
 * again, so each assertion is about a difference rather than an absolute amount. The helpers at
 * the top wrap the lookups and build this channel's request bodies, and all balance changes go to
 * the one card. Points and stored value carry over from test to test and run to run, so
 * before-and-after comparison keeps tests independent of their order. Bill numbers are a
 * 14-character prefix followed by a six-digit serial. Fresh prefixes from Unique let BillSerial
 * prove that a call wrote its row.
 */
using System.Text.Json.Nodes;
using Xunit;
using static Till;

/// <summary>Channel obbevan: the shop's SQL Server (its stand-in in stubs/).</summary>
public class ObbevanTests
{
    /// <summary>
    /// The card that every balance-changing test here touches. Its points and stored value drift
    /// with each run.
    /// </summary>
    const string Card = "600001";

    /// <summary>
    /// inPara takes a card number or a phone number, as the lookup-by-phone test shows. This lookup
    /// sends no channel field and still expects code 0.
    /// </summary>
    static JsonNode Member(string cardOrPhone) => First("MemberInfoQuery", new { inPara = cardOrPhone });
    static decimal Points() => Number(Member(Card)["member_point"]);
    static decimal Stored() => Number(Member(Card)["save_balance"]);
    /// <summary>
    /// vvalue holds today's stored-value spend of the card, under the field name the service
    /// returns.
    /// </summary>
    static decimal TodayCost() => Number(First("MemberTodayMagCardCost", new { channel = "obbevan", cardNo = Card })["vvalue"]);
    /// <summary>
    /// The answer holds the serial part alone. A bill number of prefix plus 000041 comes back as
    /// "000041", and "0" comes back when the prefix has no row.
    /// </summary>
    static string BillSerial(string prefix) => (string)First("GetMemberCardBillNo", new { channel = "obbevan", param = prefix })["cardbillno"];
    /// <summary>
    /// Returns data itself, not its first item. For a coupon that cannot be used today, data is an
    /// empty object, which tests check with AsObject.
    /// </summary>
    static JsonNode Coupon(string couponNo) => Call("CouponInfoQuery", new { channel = "obbevan", couponNo })["data"];
    /// <summary>
    /// params lets one call send several items in one itemList. The first data item carries the
    /// code for the whole list.
    /// </summary>
    static JsonNode Pay(params object[] items) => First("MemberStorePay", new { channel = "obbevan", itemList = items });
    static JsonNode Refund(params object[] items) => First("MemberStoreRefund", new { channel = "obbevan", itemList = items });

    [Fact]
    public void MemberInfoQuery_finds_the_card_with_points_and_stored_value()
    {
        var member = Member("13900000002");
        Assert.Equal("0", (string)member["code"]);
        Assert.Equal("600002", (string)member["cardno"]);
        Assert.Equal("赵六", (string)member["member_name"]);
        Assert.NotNull(member["member_point"]);
        Assert.NotNull(member["save_balance"]);
    }

    [Fact]
    public void MemberPointAdd_adds_points()
    {
        decimal before = Points();
        Assert.Equal("0", (string)First("MemberPointAdd", new { channel = "obbevan", cardNo = Card, integral = "7" })["code"]);
        Assert.Equal(before + 7, Points());
    }

    [Fact]
    public void MemberPointReduce_takes_points()
    {
        decimal before = Points();
        Assert.Equal("0", (string)First("MemberPointReduce", new { channel = "obbevan", cardNo = Card, integral = "3" })["code"]);
        Assert.Equal(before - 3, Points());
    }

    [Fact]
    public void MemberStoreQuery_gives_the_stored_value()
    {
        var store = First("MemberStoreQuery", new { inPara = Card });
        Assert.Equal(Card, (string)store["cardno"]);
        Assert.Equal(Stored(), Number(store["save_balance"]));
    }

    [Fact]
    public void MemberStorePay_takes_stored_value()
    {
        decimal before = Stored();
        Assert.Equal("0", (string)Pay(new { cardNo = Card, operAmt = "10", tradeNo = "T1", storeId = "001", operUser = "9001" })["code"]);
        Assert.Equal(before - 10, Stored());
    }

    [Fact]
    public void MemberStoreRefund_gives_stored_value_back()
    {
        decimal before = Stored();
        Assert.Equal("0", (string)Refund(new { cardNo = Card, operAmt = "4", tradeNo = "T1", storeId = "001", operUser = "9001" })["code"]);
        Assert.Equal(before + 4, Stored());
    }

    [Fact]
    public void MemberStoreRecharge_tops_up_stored_value()
    {
        decimal before = Stored();
        var answer = First("MemberStoreRecharge", new { channel = "obbevan", itemList = new[] { new { cardNo = Card, operAmt = "50", tradeNo = "R1", storeId = "001", operUser = "9001" } } });
        Assert.Equal("0", (string)answer["code"]);
        Assert.Equal(before + 50, Stored());
    }

    [Fact]
    public void GetMemberCardBillNo_gives_the_last_serial_of_the_prefix()
    {
        // "9" plus the last 13 digits of the clock ticks gives a 14-character prefix no earlier
        // run used, so the first query answers "0".
        string prefix = Unique("9", 14);
        Assert.Equal("0", BillSerial(prefix));
        // Adding one point under prefix + 000041 records that bill number, which makes 000041 the
        // prefix's last serial.
        First("MemberPointAdd", new { channel = "obbevan", cardNo = Card, integral = "1", cardBillNo = prefix + "000041" });
        Assert.Equal("000041", BillSerial(prefix));
        // No test here writes under this prefix, so its serial 000123 stays fixed from run to run.
        Assert.Equal("000123", BillSerial("00120250101011"));
    }

    [Fact]
    public void MemberTodayMagCardCost_sums_todays_stored_value_spend()
    {
        // Only the difference is checked, since earlier tests may already have spent from the card
        // today.
        decimal before = TodayCost();
        Pay(new { cardNo = Card, operAmt = "6", tradeNo = "T2", storeId = "001", operUser = "9001" });
        Assert.Equal(before + 6, TodayCost());
    }

    [Fact]
    public void CouponInfoQuery_gives_a_coupon_usable_today()
    {
        var coupon = Coupon("Q005");
        Assert.Equal("Q005", (string)coupon["couponNo"]);
        Assert.Equal("100.00", (string)coupon["denomination"]);
        Assert.Equal("1", (string)coupon["couponStatus"]);
    }

    [Fact]
    public void CouponVerification_redeems_and_a_correction_gives_the_coupon_back()
    {
        // correctFlag "0" redeems and "1" reverses a redemption. The same coupon, amount and
        // tradeNo are reused for every step.
        object Item(string correctFlag) => new { couponNo = "Q001", operAmt = "50", tradeNo = "T3", storeId = "001", operUser = "9001", cardBillNo = "", correctFlag };
        Assert.Equal("0", (string)First("CouponVerification", new { channel = "obbevan", itemList = new[] { Item("0") } })["code"]);
        // A redeemed coupon is no longer found, and data comes back as an empty object.
        Assert.Empty(Coupon("Q001").AsObject());
        Assert.Equal("0", (string)First("CouponVerification", new { channel = "obbevan", itemList = new[] { Item("1") } })["code"]);
        Assert.Equal("Q001", (string)Coupon("Q001")["couponNo"]);
        // An empty correction flag goes as NULL: a plain redemption.
        Assert.Equal("0", (string)First("CouponVerification", new { channel = "obbevan", itemList = new[] { Item("") } })["code"]);
        Assert.Empty(Coupon("Q001").AsObject());
        // Reverses the last redemption so Q001 is usable again on the next run. The result is not
        // checked.
        First("CouponVerification", new { channel = "obbevan", itemList = new[] { Item("1") } });
    }

    [Fact]
    public void CheckPayVerification_records_the_payment()
    {
        string prefix = Unique("8", 14);
        // Serial 000007 after a fresh prefix lets BillSerial confirm that the payment was written
        // under this bill number.
        var item = new { payType = "5", payKind = "3", cardNo = "WX001", operAmt = "12.5", tradeNo = "T4", storeId = "001", operUser = "9001", correctFlag = "0", cardBillNo = prefix + "000007" };
        Assert.Equal("0", (string)First("CheckPayVerification", new { channel = "obbevan", itemList = new[] { item } })["code"]);
        Assert.Equal("000007", BillSerial(prefix));
    }

    [Fact]
    public void MemberSaleRecorde_records_a_card_operation()
    {
        decimal before = Points();
        // Uses Call, not First, because only the top-level code is read. operKind 7 with amount 2
        // must raise the card's points by exactly 2.
        var answer = Call("MemberSaleRecorde", new { channel = "obbevan", cardNo = Card, operKind = "7", operAmt = "2" });
        Assert.Equal("0", (string)answer["code"]);
        Assert.Equal(before + 2, Points());
    }

    [Fact]
    public void Payments_with_a_bill_number_and_correction_flag_go_through_the_checkpay_statement()
    {
        string prefix = Unique("7", 14);
        // Each item carries both a bill number and a correction flag, the combination the test
        // name ties to a separate statement.
        object Item(string amount, string correctFlag, string serial) =>
            new { cardNo = Card, operAmt = amount, tradeNo = "T5", storeId = "001", operUser = "9001", correctFlag, cardBillNo = prefix + serial };
        decimal before = Stored();
        Assert.Equal("0", (string)Pay(Item("10", "0", "000001"))["code"]);
        Assert.Equal(before - 10, Stored());
        // Flag 1 reverses a payment, so the 10 taken just before comes back and the balance
        // returns to its starting value.
        Assert.Equal("0", (string)Pay(Item("10", "1", "000002"))["code"]);
        Assert.Equal(before, Stored());
        Assert.Equal("0", (string)Refund(Item("4", "0", "000003"))["code"]);
        Assert.Equal(before + 4, Stored());
        // Serials 000001 to 000003 go under one prefix. The last, written by the refund, is the
        // one reported.
        Assert.Equal("000003", BillSerial(prefix));
    }

    [Fact]
    public void A_value_with_a_quote_reaches_the_database_intact()
    {
        // The apostrophe in the card number must arrive unchanged for the lookup to match. The
        // returned name carries one too.
        var member = Member("600'003");
        Assert.Equal("600'003", (string)member["cardno"]);
        Assert.Equal("O'Neil", (string)member["member_name"]);
    }

    [Fact]
    public void A_non_numeric_amount_goes_as_NULL_and_is_refused()
    {
        decimal before = Points();
        // "12abc" is not a number, so the amount reaches the database as NULL. The call answers -1
        // and the points stay as they were.
        var answer = First("MemberPointAdd", new { channel = "obbevan", cardNo = Card, integral = "12abc" });
        Assert.Equal("-1", (string)answer["code"]);
        Assert.Equal(before, Points());
    }

    [Fact]
    public void A_list_whose_second_item_fails_leaves_the_first_unapplied()
    {
        decimal before = Stored();
        // The second item names a card that does not exist. The -1 answer must mention it, and the
        // unchanged balance shows the first item's 10 was not kept either.
        var answer = Pay(new { cardNo = Card, operAmt = "10", tradeNo = "T6", storeId = "001", operUser = "9001" },
                         new { cardNo = "NO-SUCH-CARD", operAmt = "10", tradeNo = "T6", storeId = "001", operUser = "9001" });
        Assert.Equal("-1", (string)answer["code"]);
        Assert.Contains("NO-SUCH-CARD", (string)answer["message"]);
        Assert.Equal(before, Stored());
    }

    [Fact]
    public void Coupons_outside_their_dates_or_used_are_not_found_and_status_4_is_negative()
    {
        Assert.Empty(Coupon("Q003").AsObject());   // ended yesterday
        Assert.Empty(Coupon("Q006").AsObject());   // starts tomorrow
        Assert.Empty(Coupon("Q004").AsObject());   // used
        // Q002 is still found, and its denomination comes back negative; the test name ties this
        // to status 4.
        Assert.Equal("-30.00", (string)Coupon("Q002")["denomination"]);
    }

    [Fact]
    public void PayType_22_has_its_own_statement()
    {
        string prefix = Unique("6", 14);
        // This pay type also carries operIncr. Serial 000022 after a fresh prefix shows the row
        // was written.
        var item = new { payType = "22", payKind = "3", cardNo = "ALI001", operAmt = "8", operIncr = "0.5", tradeNo = "T7", storeId = "001", operUser = "9001", correctFlag = "0", cardBillNo = prefix + "000022" };
        Assert.Equal("0", (string)First("CheckPayVerification", new { channel = "obbevan", itemList = new[] { item } })["code"]);
        Assert.Equal("000022", BillSerial(prefix));
    }
}
