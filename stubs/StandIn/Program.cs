// Stand-in for the outside servers that the admin service calls: the API gateways, which take a
// routing configuration, and the provincial LGSP platform under /lgsp.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.StandIn;

public record Registration(string MaTinh, List<JsonElement> DichVu);

public class StandInServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5101");
        }
        var app = builder.Build();

        var configurations = new ConcurrentDictionary<string, string>();
        // Stores any posted body under the gateway name, with no token check or validation,
        // whereas Ocelot's administration API requires a bearer token.
        app.MapPost("/{gateway}/administration/configuration", async (string gateway, HttpRequest request) =>
            configurations[gateway] = await new StreamReader(request.Body).ReadToEndAsync());
        app.MapGet("/{gateway}/administration/configuration", (string gateway) =>
            configurations.TryGetValue(gateway, out var configuration) ? Results.Content(configuration, "application/json") : Results.NotFound());

        var credentials = Encoding.UTF8.GetBytes($"{app.Configuration["LGSP:ConsumerKey"]}:{app.Configuration["LGSP:ConsumerSecret"]}");
        var tokens = new ConcurrentDictionary<string, bool>();
        var registrations = new ConcurrentQueue<Registration>();
        var catalogue = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "danhmuc.json"))).RootElement;
        IEnumerable<JsonElement> List(string name) => catalogue.GetProperty(name).EnumerateArray();
        bool Authorized(HttpRequest request) => tokens.ContainsKey(request.Headers.Authorization.ToString().Replace("Bearer ", ""));

        app.MapPost("/lgsp/token", (HttpRequest request) =>
        {
            if (request.Headers.Authorization != "Basic " + Convert.ToBase64String(credentials))
            {
                return Results.Unauthorized();
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { access_token = token });
        });
        // Each list is filtered by its one query value, which its items carry under the query's name.
        app.MapGet("/lgsp/danhmuc/{name}", (string name, HttpRequest request) =>
        {
            var filter = request.Query.FirstOrDefault();
            var list = List(name).Where(x => filter.Key == null || x.GetProperty(filter.Key).GetString() == filter.Value);
            return Authorized(request) ? Results.Json(list) : Results.Unauthorized();
        });
        app.MapPost("/lgsp/dangky/cungcapdichvu", (Registration registration, HttpRequest request) =>
        {
            if (!Authorized(request))
            {
                return Results.Unauthorized();
            }
            if (registration.DichVu == null || registration.DichVu.Count == 0
                || registration.MaTinh != null && !List("tinh").Any(x => x.GetProperty("Ma").GetString() == registration.MaTinh))
            {
                return Results.BadRequest();
            }
            registrations.Enqueue(registration);
            return Results.Json(new { MaDangKy = "DK" + registrations.Count, TrangThai = "CHO_DUYET" });
        });
        return app;
    }
}
