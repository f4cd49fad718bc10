using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.Framework.ApiUtils.Models;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.Tests;

public class CatalogTests : AdminTests
{
    public CatalogTests(AdminFactory factory) : base(factory)
    {
    }

    [Fact]
    public async Task HealthCheckAnswers()
    {
        Assert.Equal("Hello, I'm gateway admin.", await _client.GetStringAsync("/health/check"));
    }

    [Fact]
    public async Task GlobalConfigIsStoredAsOneRow()
    {
        const string url = "/api/v1/am/global_config";
        await PostAsync<AmGlobalConfig>(url, new AmGlobalConfig { BaseUrl = "http://old", GatewayUris = new List<string> { "http://a" } });
        await PostAsync<AmGlobalConfig>(url, new AmGlobalConfig { BaseUrl = "http://gw", GatewayUris = new List<string> { "http://b" } });
        var config = await GetAsync<AmGlobalConfig>(url);
        Assert.Equal(new[] { "http://gw", "http://b" }, new[] { config.BaseUrl, config.GatewayUris.Single() });
    }

    [Fact]
    public async Task PoliciesAreManagedAndPaged()
    {
        const string url = "/api/v1/am/policy";
        var ids = new List<Guid>();
        foreach (var name in new[] { "Bronze plan", "Silver plan", "Gold plan" })
        {
            ids.Add((await PostAsync<PolicyModel>(url, new PolicyCreateModel { Name = name, Limit = 10 })).Id);
        }
        await PutAsync<PolicyModel>($"{url}/{ids[0]}", new PolicyModel { Name = "Bronze plan+", Limit = 5 });
        Assert.Equal(5, (await GetAsync<PolicyModel>($"{url}/{ids[0]}")).Limit);

        var page = await GetAsync<Pagination<PolicyModel>>($"{url}?Page=2&Size=2&FullTextSearch=PLAN");
        Assert.Equal(new[] { 3, 2 }, new[] { page.TotalElements, page.TotalPages });
        Assert.Equal("Bronze plan+", page.Content.Single().Name);
        Assert.Equal("Gold plan", (await GetAsync<List<PolicyModel>>($"{url}/list")).First().Name);

        await DeleteAsync<PolicyModel>($"{url}/{ids[2]}");
        var error = await SendAsync<ErrorModel>(HttpMethod.Get, $"{url}/{ids[2]}", null, HttpStatusCode.NotFound);
        Assert.Contains(ids[2].ToString(), error.Message);
        Assert.Equal(2, (await DeleteAsync<List<PolicyModel>>($"{url}?listId={ids[0]}&listId={ids[1]}&listId={ids[2]}")).Count);
    }

    [Fact]
    public async Task TokensAreManagedAndGenerated()
    {
        const string url = "/api/am/token";
        var subscriberId = Guid.NewGuid();
        var id = (await PostAsync<TokenModel>(url, new TokenCreateModel { Name = "mobile" })).Id;
        await PutAsync<TokenModel>($"{url}/{id}", new TokenModel { Name = "mobile app", SubscriberId = subscriberId });
        Assert.Equal(id, (await GetAsync<List<TokenModel>>($"{url}/list?SubscriberId={subscriberId}")).Single().Id);

        var first = (await PostAsync<TokenModel>($"{url}/{id}/generate")).AccessToken;
        var second = (await PostAsync<TokenModel>($"{url}/{id}/generate")).AccessToken;
        Assert.Matches("^[0-9A-F]{64}$", first);
        Assert.NotEqual(first, second);
        Assert.Equal(second, (await GetAsync<TokenModel>($"{url}/{id}")).AccessToken);
    }

    [Fact]
    public async Task CategoriesNestInTheTree()
    {
        const string url = "/api/v1/am/category";
        var root = await PostAsync<CategoryModel>(url, new CategoryCreateModel { Name = "Health" });
        var child = await PostAsync<CategoryModel>(url, new CategoryCreateModel { Name = "Hospitals", ParentId = root.Id });
        var grandchild = await PostAsync<CategoryModel>(url, new CategoryCreateModel { Name = "Clinics" });
        await PutAsync<CategoryModel>($"{url}/{grandchild.Id}", new CategoryUpdateModel { Name = "Clinics", ParentId = child.Id });

        var tree = await GetAsync<List<CategoryModel>>($"{url}/tree");
        Assert.Equal(grandchild.Id, tree.Single().Children.Single().Children.Single().Id);
        await DeleteAsync<CategoryModel>($"{url}/{child.Id}");
        Assert.Equal(2, (await GetAsync<List<CategoryModel>>($"{url}/tree")).Count);
    }
}
