// Stand-in for the outside servers that the admin service calls: the API gateways, which take a
// routing configuration at {gateway}/administration/configuration.
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.StandIn;

public class StandInServer
{
    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5101");
        }
        var app = builder.Build();

        var configurations = new ConcurrentDictionary<string, string>();
        app.MapPost("/{gateway}/administration/configuration", async (string gateway, HttpRequest request) =>
        {
            configurations[gateway] = await new StreamReader(request.Body).ReadToEndAsync();
            return Results.Ok();
        });
        app.MapGet("/{gateway}/administration/configuration", (string gateway) =>
            configurations.TryGetValue(gateway, out var configuration) ? Results.Content(configuration, "application/json") : Results.NotFound());
        return app;
    }
}
