/*
 * Exercises the admin catalogue endpoints through the shared client and the base class's typed
 * request helpers: the health probe, the global configuration round-trip, policy paging and
 * search, token generation and the category tree. Each test creates its data through the API and
 * reads it back, so the assertions depend on the order of the calls within that test.
 */
using GALREVAN.Framework.ApiUtils.Models;

namespace GALREVAN.APIGateway.Admin.Tests;

public class CatalogTests : AdminTests
{
    public CatalogTests(AdminFactory factory) : base(factory)
    {
    }

    [Fact]
    public async Task HealthAndGlobalConfigAnswer()
    {
        Assert.Equal("Hello, I'm gateway admin.", await _client.GetStringAsync("/health/check"));
        await PostAsync<AmGlobalConfig>("/api/v1/am/global_config", new { BaseUrl = "http://gw", GatewayUris = new[] { "http://b" } });
        var config = await GetAsync<AmGlobalConfig>("/api/v1/am/global_config");
        Assert.Equal("http://gw http://b", $"{config.BaseUrl} {config.GatewayUris.Single()}");
    }

    [Fact]
    public async Task PoliciesAreManagedAndPaged()
    {
        const string url = "/api/v1/am/policy";
        var ids = new List<Guid>();
        foreach (var name in new[] { "Bronze plan", "Silver plan", "Gold plan" })
        {
            ids.Add((await PostAsync<PolicyModel>(url, new { Name = name })).Id);
        }
        await PutAsync<PolicyModel>($"{url}/{ids[0]}", new { Name = "Bronze plan", Limit = 5 });
        // Three plans are stored and the search term is uppercase, so matching must ignore case.
        // The expectations fit newest-first ordering (Gold, Silver, Bronze), which leaves page 2
        // of size 2 holding only Bronze, with the limit of 5 set just above.
        var page = await GetAsync<Pagination<PolicyModel>>($"{url}?Page=2&Size=2&FullTextSearch=PLAN");
        Assert.Equal("3 2 5", $"{page.TotalElements} {page.TotalPages} {page.Content.Single().Limit}");
        Assert.Equal("Gold plan", (await GetAsync<List<PolicyModel>>($"{url}/list")).First().Name);

        await DeleteAsync<PolicyModel>($"{url}/{ids[2]}");
        Assert.Contains($"{ids[2]}", (await SendAsync<ErrorModel>(HttpMethod.Get, $"{url}/{ids[2]}", null, HttpStatusCode.NotFound)).Message);
        // The third id was already deleted, so the bulk delete returns only the two policies it
        // removed.
        Assert.Equal(2, (await DeleteAsync<List<PolicyModel>>($"{url}?listId={ids[0]}&listId={ids[1]}&listId={ids[2]}")).Count);
    }

    [Fact]
    public async Task TokensAreGenerated()
    {
        var url = $"/api/am/token/{(await PostAsync<TokenModel>("/api/am/token", new { Name = "mobile" })).Id}";
        var first = (await PostAsync<TokenModel>($"{url}/generate")).AccessToken;
        // Each generate call must yield a new 64-character uppercase hex token.
        Assert.Matches("^[0-9A-F]{64}$", first);
        Assert.NotEqual(first, (await PostAsync<TokenModel>($"{url}/generate")).AccessToken);
    }

    [Fact]
    public async Task CategoriesNestInTheTree()
    {
        const string url = "/api/v1/am/category";
        var root = await PostAsync<CategoryModel>(url, new { Name = "Health" });
        var child = await PostAsync<CategoryModel>(url, new { Name = "Hospitals", ParentId = root.Id });
        var grandchild = await PostAsync<CategoryModel>(url, new { Name = "Clinics" });
        // The grandchild starts as a root and is moved under the child by this update, so the tree
        // must show a single root with a three-level chain.
        await PutAsync<CategoryModel>($"{url}/{grandchild.Id}", new { Name = "Clinics", ParentId = child.Id });
        Assert.Equal(grandchild.Id, (await GetAsync<List<CategoryModel>>($"{url}/tree")).Single().Children.Single().Children.Single().Id);
    }
}
