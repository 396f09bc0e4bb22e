// Stands in for the shop's SQL Server, which can't be had here: a small TDS listener that Mono's
// SqlClient logs in to as to SQL Server (the exchanges measured in shared/TDS-NOTES.md). It keeps
// member cards, cad_multi_reco, cad_bill_reco and bas_replace_amt in memory, seeded at start from
// sqlserver-data.json, answers exactly the statements that WebCardApiObbevan sends (parsing their
// literals), computes every answer from that state and returns every column as nvarchar text.
// Anything else, or a broken rule, is answered with a TDS error. A rollback puts the state back
// as it was at begin.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

class SqlServerStub
{
    class Card { public string cardNo, memberId, name, phone; public decimal points, stored; }
    class MultiReco { public string cardNo, kind, useType, tradeNo, storeId, operUser, cardBillNo; public decimal? amount; public int idirect, createdDays; public DateTime created; }
    class ReplaceAmt { public string recordNo, ltrType, repType; public int useStatus, usedFrom, startDays, endDays; public decimal circulation, useAmt; public DateTime start, end; }
    class State { public List<Card> cards; public List<MultiReco> multiReco; public List<string> billReco; public List<ReplaceAmt> replaceAmt; }
    class SqlError(string message) : Exception(message);
    record Result(string[] columns, List<string[]> rows);

