using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Controllers;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.Tests;

public class ApiTests : AdminTests
{
    private const string url = "/api/v1/am/api";

    public ApiTests(AdminFactory factory) : base(factory)
    {
    }

    [Fact]
    public async Task ApisAreManagedUnderTheirApplication()
    {
        var application = await PostAsync<AGApplicationModel>("/api/v1/am/application", new ApplicationCreateModel { Name = "Shop", BasePath = "/shop" });
        await SendAsync<object>(HttpMethod.Post, url, new ApiCreateModel { ApplicationId = Guid.NewGuid() }, HttpStatusCode.NotFound);
        var orders = await PostAsync<ApiModel>(url, new ApiCreateModel { ApplicationId = application.Id, Name = "Orders", Path = "/orders" });
        var carts = await PostAsync<ApiModel>(url, new ApiCreateModel { ApplicationId = application.Id, Name = "Carts", Path = "/carts" });
        await PutAsync<ApiModel>($"{url}/{orders.Id}", new ApiUpdateModel { Name = "Orders", Path = "/orders", Method = "POST" });

        var extend = (await GetAsync<Pagination<ExtendApiModel>>($"{url}/extend?ApplicationId={application.Id}&FullTextSearch=/ORD")).Content.Single();
        Assert.Equal(new[] { "Shop", "/shop/orders", "POST" }, new[] { extend.ApplicationName, extend.UpstreamPath, extend.Method });
        Assert.Equal(2, (await GetAsync<Pagination<BaseApiModel>>($"{url}?ApplicationId={application.Id}&Size=1")).TotalPages);

        await DeleteAsync<BaseApiModel>($"{url}/{carts.Id}");
        await DeleteAsync<List<BaseApiModel>>($"{url}?listId={orders.Id}");
        Assert.Empty(await GetAsync<List<BaseApiModel>>($"{url}/list?ApplicationId={application.Id}"));
    }

    [Fact]
    public async Task SettingsChangeOnlyTheirFields()
    {
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new PolicyCreateModel { Name = "Silver" });
        var application = await PostAsync<AGApplicationModel>("/api/v1/am/application", new ApplicationCreateModel { Name = "Bank", BasePath = "/bank" });
        var id = (await PostAsync<ApiModel>(url, new ApiCreateModel { ApplicationId = application.Id, Name = "Pay", Path = "/pay" })).Id;
        await PutAsync<ApiModel>($"{url}/{id}/policy_config/{policy.Id}");
        var authorization = new ApiServiceAuthorizationModel { Type = "Basic", Username = "u", Password = "p" };
        var connection = await PutAsync<ApiModel>($"{url}/{id}/connection_config", new ApiConnectionModel { ServiceHostAndPorts = "pay:443", ServiceAuthorization = authorization });
        Assert.Contains("\"Username\":\"u\"", connection.ServiceAuthorization);
        connection = await PutAsync<ApiModel>($"{url}/{id}/connection_config", new ApiConnectionModel { ServiceHostAndPorts = "pay:80" });
        Assert.Null(connection.ServiceAuthorization);
        await PutAsync<ApiAdvancedConfigModel>($"{url}/{id}/advanced_config", new ApiAdvancedConfigModel { LoadBalancerType = "LeastConnection" });
        await PutAsync<ApiDocumentConfigModel>($"{url}/{id}/document_config", new ApiDocumentConfigModel { RequestExample = "{}" });

        Assert.Equal("LeastConnection", (await GetAsync<ApiAdvancedConfigModel>($"{url}/{id}/advanced_config")).LoadBalancerType);
        Assert.Equal("{}", (await GetAsync<ApiDocumentConfigModel>($"{url}/{id}/document_config")).RequestExample);
        var api = await GetAsync<ApiModel>($"{url}/{id}");
        Assert.Equal(new[] { "Pay", "pay:80", "Silver", "Bank" }, new[] { api.Name, api.ServiceHostAndPorts, api.Policy.Name, api.Application.Name });
    }
}
