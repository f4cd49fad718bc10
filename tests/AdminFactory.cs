using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;
using GALREVAN.APIGateway.Admin;
using GALREVAN.StandIn;

namespace GALREVAN.APIGateway.Admin.Tests;

public class AdminFactory : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:AM", $"Data Source={Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")}");
    }
}

public class StandInFixture : IAsyncLifetime
{
    private readonly WebApplication _app = StandInServer.Create(new[] { "--urls", "http://127.0.0.1:0" });

    public string Address => _app.Urls.First();

    public Task InitializeAsync() => _app.StartAsync();

    public Task DisposeAsync() => _app.StopAsync();
}

public abstract class AdminTests : IClassFixture<AdminFactory>
{
    protected readonly HttpClient _client;

    protected AdminTests(AdminFactory factory)
    {
        _client = factory.CreateClient();
    }

    protected async Task<T> SendAsync<T>(HttpMethod method, string url, object body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await _client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        Assert.Equal(expected, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<T>();
    }

    protected Task<T> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url);

    protected Task<T> PostAsync<T>(string url, object body = null) => SendAsync<T>(HttpMethod.Post, url, body);

    protected Task<T> PutAsync<T>(string url, object body = null) => SendAsync<T>(HttpMethod.Put, url, body);

    protected Task<T> DeleteAsync<T>(string url) => SendAsync<T>(HttpMethod.Delete, url);
}
