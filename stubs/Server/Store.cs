// Part of the backend stand-in (see Program.cs): the in-memory data and the table rules of the
// Azure Mobile Apps protocol (system fields, optimistic concurrency, soft delete, $filter).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WelvaNia.Server
{
    public class Store
    {
        readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();
        DateTimeOffset last;

        public Store(string seed)
        {
            Seed = JsonNode.Parse(seed).AsObject();
            foreach (var table in Seed["tables"].AsObject())
                foreach (var row in table.Value.AsArray())
                    Insert(table.Key, row.DeepClone().AsObject());
        }

        public JsonObject Seed { get; }

        List<JsonObject> Table(string name)
        {
            if (!tables.TryGetValue(name, out var rows))
                tables[name] = rows = new List<JsonObject>();
            return rows;
        }

        /// <summary>A new, later time for each write, so that incremental pulls see every change.</summary>
        string Stamp(JsonObject row, bool created)
        {
            var now = DateTimeOffset.UtcNow;
            last = now > last.AddMilliseconds(1) ? now : last.AddMilliseconds(1);
            var text = last.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            if (created) row["createdAt"] = text;
            row["updatedAt"] = text;
            row["version"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(8));
            return text;
        }

        public List<JsonNode> Query(string table, string filter, bool includeDeleted, int skip, int top)
        {
            var match = Filter.Parse(filter);
            // Rows always come back ordered by their updatedAt text, whatever $orderby the client
            // sends; because Stamp writes one fixed format, this ordinal order is also time order.
            lock (this)
                return Table(table).Where(r => (includeDeleted || (bool?)r["deleted"] != true) && match(r))
                    .OrderBy(r => (string)r["updatedAt"], StringComparer.Ordinal).Skip(skip).Take(top)
                    .Select(r => r.DeepClone()).ToList();
        }

        public (int, JsonNode) Insert(string table, JsonObject item)
        {
            lock (this)
            {
                var id = (string)item["id"];
                if (string.IsNullOrEmpty(id)) item["id"] = id = Guid.NewGuid().ToString();
                var stored = Table(table).FirstOrDefault(r => (string)r["id"] == id);
                if (stored != null) return (409, stored.DeepClone());
                Stamp(item, true);
                item["deleted"] = false;
                Table(table).Add(item);
                return (201, item.DeepClone());
            }
        }

        /// <summary>With If-Match, the row's version must still be the one the client read.</summary>
        public (int, JsonNode) Update(string table, string id, JsonObject item, string ifMatch)
        {
            lock (this)
            {
                var stored = Table(table).FirstOrDefault(r => (string)r["id"] == id);
                if (stored == null) return (404, new JsonObject { ["error"] = "Not found" });
                if (ifMatch != "" && ifMatch != (string)stored["version"]) return (412, stored.DeepClone());
                foreach (var field in item.ToList())
                    if (field.Key != "id" && field.Key != "createdAt" && field.Key != "updatedAt" && field.Key != "version")
                        stored[field.Key] = field.Value?.DeepClone();
                Stamp(stored, false);
                return (200, stored.DeepClone());
            }
        }

        public JsonObject Promoter(string id)
        {
            return Seed["promoters"].AsArray().Select(p => p.AsObject()).FirstOrDefault(p => (string)p["Promoter_ID"] == id);
        }

        /// <summary>The text messages "sent" to promoters' phones, newest last; printed too.</summary>
        public List<string> Messages { get; } = new List<string>();

        public string NewOtp(string id)
        {
            var promoter = Promoter(id);
            if (promoter == null) return null;
            var otp = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            lock (this) Messages.Add("SMS to " + promoter["Promoter_Mobile"] + ": your OTP is " + otp);
            Console.WriteLine(Messages[^1]);
            return otp;
        }

        public bool SetPassword(string id, string password)
        {
            var promoter = Promoter(id);
            if (promoter == null) return false;
            lock (this) promoter["Password"] = password;
            return true;
        }

        /// <summary>The CRM's answer: the product of a known code, else an error text.</summary>
        public JsonNode Product(string code)
        {
            var product = Seed["products"][code];
            if (product == null)
                return new JsonObject { ["strQrID"] = code, ["strErr_msg"] = "Invalid QR Code " + code };
            var found = product.DeepClone().AsObject();
            found["strQrID"] = code;
            found["strErr_msg"] = "Sucess";
            return found;
        }
    }

    /// <summary>The OData $filter that the sync client sends: fields, text and date literals,
    /// eq and ge, and, and parentheses.</summary>
    static class Filter
    {
        /// <summary>
        /// Unlike full OData, only eq, ge, and and parentheses are understood. Operators such as
        /// ne, gt, lt, le and or, and function calls, leave tokens unread, so Parse rejects the
        /// filter. The words true, false and null are read as field names; those fields are
        /// missing, so such a comparison matches no row.
        /// </summary>
        static readonly Regex Token = new Regex(@"\s*(datetimeoffset'[^']*'|'(?:[^']|'')*'|\(|\)|[A-Za-z_][\w.]*)");

        public static Func<JsonObject, bool> Parse(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return _ => true;
            var tokens = Token.Matches(filter).Select(m => m.Groups[1].Value).ToList();
            int at = 0;
            var expression = And(tokens, ref at);
            if (at != tokens.Count) throw new BadHttpRequestException("Bad $filter: " + filter);
            return row => expression(row) is true;
        }

        static Func<JsonObject, object> And(List<string> t, ref int at)
        {
            var left = Comparison(t, ref at);
            while (at < t.Count && t[at] == "and")
            {
                at++;
                var l = left; var r = Comparison(t, ref at);
                left = row => l(row) is true && r(row) is true;
            }
            return left;
        }

        static Func<JsonObject, object> Comparison(List<string> t, ref int at)
        {
            var left = Primary(t, ref at);
            if (at >= t.Count || (t[at] != "eq" && t[at] != "ge")) return left;
            var op = t[at++];
            var right = Primary(t, ref at);
            return row =>
            {
                var c = Compare(left(row), right(row));
                return op == "eq" ? c == 0 : c >= 0;
            };
        }

        static Func<JsonObject, object> Primary(List<string> t, ref int at)
        {
            var token = t[at++];
            if (token == "(")
            {
                var inner = And(t, ref at);
                if (at >= t.Count || t[at++] != ")") throw new BadHttpRequestException("Missing ) in $filter");
                return inner;
            }
            if (token.StartsWith("datetimeoffset'"))
            {
                var date = DateTimeOffset.Parse(token[15..^1], CultureInfo.InvariantCulture);
                return _ => date;
            }
            if (token.StartsWith("'"))
            {
                var text = token[1..^1].Replace("''", "'");
                return _ => text;
            }
            return row => (row[token] as JsonValue)?.ToString();
        }

        static DateTimeOffset? Date(object value)
        {
            if (value is DateTimeOffset date) return date;
            return DateTimeOffset.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
        }

        /// <summary>A missing field matches nothing; a date is compared with a field's date text.</summary>
        static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is DateTimeOffset || b is DateTimeOffset)
                return Date(a) is DateTimeOffset x && Date(b) is DateTimeOffset y ? x.CompareTo(y) : null;
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