    static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    static readonly Regex Literal = new(@"\G\s*(-\s*)?(?:'((?:[^']|'')*)'|(NULL)|(\d+(?:\.\d*)?|\.\d+))\s*(,|$)", RegexOptions.IgnoreCase);
    static readonly Regex Call = new(@"^\s*(?:exec(?:ute)?\s+)?(\w+)\s+(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    readonly object gate = new();
    readonly List<(Regex pattern, Func<string, Result> answer)> selects;
    State state;
    long transactions;

    public SqlServerStub(string dataFile)
    {
        state = JsonSerializer.Deserialize<State>(File.ReadAllText(dataFile), Json);
        state.multiReco.ForEach(r => r.created = DateTime.Today.AddDays(r.createdDays));
        state.replaceAmt.ForEach(c => (c.start, c.end) = (DateTime.Today.AddDays(c.startDays), DateTime.Today.AddDays(c.endDays)));
        // The three queries of WebCardApiObbevan, each with '{0}' where its value goes.
        selects = new()
        {
            (Template(" select isnull(convert(varchar(6),right(max(vbillno),6)),'0') as cardbillno from cad_bill_reco where left(vbillno,14) = '{0}' "), BillSerial),
            (Template("select isnull(convert(varchar(20),sum(nopramt * - idirect)), '0.00') as vvalue from cad_multi_reco where coperkind = '8' and vmulticardno = '{0}' and datediff(dd, dcreatetime, getdate()) = 0 "), TodayCost),
            (Template("select vrecordno AS couponNo, cltrtype AS vltrtype,(ncirculation * case iusestatus when 4 then -1 else 1 END ) AS denomination,couponStatus = '1'  from bas_replace_amt  where ((iusestatus = 1 and nuseamt = 0) or (iusestatus = 4 and nuseamt != 0 ) OR ( iusestatus = 1 and nuseamt > 0 AND creptype = '2' ))     and datediff(day,dstartdate,getdate()) >= 0     and datediff(day,getdate(),denddate) >= 0     and vrecordno = '{0}' "), CouponQuery),
        };
    }

    static Regex Template(string sql)
    {
        string Part(string text) => Regex.Replace(Regex.Escape(text.Trim()), @"(\\ )+", @"\s*");
        string[] parts = sql.Split("'{0}'");
        return new Regex(@"^\s*" + Part(parts[0]) + @"\s*'((?:[^']|'')*)'\s*" + Part(parts[1]) + @"\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    public void Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    // ---- TDS ----

    void Serve(TcpClient client)
    {
        string snapshot = null;            // the state at begin, while a transaction is open
        byte[] descriptor = new byte[8];
        using var stream = client.GetStream();
        try
        {
            for (var (type, body) = Read(stream); body != null; (type, body) = Read(stream))
            {
                var reply = new BinaryWriter(new MemoryStream());
                if (type == 0x12)          // PRELOGIN: version, encryption not supported
                    reply.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0C, 0x00, 0x0F, 0xA0, 0x00, 0x00, 0x02 });
                else if (type == 0x10)     // LOGIN7
                {
                    string program = "SQL Server stand-in";
                    reply.Write((byte)0xAD);
                    reply.Write((ushort)(10 + 2 * program.Length));
                    reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                    WriteName(reply, program);
                    reply.Write(new byte[] { 0x0C, 0x00, 0x0F, 0xA0 });
                    WriteDone(reply, 0, 0, 0);
                }
                else if (type == 0x0E)     // transaction manager: 5 begin, 7 commit, 8 rollback
                {
                    int request = BitConverter.ToUInt16(body, BitConverter.ToInt32(body, 0));
                    if (request == 5)
                    {
                        Monitor.Enter(gate);
                        snapshot = JsonSerializer.Serialize(state, Json);
                        descriptor = BitConverter.GetBytes(Interlocked.Increment(ref transactions));
                        reply.Write(new byte[] { 0xE3, 0x0B, 0x00, 0x08, 0x08 });
                        reply.Write(descriptor);
                        reply.Write((byte)0);
                    }
                    else
                    {
                        if (request == 8)
                            state = JsonSerializer.Deserialize<State>(snapshot, Json);
                        snapshot = null;
                        Monitor.Exit(gate);
                        reply.Write(new byte[] { 0xE3, 0x0B, 0x00, (byte)(request == 7 ? 0x09 : 0x0A), 0x00, 0x08 });
                        reply.Write(descriptor);
                    }
                    WriteDone(reply, 0, 0, 0);
                }
                else if (type == 0x01)     // SQL batch: ALL_HEADERS, then the statement
                {
                    int headers = BitConverter.ToInt32(body, 0);
                    string sql = Encoding.Unicode.GetString(body, headers, body.Length - headers);
                    try
                    {
                        Result result;
                        lock (gate)
                            result = Execute(sql);
                        if (result == null)
                            WriteDone(reply, 0x0010, 0x00E0, 1);
                        else
                            WriteResult(reply, result);
                    }
                    catch (Exception ex)
                    {
                        WriteError(reply, ex is SqlError ? ex.Message : "stand-in failure: " + ex.Message);
                    }
                }
                else
                    WriteError(reply, "unsupported TDS packet type " + type);
                Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("TDS connection ended: " + ex.Message);
        }
        finally
        {
            if (snapshot != null)          // the client went away inside a transaction
            {
                state = JsonSerializer.Deserialize<State>(snapshot, Json);
                Monitor.Exit(gate);
            }
        }
    }

    // One message: packets collected until the one whose status has bit 0x01. Null at the end.
    static (byte type, byte[] body) Read(Stream stream)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8)
                return (0, null);
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            if (stream.ReadAtLeast(part, part.Length, false) < part.Length)
                return (0, null);
            body.Write(part);
        } while ((header[1] & 0x01) == 0);
        return (header[0], body.ToArray());
    }

    static void Send(Stream stream, byte[] payload)
    {
        const int room = 4096 - 8;
        for (int at = 0; at < payload.Length; at += room)
        {
            int length = Math.Min(room, payload.Length - at);
            bool last = at + length == payload.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
            stream.Write(payload, at, length);
        }
    }

    static void WriteName(BinaryWriter w, string name)
    {
        w.Write((byte)name.Length);
        w.Write(Encoding.Unicode.GetBytes(name));
    }

    static void WriteDone(BinaryWriter w, ushort status, ushort command, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void WriteResult(BinaryWriter w, Result result)
    {
        w.Write((byte)0x81);
        w.Write((ushort)result.columns.Length);
        foreach (string column in result.columns)
        {
            w.Write(0);                    // user type
            w.Write((ushort)0x0001);       // nullable
            w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });  // nvarchar(4000), collation
            WriteName(w, column);
        }
        foreach (string[] row in result.rows)
        {
            w.Write((byte)0xD1);
            foreach (string value in row)
            {
                w.Write((ushort)(value == null ? 0xFFFF : 2 * value.Length));
                w.Write(Encoding.Unicode.GetBytes(value ?? ""));
            }
        }
        WriteDone(w, 0x0010, 0x00C1, result.rows.Count);
    }

    static void WriteError(BinaryWriter w, string message)
    {
        string server = "stand-in";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);                  // state
        w.Write((byte)16);                 // class
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        WriteName(w, server);
        WriteName(w, "");
        w.Write(1);                        // line
        WriteDone(w, 0x0002, 0, 0);
    }

    // ---- T-SQL ----

    Result Execute(string sql)
    {
        foreach (var (pattern, answer) in selects)
        {
            var match = pattern.Match(sql);
            if (match.Success)
                return answer(match.Groups[1].Value.Replace("''", "'"));
        }
        var call = Call.Match(sql);
        if (!call.Success)
            throw new SqlError("Incorrect syntax: " + sql.Trim());
        var a = Arguments(call.Groups[2].Value);
        switch (call.Groups[1].Value.ToLowerInvariant())
        {
            case "psal_card_info_query" when a.Count == 1:
                return MemberRow(Text(a[0]), "member_id", "member_name", "cardno", "phone_no", "member_point", "save_balance");
            case "pandroid_get_member_info" when a.Count == 1:
                return MemberRow(Text(a[0]), "cardno", "member_name", "save_balance");
            case "psal_save_card_reco_webservice" when a.Count == 9:
                // card, useType, tradeNo, storeId, kind, amount, operUser, cardBillNo, correctFlag
                CardOperation(Text(a[0]), Text(a[4]), Number(a[5]), Number(a[8]) == 1);
                AddRow(Text(a[0]), Text(a[1]), Text(a[2]), Text(a[3]), Text(a[4]), Number(a[5]), Text(a[4]) == "8" ? -1 : 1, Text(a[6]), Text(a[7]), Number(a[8]) == 1);
                return null;
            case "psal_save_checkpay_webservice" when a.Count == 9:
                // type, card or coupon number, tradeNo, storeId, kind, amount, operUser, cardBillNo, correctFlag
                if (Text(a[0]) == "4")
                    CardOperation(Text(a[1]), "8", Number(a[5]), Number(a[8]) == 1);
                else if (Text(a[0]) == "6")
                    Redeem(Text(a[1]), Number(a[5]) ?? 0, Number(a[8]) == 1);
                AddRow(Text(a[1]), Text(a[0]), Text(a[2]), Text(a[3]), Text(a[4]), Number(a[5]), Text(a[0]) == "4" ? -1 : 1, Text(a[6]), Text(a[7]), Number(a[8]) == 1);
                return null;
            case "psal_save_checkpay22_webservice" when a.Count == 10:
                // type, card, tradeNo, storeId, kind, amount, operUser, operIncr, cardBillNo, correctFlag
                AddRow(Text(a[1]), Text(a[0]), Text(a[2]), Text(a[3]), Text(a[4]), Number(a[5]), 1, Text(a[6]), Text(a[8]), Number(a[9]) == 1);
                return null;
            case "pandroid_card_oper_reco" when a.Count == 7:
                // card, tradeNo, storeId, kind, idirect, amount, operUser
                int idirect = (int)(Number(a[4]) ?? 1);
                if (Text(a[3]) == "8")
                    ChangeStored(FindCard(Text(a[0]), Number(a[5])), Number(a[5]).Value * idirect);
                AddRow(Text(a[0]), "", Text(a[1]), Text(a[2]), Text(a[3]), Number(a[5]), idirect, Text(a[6]), "", false);
                return null;
        }
        throw new SqlError("Could not find stored procedure '" + call.Groups[1].Value + "' taking " + a.Count + " arguments.");
    }

    // Literals separated by commas: 'text' (with ''), numbers, NULL; a minus negates a number and
    // is refused before text, as SQL Server does.
    static List<object> Arguments(string text)
    {
        var values = new List<object>();
        for (int at = 0; at < text.Length;)
        {
            var match = Literal.Match(text, at);
            if (!match.Success || (match.Groups[5].Value == "," && match.Index + match.Length == text.Length))
                throw new SqlError("Incorrect syntax near '" + text.Substring(at).Trim() + "'.");
            object value = match.Groups[2].Success ? match.Groups[2].Value.Replace("''", "'")
                : match.Groups[3].Success ? null : decimal.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
            if (match.Groups[1].Success && match.Groups[2].Success)
                throw new SqlError("Operand data type varchar is invalid for minus operator.");
            values.Add(match.Groups[1].Success && value != null ? -Number(value) : value);
            at = match.Index + match.Length;
        }
        return values;
    }

    static string Text(object value) => value is decimal number ? number.ToString(CultureInfo.InvariantCulture) : (string)value;

    static decimal? Number(object value)
    {
        if (value is string text)
            return decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number) ? number
                : throw new SqlError("Error converting data type varchar to numeric: '" + text + "'.");
        return (decimal?)value;
    }

    static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

    Result MemberRow(string cardOrPhone, params string[] columns)
    {
        var card = state.cards.FirstOrDefault(c => c.cardNo == cardOrPhone || c.phone == cardOrPhone);
        if (card == null)
            return new Result(new[] { "code", "message" }, new() { new[] { "1", "会员不存在:" + cardOrPhone } });
        var values = new Dictionary<string, string> { ["member_id"] = card.memberId, ["member_name"] = card.name, ["cardno"] = card.cardNo,
            ["phone_no"] = card.phone, ["member_point"] = Money(card.points), ["save_balance"] = Money(card.stored) };
        return new Result(columns.Prepend("message").Prepend("code").ToArray(), new() { columns.Select(c => values[c]).Prepend("").Prepend("0").ToArray() });
    }

    Card FindCard(string cardNo, decimal? amount)
    {
        if (amount == null)
            throw new SqlError("操作数值不能为空:" + cardNo);
        return state.cards.FirstOrDefault(c => c.cardNo == cardNo) ?? throw new SqlError("会员卡不存在:" + cardNo);
    }

    // Kind '7' moves points by the amount, kind '8' stored value by amount × idirect (-1); a
    // correction applies the amount reversed.
    void CardOperation(string cardNo, string kind, decimal? amount, bool correct)
    {
        var card = FindCard(cardNo, amount);
        decimal change = correct ? -amount.Value : amount.Value;
        if (kind == "7")
        {
            if (card.points + change < 0)
                throw new SqlError("积分不足:" + cardNo);
            card.points += change;
        }
        else if (kind == "8")
            ChangeStored(card, -change);
    }

    static void ChangeStored(Card card, decimal change)
    {
        if (card.stored + change < 0)
            throw new SqlError("储值余额不足:" + card.cardNo);
        card.stored += change;
    }

    void AddRow(string cardNo, string useType, string tradeNo, string storeId, string kind, decimal? amount, int idirect, string operUser, string cardBillNo, bool correct)
    {
        state.multiReco.Add(new MultiReco { cardNo = cardNo, useType = useType, tradeNo = tradeNo, storeId = storeId, kind = kind,
            amount = correct ? -amount : amount, idirect = idirect, operUser = operUser, cardBillNo = cardBillNo, created = DateTime.Now });
        if (!string.IsNullOrEmpty(cardBillNo))
            state.billReco.Add(cardBillNo);
    }

    bool Usable(ReplaceAmt c) =>
        ((c.useStatus == 1 && c.useAmt == 0) || (c.useStatus == 4 && c.useAmt != 0) || (c.useStatus == 1 && c.useAmt > 0 && c.repType == "2"))
        && c.start <= DateTime.Today && DateTime.Today <= c.end;

    // Redeeming marks the coupon used (status 2); a correction gives a coupon redeemed here back
    // the status it had.
    void Redeem(string couponNo, decimal amount, bool correct)
    {
        var coupon = state.replaceAmt.FirstOrDefault(c => c.recordNo == couponNo);
        if (correct)
        {
            if (coupon == null || coupon.useStatus != 2 || coupon.usedFrom == 0)
                throw new SqlError("券未核销,不能冲正:" + couponNo);
            (coupon.useStatus, coupon.usedFrom, coupon.useAmt) = (coupon.usedFrom, 0, coupon.useAmt - amount);
        }
        else
        {
            if (coupon == null || !Usable(coupon))
                throw new SqlError("券不存在或不可用:" + couponNo);
            (coupon.usedFrom, coupon.useStatus, coupon.useAmt) = (coupon.useStatus, 2, coupon.useAmt + amount);
        }
    }

    Result BillSerial(string prefix)
    {
        string max = state.billReco.Where(b => b.Length >= 14 ? b[..14] == prefix : b == prefix).Max(StringComparer.Ordinal);
        return new Result(new[] { "cardbillno" }, new() { new[] { max == null ? "0" : max[Math.Max(0, max.Length - 6)..] } });
    }

    Result TodayCost(string cardNo)
    {
        var amounts = state.multiReco.Where(r => r.kind == "8" && r.cardNo == cardNo && r.created.Date == DateTime.Today && r.amount != null).ToList();
        return new Result(new[] { "vvalue" }, new() { new[] { amounts.Count == 0 ? "0.00" : Money(amounts.Sum(r => r.amount.Value * -r.idirect)) } });
    }

    Result CouponQuery(string couponNo)
    {
        var rows = state.replaceAmt.Where(c => c.recordNo == couponNo && Usable(c))
            .Select(c => new[] { c.recordNo, c.ltrType, Money(c.circulation * (c.useStatus == 4 ? -1 : 1)), "1" }).ToList();
        return new Result(new[] { "couponNo", "vltrtype", "denomination", "couponStatus" }, rows);
    }
}
