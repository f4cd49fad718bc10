using Microsoft.AspNetCore.Builder;
using GALREVAN.StandIn;

namespace GALREVAN.APIGateway.Admin.Tests;

public class AdminFactory : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The Guid file name gives each factory an empty database, which Program's EnsureCreated
        // fills with tables at startup.
        builder.UseSetting("ConnectionStrings:AM", $"Data Source={Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")}");
    }
}

public class StandInFixture : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the system pick a free port. Address holds the real bound URL only after
    /// InitializeAsync has started the server.
    /// </summary>
    private readonly WebApplication _app = StandInServer.Create(new[] { "--urls", "http://127.0.0.1:0" });

    public string Address => _app.Urls.First();

    public Task InitializeAsync() => _app.StartAsync();

    public Task DisposeAsync() => _app.StopAsync();
}

public abstract class AdminTests : IClassFixture<AdminFactory>
{
    protected const string Applications = "/api/v1/am/application";
    protected const string Apis = "/api/v1/am/api";
    /// <summary>
    /// Swagger 2.0 document in single-quoted JSON with three operations: GET /pets with an
    /// operationId, POST /pets with only a summary, and GET /pets/{id} with neither.
    /// </summary>
    public const string Pets = "{'swagger':'2.0','info':{'title':'Pets','version':'1'},'paths':"
        + "{'/pets':{'get':{'operationId':'listPets'},'post':{'summary':'Add pet'}},'/pets/{id}':{'get':{}}}}";
    protected HttpClient _client;

    protected AdminTests(AdminFactory factory)
    {
        _client = factory.CreateClient();
    }

    protected async Task<T> SendAsync<T>(HttpMethod method, string url, object body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        // A null body sends no content; any other object is sent as JSON.
        var response = await _client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        // The status is checked before the body is read, so a wrong status fails on the status
        // rather than on parsing.
        Assert.Equal(expected, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<T>();
    }

    protected Task<T> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url);

    protected Task<T> PostAsync<T>(string url, object body = null) => SendAsync<T>(HttpMethod.Post, url, body);

    protected Task<T> PutAsync<T>(string url, object body = null) => SendAsync<T>(HttpMethod.Put, url, body);

    protected Task<T> DeleteAsync<T>(string url) => SendAsync<T>(HttpMethod.Delete, url);

    protected Task<AGApplicationModel> CreateApplicationAsync(string name, string document = null)
    {
        // BasePath is "/" plus the name, so "shop" gets "/shop"; ApiTests relies on this when it
        // expects the upstream path "/shop/orders".
        return PostAsync<AGApplicationModel>(Applications, new { Name = name, BasePath = "/" + name, SwaggerContent = document });
    }
}
