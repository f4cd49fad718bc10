/*
 * Integration tests, run over HTTP, for the APIs that belong to an application. One test covers
 * create, extended search, update, and single and bulk delete. The other checks that each settings
 * endpoint (policy, connection, advanced, document) changes only its own fields.
 */
namespace GALREVAN.APIGateway.Admin.Tests;

public class ApiTests : AdminTests
{
    public ApiTests(AdminFactory factory) : base(factory)
    {
    }

    [Fact]
    public async Task ApisAreManagedUnderTheirApplication()
    {
        var shop = (await CreateApplicationAsync("shop")).Id;
        // An application id that matches no application is expected to give 404.
        await SendAsync<object>(HttpMethod.Post, Apis, new { ApplicationId = Guid.NewGuid() }, HttpStatusCode.NotFound);
        var orders = await PostAsync<ApiModel>(Apis, new { ApplicationId = shop });
        var carts = await PostAsync<ApiModel>(Apis, new { ApplicationId = shop });
        await PutAsync<ApiModel>($"{Apis}/{orders.Id}", new { Name = "Orders", Path = "/orders" });

        // The search is expected to ignore case and to match on the path, so "/ORD" finds only
        // orders, because carts has no path. UpstreamPath is expected to join the application base
        // path /shop to /orders.
        var extend = (await GetAsync<Pagination<ExtendApiModel>>($"{Apis}/extend?ApplicationId={shop}&FullTextSearch=/ORD")).Content.Single();
        Assert.Equal("shop /shop/orders", $"{extend.ApplicationName} {extend.UpstreamPath}");
        await DeleteAsync<BaseApiModel>($"{Apis}/{carts.Id}");
        // Bulk delete takes its ids from the listId query value.
        await DeleteAsync<List<BaseApiModel>>($"{Apis}?listId={orders.Id}");
        Assert.Empty(await GetAsync<List<BaseApiModel>>($"{Apis}/list?ApplicationId={shop}"));
    }

    [Fact]
    public async Task SettingsChangeOnlyTheirFields()
    {
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new { Name = "Silver" });
        var url = $"{Apis}/{(await PostAsync<ApiModel>(Apis, new { ApplicationId = (await CreateApplicationAsync("bank")).Id, Name = "Pay" })).Id}";
        await PutAsync<ApiModel>($"{url}/policy_config/{policy.Id}");
        var authorization = new { Type = "Basic", Username = "u" };
        Assert.Contains("\"u\"", (await PutAsync<ApiModel>($"{url}/connection_config", new { ServiceAuthorization = authorization })).ServiceAuthorization);
        // Sending only ServiceHostAndPorts is expected to clear ServiceAuthorization, so
        // connection_config replaces its whole group instead of merging it.
        Assert.Null((await PutAsync<ApiModel>($"{url}/connection_config", new { ServiceHostAndPorts = "pay:80" })).ServiceAuthorization);
        await PutAsync<ApiAdvancedConfigModel>($"{url}/advanced_config", new { LoadBalancerType = "LeastConnection" });
        await PutAsync<ApiDocumentConfigModel>($"{url}/document_config", new { RequestExample = "{}" });

        Assert.Equal("LeastConnection", (await GetAsync<ApiAdvancedConfigModel>($"{url}/advanced_config")).LoadBalancerType);
        Assert.Equal("{}", (await GetAsync<ApiDocumentConfigModel>($"{url}/document_config")).RequestExample);
        var api = await GetAsync<ApiModel>(url);
        // The read model is expected to embed the policy and application names next to the API's
        // own fields.
        Assert.Equal("Pay pay:80 Silver bank", $"{api.Name} {api.ServiceHostAndPorts} {api.Policy.Name} {api.Application.Name}");
    }
}
