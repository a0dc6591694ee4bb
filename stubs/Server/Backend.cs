// Part of the backend stand-in (see Program.cs): the routes.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Json;

namespace WelvaNia.Server
{
    public static class Backend
    {
        /// <summary>A server on url with fresh data; port 0 takes a free one (see app.Urls after start).</summary>
        public static WebApplication Create(string url)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Services.Configure<JsonOptions>(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var data = new Store(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            builder.Services.AddSingleton(data);
            var app = builder.Build();
            Map(app, data);
            return app;
        }

        static IResult Answer(string status, string message, string name = null, JsonNode value = null)
        {
            var body = new JsonObject { ["statusCode"] = status, ["responseMessage"] = message };
            if (name != null) body[name] = value;
            return Results.Json(body);
        }

        static async Task<JsonObject> Body(HttpRequest request)
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
        }

        static void Map(WebApplication app, Store data)
        {
            app.MapGet("/tables/{table}", (string table, HttpRequest request) =>
            {
                var q = request.Query;
                // Only $filter, $skip, $top and __includeDeleted are read here; an OData table
                // controller would also honour $orderby, $select and $inlinecount, which this
                // route ignores.
                var rows = data.Query(table, q["$filter"], q["__includeDeleted"] == "true",
                    int.TryParse(q["$skip"], out var skip) ? skip : 0, int.TryParse(q["$top"], out var top) ? top : 50);
                return Results.Json(new JsonArray(rows.ToArray()));
            });
            app.MapPost("/tables/{table}", async (string table, HttpRequest request) =>
            {
                var (status, row) = data.Insert(table, await Body(request));
                return Results.Json(row, statusCode: status);
            });
            // Table routes exist for GET, POST and PATCH only, so a DELETE, which an Azure Mobile
            // Apps table answers with a soft delete, finds no route here.
            app.MapMethods("/tables/{table}/{id}", new[] { "PATCH" }, async (string table, string id, HttpRequest request) =>
            {
                var (status, row) = data.Update(table, id, await Body(request), request.Headers.IfMatch.ToString().Trim('"'));
                return Results.Json(row, statusCode: status);
            });

            app.MapPost("/api/User/UserLogin", async (HttpRequest request) =>
            {
                var body = await Body(request);
                var promoter = data.Promoter((string)body["Promoter_ID"]);
                if (promoter == null || (string)promoter["Password"] != (string)body["Password"])
                    return Answer("NotFound", "Invalid UserId or Password!");
                if ((bool?)promoter["Active"] == false)
                    return Answer("NotAcceptable", "Your account is not active, please contact your supervisor!");
                var user = promoter.DeepClone().AsObject();
                user.Remove("Password");
                return Answer("OK", "Login Successfully", "user_detail", user);
            });
            app.MapGet("/api/User/GenerateOtp", (string id) =>
            {
                var otp = data.NewOtp(id);
                return otp == null ? Answer("NotFound", "UserId not Registered!") : Answer("OK", "OTP Generated", "result", otp);
            });
            app.MapPost("/api/User/UpdatePassword", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return data.SetPassword((string)body["Promoter_ID"], (string)body["Password"])
                    ? Answer("OK", "Password Changed Successfully")
                    : Answer("NotFound", "UserId not Registered!");
            });
            app.MapPost("/api/GetConsumerData", async (HttpRequest request) =>
            {
                var body = await Body(request);
                var consumer = data.Query("MfrConsumerDetail", null, false, 0, int.MaxValue)
                    .FirstOrDefault(c => (string)c["MobileNo"] == (string)body["MobileNo"]);
                return consumer == null ? Answer("NotFound", "Consumer not Registered!") : Answer("OK", "Consumer Found", "user_detail", consumer);
            });
            app.MapGet("/crm/fetchqrdetails/{code}", (string code) => Results.Json(new JsonArray(data.Product(code))));
            app.MapGet("/api/GetItemRate", () => Results.Json(data.Seed["rates"]));
            app.MapGet("/api/GetSurvey", () => Results.Json(data.Seed["surveys"]));
        }
    }
}
