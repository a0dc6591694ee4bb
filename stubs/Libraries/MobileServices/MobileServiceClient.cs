// Stand-in for Microsoft.Azure.Mobile.Client (not served by any registry): the offline-sync
// client that the app's LocalDbManager drives. Inserts and updates land in the local store and
// in a queue; PushAsync sends the queue in order and PullAsync brings the server's rows back,
// over the Azure Mobile Apps table protocol (version 2.0.0). The device's network switch
// (Plugin.Connectivity) is honoured: with it off, every call fails as it would on a phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient : IDisposable
    {
        readonly HttpClient http = new HttpClient();

        public MobileServiceClient(string mobileAppUri)
        {
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            http.DefaultRequestHeaders.Add("ZUMO-API-VERSION", "2.0.0");
            SyncContext = new MobileServiceSyncContext(this);
        }

        public Uri MobileAppUri { get; }

        public MobileServiceSyncContext SyncContext { get; }

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(SyncContext);
        }

        /// <summary>Sends one table request; the body of the answer is parsed when it is JSON.</summary>
        internal async Task<(HttpStatusCode status, JToken body)> SendAsync(HttpMethod method, string path, JObject item = null, string version = null)
        {
            if (!CrossConnectivity.Current.IsConnected)
                throw new HttpRequestException("The network is off.");
            var request = new HttpRequestMessage(method, new Uri(MobileAppUri, path));
            if (item != null)
                request.Content = new StringContent(item.ToString(Formatting.None), Encoding.UTF8, "application/json");
            if (version != null)
                request.Headers.TryAddWithoutValidation("If-Match", "\"" + version + "\"");
            using (var response = await http.SendAsync(request))
            {
                var text = await response.Content.ReadAsStringAsync();
                JToken body = null;
                if (text.StartsWith("{") || text.StartsWith("["))
                    body = JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                return (response.StatusCode, body);
            }
        }

        public void Dispose()
        {
            SyncContext.Store?.Dispose();
            http.Dispose();
        }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpStatusCode status) : base(message)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; }
    }
}

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public enum MobileServiceTableOperationKind { Insert, Update, Delete }

    /// <summary>The app hands in the default handler; conflicts are left to the caller.</summary>
    public class MobileServiceSyncHandler
    {
    }

    public class MobileServicePushCompletionResult
    {
        public MobileServicePushCompletionResult(List<MobileServiceTableOperationError> errors)
        {
            Errors = errors;
        }

        public IReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }
    }

    public class MobileServicePushFailedException : InvalidOperationException
    {
        public MobileServicePushFailedException(MobileServicePushCompletionResult result, Exception inner)
            : base("Push operation has failed.", inner)
        {
            PushResult = result;
        }

        public MobileServicePushCompletionResult PushResult { get; }
    }

    /// <summary>A queued operation that the server refused; it stays queued until cancelled.</summary>
    public class MobileServiceTableOperationError
    {
        readonly MobileServiceSyncContext context;
        readonly long seq;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, MobileServiceSQLiteStore.Operation operation, JObject item, JObject result, HttpStatusCode status)
        {
            this.context = context;
            seq = operation.Seq;
            OperationKind = operation.Kind;
            TableName = operation.Table;
            Item = item;
            Result = result;
            Status = status;
        }

        public MobileServiceTableOperationKind OperationKind { get; }
        public string TableName { get; }
        public JObject Item { get; }
        /// <summary>The server's copy of the item, when it sent one.</summary>
        public JObject Result { get; }
        public HttpStatusCode Status { get; }

        /// <summary>Drops the operation and keeps the given copy as the local item.</summary>
        public Task CancelAndUpdateItemAsync(JObject item)
        {
            context.Store.Dequeue(seq);
            context.Store.Upsert(TableName, item);
            return Task.CompletedTask;
        }

        /// <summary>Drops the operation and the local item.</summary>
        public Task CancelAndDiscardItemAsync()
        {
            context.Store.Dequeue(seq);
            context.Store.Delete(TableName, (string)Item["id"]);
            return Task.CompletedTask;
        }
    }

    public class MobileServiceSyncContext
    {
        readonly MobileServiceClient client;
        readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        internal MobileServiceSyncContext(MobileServiceClient client)
        {
            this.client = client;
        }

        internal MobileServiceSQLiteStore Store { get; private set; }

        /// <summary>Done before it returns, so calls made right after it work unawaited.</summary>
        public Task InitializeAsync(MobileServiceSQLiteStore store, MobileServiceSyncHandler handler)
        {
            // The handler argument is ignored, so unlike the library, which runs every pushed
            // operation through the handler's ExecuteTableOperationAsync and ends with its
            // OnPushCompleteAsync, refused operations reach the app only through the
            // MobileServicePushFailedException that PushAsync throws.
            store.Initialize();
            Store = store;
            return Task.CompletedTask;
        }

        /// <summary>The work runs off the caller's thread, so the lock is freed even when that
        /// thread's loop has stopped.</summary>
        internal async Task<T> LockedAsync<T>(Func<Task<T>> work)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try { return await Task.Run(work).ConfigureAwait(false); }
            finally { gate.Release(); }
        }

        /// <summary>Sends every queued operation in order. A network failure stops the push; an
        /// operation that the server refuses stays queued and is reported as an error.</summary>
        public Task PushAsync()
        {
            return LockedAsync(async () =>
            {
                var errors = new List<MobileServiceTableOperationError>();
                foreach (var operation in Store.Operations())
                {
                    var item = Store.Get(operation.Table, operation.ItemId);
                    if (item == null)
                    {
                        Store.Dequeue(operation.Seq);
                        continue;
                    }
                    (HttpStatusCode status, JToken body) answer;
                    try
                    {
                        answer = operation.Kind == MobileServiceTableOperationKind.Insert
                            ? await client.SendAsync(HttpMethod.Post, "tables/" + operation.Table, item)
                            : await client.SendAsync(new HttpMethod("PATCH"), "tables/" + operation.Table + "/" + Uri.EscapeDataString(operation.ItemId), item, (string)item["version"]);
                    }
                    catch (HttpRequestException e)
                    {
                        // Unlike the library's push result, this one has no push status, so a
                        // network stop and a refusal by the server differ only in whether
                        // InnerException is set; on a network stop the errors gathered so far are
                        // still reported.
                        throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), e);
                    }
                    if ((int)answer.status >= 200 && (int)answer.status < 300)
                    {
                        if (answer.body is JObject saved)
                            Store.Upsert(operation.Table, saved);
                        Store.Dequeue(operation.Seq);
                    }
                    else
                        errors.Add(new MobileServiceTableOperationError(this, operation, item, answer.body as JObject, answer.status));
                }
                if (errors.Count > 0)
                    throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), null);
                return true;
            });
        }

        /// <summary>Pulls the rows that match, page by page. With a query id only the rows updated
        /// since the last pull under that id are asked for.</summary>
        internal async Task PullAsync(string table, string queryId, string filter)
        {
            if (Store.Operations(table).Count > 0)
                await PushAsync();
            await LockedAsync(async () =>
            {
                const int pageSize = 50;
                var key = "deltaToken|" + table + "|" + queryId;
                var since = queryId == null ? null : Store.GetConfig(key);
                if (since != null)
                    filter = (filter == null ? "" : filter + " and ") + "(updatedAt ge datetimeoffset'" + since + "')";
                for (int skip = 0; ; skip += pageSize)
                {
                    var path = "tables/" + table + "?" + (filter == null ? "" : "$filter=" + Uri.EscapeDataString(filter) + "&")
                        + "$orderby=updatedAt&$skip=" + skip + "&$top=" + pageSize + "&__includeDeleted=true";
                    var answer = await client.SendAsync(HttpMethod.Get, path);
                    if (answer.status != HttpStatusCode.OK || !(answer.body is JArray rows))
                        throw new MobileServiceInvalidOperationException("The server refused the pull of " + table + ".", answer.status);
                    DateTimeOffset? newest = null;
                    foreach (JObject row in rows)
                    {
                        if ((bool?)row["deleted"] == true) Store.Delete(table, (string)row["id"]);
                        else Store.Upsert(table, row);
                        if (row["updatedAt"] != null)
                        {
                            var updated = DateTimeOffset.Parse((string)row["updatedAt"], CultureInfo.InvariantCulture);
                            if (newest == null || updated > newest) newest = updated;
                        }
                    }
                    if (queryId != null && newest != null)
                        Store.SetConfig(key, newest.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
                    if (rows.Count < pageSize)
                        return true;
                }
            });
        }
    }

    public interface IMobileServiceTableQuery<T>
    {
    }

    class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        public Expression<Func<T, bool>> Predicate;
    }

    public interface IMobileServiceSyncTable<T>
    {
        Task InsertAsync(T item);
        Task UpdateAsync(T item);
        Task<IEnumerable<T>> ToEnumerableAsync();
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query);
        Task PurgeAsync(string queryId, IMobileServiceTableQuery<T> query, bool force, CancellationToken cancellationToken);
    }

    class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        static readonly string[] SystemProperties = { "createdAt", "updatedAt", "version", "deleted" };
        readonly MobileServiceSyncContext context;
        readonly string table = typeof(T).Name;

        public MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            this.context = context;
        }

        /// <summary>The property named id in any case, or the one serialized as "id".</summary>
        static PropertyInfo IdProperty
        {
            get
            {
                var properties = typeof(T).GetProperties();
                return properties.FirstOrDefault(p => p.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == "id")
                    ?? properties.First(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));
            }
        }

        static string FieldName(MemberInfo member)
        {
            var name = member.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? member.Name;
            return string.Equals(name, "id", StringComparison.OrdinalIgnoreCase) ? "id" : name;
        }

        static JObject ToJson(T item)
        {
            var json = JObject.FromObject(item);
            var id = json.Properties().FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));
            if (id != null && id.Name != "id")
            {
                id.Remove();
                json["id"] = id.Value;
            }
            return json;
        }

        public Task InsertAsync(T item)
        {
            var json = ToJson(item);
            if (string.IsNullOrEmpty((string)json["id"]))
            {
                var id = Guid.NewGuid().ToString();
                IdProperty.SetValue(item, id);
                json["id"] = id;
            }
            if (context.Store.Get(table, (string)json["id"]) != null)
                throw new MobileServiceInvalidOperationException("An item with the same id is already in the local store.", HttpStatusCode.Conflict);
            context.Store.Upsert(table, json);
            context.Store.Enqueue(table, MobileServiceTableOperationKind.Insert, (string)json["id"]);
            return Task.CompletedTask;
        }

        /// <summary>The item's fields replace the local ones; the server's system fields stay.</summary>
        public Task UpdateAsync(T item)
        {
            var json = ToJson(item);
            var id = (string)json["id"];
            var stored = context.Store.Get(table, id) ?? new JObject();
            foreach (var property in json.Properties())
                if (!SystemProperties.Contains(property.Name) || stored[property.Name] == null)
                    stored[property.Name] = property.Value;
            context.Store.Upsert(table, stored);
            context.Store.Enqueue(table, MobileServiceTableOperationKind.Update, id);
            return Task.CompletedTask;
        }

        public Task<IEnumerable<T>> ToEnumerableAsync()
        {
            return Task.FromResult<IEnumerable<T>>(context.Store.All(table).Select(row => row.ToObject<T>()).ToList());
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T>();
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new MobileServiceTableQuery<T> { Predicate = predicate };
        }

        public Task PullAsync(string queryId, IMobileServiceTableQuery<T> query)
        {
            var predicate = ((MobileServiceTableQuery<T>)query).Predicate;
            return context.PullAsync(table, queryId, predicate == null ? null : Filter(predicate.Body));
        }

        /// <summary>Drops the matching local rows and that query id's pull position; forced, it
        /// also drops the table's queued operations, which otherwise forbid the purge.</summary>
        public Task PurgeAsync(string queryId, IMobileServiceTableQuery<T> query, bool force, CancellationToken cancellationToken)
        {
            var predicate = ((MobileServiceTableQuery<T>)query).Predicate?.Compile();
            return context.LockedAsync(() =>
            {
                if (context.Store.Operations(table).Count > 0)
                {
                    if (!force)
                        throw new InvalidOperationException("The table has operations waiting to be pushed.");
                    context.Store.DropOperations(table);
                }
                foreach (var row in context.Store.All(table))
                    if (predicate == null || predicate(row.ToObject<T>()))
                        context.Store.Delete(table, (string)row["id"]);
                if (queryId != null)
                    context.Store.SetConfig("deltaToken|" + table + "|" + queryId, null);
                return Task.FromResult(true);
            });
        }

        /// <summary>The OData $filter of a LINQ predicate: a field of the item equal to a text.</summary>
        static string Filter(Expression expression)
        {
            // Unlike the library, which turns most LINQ predicates into OData, this stub handles
            // only the form item.Field == value; any other node, such as an && or a comparison
            // other than ==, falls to the last branch, where the cast of its compiled result to
            // string throws.
            if (expression.NodeType == ExpressionType.Equal && expression is BinaryExpression binary)
                return "(" + Filter(binary.Left) + " eq " + Filter(binary.Right) + ")";
            if (expression is MemberExpression member && member.Expression is ParameterExpression)
                return FieldName(member.Member);
            var text = (string)Expression.Lambda(expression).Compile().DynamicInvoke();
            return "'" + text.Replace("'", "''") + "'";
        }
    }
}
