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

namespace GALREVAN.APIGateway.Admin.Tests
{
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
            await SendAsync<AmGlobalConfig>(HttpMethod.Post, url, new AmGlobalConfig { BaseUrl = "http://old", GatewayUris = new List<string> { "http://a" } });
            await SendAsync<AmGlobalConfig>(HttpMethod.Post, url, new AmGlobalConfig { BaseUrl = "http://gw", GatewayUris = new List<string> { "http://b", "http://c" } });
            var config = await SendAsync<AmGlobalConfig>(HttpMethod.Get, url);
            Assert.Equal("http://gw", config.BaseUrl);
            Assert.Equal(new[] { "http://b", "http://c" }, config.GatewayUris);
        }

        [Fact]
        public async Task PoliciesAreManagedAndPaged()
        {
            const string url = "/api/v1/am/policy";
            var ids = new List<Guid>();
            foreach (var name in new[] { "Bronze plan", "Silver plan", "Gold plan" })
            {
                ids.Add((await SendAsync<PolicyModel>(HttpMethod.Post, url, new PolicyCreateModel { Name = name, Limit = 10 })).Id);
            }
            await SendAsync<PolicyModel>(HttpMethod.Put, $"{url}/{ids[0]}", new PolicyModel { Name = "Bronze plan+", Limit = 5 });
            Assert.Equal(5, (await SendAsync<PolicyModel>(HttpMethod.Get, $"{url}/{ids[0]}")).Limit);

            var page = await SendAsync<Pagination<PolicyModel>>(HttpMethod.Get, $"{url}?Page=2&Size=2&FullTextSearch=PLAN");
            Assert.Equal(new[] { 3, 2 }, new[] { page.TotalElements, page.TotalPages });
            Assert.Equal("Bronze plan+", page.Content.Single().Name);
            Assert.Equal("Gold plan", (await SendAsync<List<PolicyModel>>(HttpMethod.Get, $"{url}/list")).First().Name);

            await SendAsync<PolicyModel>(HttpMethod.Delete, $"{url}/{ids[2]}");
            var error = await SendAsync<ErrorModel>(HttpMethod.Get, $"{url}/{ids[2]}", null, HttpStatusCode.NotFound);
            Assert.Contains(ids[2].ToString(), error.Message);
            Assert.Equal(2, (await SendAsync<List<PolicyModel>>(HttpMethod.Delete, $"{url}?listId={ids[0]}&listId={ids[1]}&listId={ids[2]}")).Count);
        }

        [Fact]
        public async Task TokensAreManagedAndGenerated()
        {
            const string url = "/api/am/token";
            var subscriberId = Guid.NewGuid();
            var token = await SendAsync<TokenModel>(HttpMethod.Post, url, new TokenCreateModel { Name = "mobile" });
            await SendAsync<TokenModel>(HttpMethod.Put, $"{url}/{token.Id}", new TokenModel { Name = "mobile app", SubscriberId = subscriberId });
            Assert.Equal(token.Id, (await SendAsync<List<TokenModel>>(HttpMethod.Get, $"{url}/list?SubscriberId={subscriberId}")).Single().Id);

            var first = (await SendAsync<TokenModel>(HttpMethod.Post, $"{url}/{token.Id}/generate")).AccessToken;
            var second = (await SendAsync<TokenModel>(HttpMethod.Post, $"{url}/{token.Id}/generate")).AccessToken;
            Assert.Matches("^[0-9A-F]{64}$", first);
            Assert.NotEqual(first, second);
            Assert.Equal(second, (await SendAsync<TokenModel>(HttpMethod.Get, $"{url}/{token.Id}")).AccessToken);
        }

        [Fact]
        public async Task CategoriesNestInTheTree()
        {
            const string url = "/api/v1/am/category";
            var root = await SendAsync<CategoryModel>(HttpMethod.Post, url, new CategoryCreateModel { Name = "Health" });
            var child = await SendAsync<CategoryModel>(HttpMethod.Post, url, new CategoryCreateModel { Name = "Hospitals", ParentId = root.Id });
            var grandchild = await SendAsync<CategoryModel>(HttpMethod.Post, url, new CategoryCreateModel { Name = "Clinics" });
            await SendAsync<CategoryModel>(HttpMethod.Put, $"{url}/{grandchild.Id}", new CategoryUpdateModel { Name = "Clinics", ParentId = child.Id });

            var tree = await SendAsync<List<CategoryModel>>(HttpMethod.Get, $"{url}/tree");
            Assert.Equal(grandchild.Id, tree.Single().Children.Single().Children.Single().Id);
            Assert.Equal(child.Id, (await SendAsync<List<CategoryModel>>(HttpMethod.Get, $"{url}/tree?ParentId={root.Id}")).Single().Id);

            await SendAsync<CategoryModel>(HttpMethod.Delete, $"{url}/{child.Id}");
            Assert.Equal(2, (await SendAsync<List<CategoryModel>>(HttpMethod.Get, $"{url}/tree")).Count);
        }
    }
}
