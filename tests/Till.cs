using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

// The stand-ins' state carries over between tests and runs, so tests compare before and after.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Calls the service as a till does: POST /MemberService.asmx/&lt;Method&gt; with a JSON body.</summary>
static class Till
{
    static readonly HttpClient Http = new();
    static readonly string Url = Environment.GetEnvironmentVariable("SERVICE_URL")
        ?? throw new InvalidOperationException("SERVICE_URL is not set: run the tests with test.sh");

    public static JsonNode Call(string method, object body)
    {
        var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var reply = Http.PostAsync(Url + "/" + method, content).Result;
        return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
    }

    /// <summary>The first item of the answer's data.</summary>
    public static JsonNode First(string method, object body) => Call(method, body)["data"][0];

    public static decimal Number(JsonNode value) => decimal.Parse((string)value, CultureInfo.InvariantCulture);

    /// <summary>A value no earlier run has used.</summary>
    public static string Unique(string prefix, int length) => prefix + DateTime.Now.Ticks.ToString()[^(length - prefix.Length)..];
}
