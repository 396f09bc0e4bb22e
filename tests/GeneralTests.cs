/*
 * Checks answers that need no member data: the version call, a request missing its channel field,
 * and a channel the service does not know.
 */
using Xunit;
using static Till;

public class GeneralTests
{
    [Fact]
    public void GetVersion_reports_the_version()
    {
        var answer = Call("GetVersion", new { });
        Assert.Equal("0", (string)answer["code"]);
        // The version sits two levels deep, inside the first data item's own data array.
        Assert.Equal("1.0.0", (string)answer["data"][0]["data"][0]["Version"]);
    }

    [Fact]
    public void A_request_without_channel_names_the_field()
    {
        var answer = Call("MemberPointAdd", new { cardNo = "600001", integral = "1" });
        Assert.Equal("-1", (string)answer["code"]);
        Assert.Contains("channel", (string)answer["message"]);
    }

    [Fact]
    public void An_unknown_channel_answers_minus_two()
    {
        var answer = Call("GetMemberCardBillNo", new { channel = "x", cardNo = "1", param = "2" });
        Assert.Equal("-2", (string)answer["code"]);
    }
}
