using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Ocelot.Configuration.File;
using Xunit;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Controllers;
using GALREVAN.APIGateway.Admin.Infrastructure;

namespace GALREVAN.APIGateway.Admin.Tests;

public class DeployTests : AdminTests, IClassFixture<StandInFixture>
{
    private const string url = "/api/v1/am/application";
    private readonly StandInFixture _standIn;

    public DeployTests(AdminFactory factory, StandInFixture standIn) : base(factory)
    {
        _standIn = standIn;
    }

    private async Task<AGApplicationModel> CreateAsync(string basePath, bool deploy)
    {
        var application = await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = basePath, BasePath = basePath, SwaggerContent = ApplicationTests.Pets });
        await PutAsync<AGApplicationModel>($"{url}/{application.Id}/connection_config", new ApplicationConnectionModel
        {
            ServiceScheme = "https",
            ServiceHostAndPorts = "a.local:8443, b.local",
            ServiceAuthorization = new ApiServiceAuthorizationModel { Type = "Basic", Username = "u", Password = "p" }
        });
        if (deploy)
        {
            Assert.True(await PostAsync<bool>($"{url}/{application.Id}/deploy"));
        }
        return application;
    }

    [Fact]
    public async Task DeployTakesEachSettingFromTheApiBeforeTheApplication()
    {
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new PolicyCreateModel { Name = "Gold", Period = "1s", PeriodTimespan = 1, Limit = 10 });
        var shop = await CreateAsync("/shop", true);
        await CreateAsync("/bank", true);
        await CreateAsync("/hidden", false);
        await PutAsync<AGApplicationModel>($"{url}/{shop.Id}/policy_config/{policy.Id}");
        await PutAsync<AGApplicationModel>($"{url}/{shop.Id}/advanced_config", new ApiAdvancedConfigModel { LoadBalancerType = "RoundRobin", TimeoutValue = 30 });
        var own = shop.Apis.Single(x => x.Method == "POST").Id;
        await PutAsync<ApiModel>($"/api/v1/am/api/{own}/connection_config", new ApiConnectionModel { ServiceScheme = "http", ServiceHostAndPorts = "c.local", ServiceAuthorization = new ApiServiceAuthorizationModel { Type = "Bearer", Token = "t" } });
        await PutAsync<ApiAdvancedConfigModel>($"/api/v1/am/api/{own}/advanced_config", new ApiAdvancedConfigModel { TimeoutValue = 5 });

        var routes = (await PostAsync<FileConfiguration>($"{url}/all/deploy")).Routes;
        Assert.Equal(6, routes.Count);
        Assert.DoesNotContain(routes, x => x.UpstreamPathTemplate.StartsWith("/hidden"));
        var inherited = routes.Single(x => x.UpstreamPathTemplate == "/shop/pets/{id}");
        Assert.Equal(new[] { "/pets/{id}", "GET", "https", "Basic dTpw", "RoundRobin" }, new[] { inherited.DownstreamPathTemplate, inherited.UpstreamHttpMethod.Single(), inherited.DownstreamScheme, inherited.UpstreamHeaderTransform["Authorization"], inherited.LoadBalancerOptions.Type });
        Assert.Equal(new[] { "a.local:8443", "b.local:443" }, inherited.DownstreamHostAndPorts.Select(x => $"{x.Host}:{x.Port}"));
        Assert.Equal(10, inherited.RateLimitOptions.Limit);
        var route = routes.Single(x => x.UpstreamPathTemplate == "/shop/pets" && x.UpstreamHttpMethod.Single() == "POST");
        Assert.Equal(new[] { "http", "c.local", "Bearer t", "RoundRobin" }, new[] { route.DownstreamScheme, route.DownstreamHostAndPorts.Single().Host, route.UpstreamHeaderTransform["Authorization"], route.LoadBalancerOptions.Type });
        Assert.Equal(new[] { 80, 5 }, new[] { route.DownstreamHostAndPorts.Single().Port, route.QoSOptions.TimeoutValue });

        await PutAsync<AGApplicationModel>($"{url}/{shop.Id}/connection_config", new ApplicationConnectionModel { ServiceHostAndPorts = "a.local:port" });
        await SendAsync<object>(HttpMethod.Post, $"{url}/all/deploy", null, HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task ApplySendsTheConfigurationToEachGateway()
    {
        var config = new FileConfiguration { Routes = new List<FileRoute> { new FileRoute { UpstreamPathTemplate = "/x" } } };
        await PostAsync<AmGlobalConfig>("/api/v1/am/global_config", new AmGlobalConfig { GatewayUris = new List<string>() });
        await SendAsync<object>(HttpMethod.Post, $"{url}/all/apply", config, HttpStatusCode.BadRequest);

        var gateways = new List<string> { $"{_standIn.Address}/gw1", $"{_standIn.Address}/gw2" };
        await PostAsync<AmGlobalConfig>("/api/v1/am/global_config", new AmGlobalConfig { GatewayUris = gateways });
        Assert.True(await PostAsync<bool>($"{url}/all/apply", config));
        var applied = await new HttpClient().GetFromJsonAsync<FileConfiguration>($"{_standIn.Address}/gw2/administration/configuration");
        Assert.Equal("/x", applied.Routes.Single().UpstreamPathTemplate);
        Assert.StartsWith("2/2", await _client.GetStringAsync($"{url}/all/apply_process"));

        Assert.True(await PostAsync<bool>($"{url}/all/apply_item?gatewayUri={_standIn.Address}/gw3", config));
        Assert.StartsWith("1/1", await _client.GetStringAsync($"{url}/all/apply_process"));

        gateways.Add($"{_standIn.Address}/no/such");
        await PostAsync<AmGlobalConfig>("/api/v1/am/global_config", new AmGlobalConfig { GatewayUris = gateways });
        Assert.False(await PostAsync<bool>($"{url}/all/apply", config));
        Assert.Contains($"{_standIn.Address}/no/such: 404", await _client.GetStringAsync($"{url}/all/apply_process"));
    }

    [Fact]
    public async Task ExportWritesTheDocumentWithTheGatewayAddress()
    {
        await PostAsync<AmGlobalConfig>("/api/v1/am/global_config", new AmGlobalConfig { BaseUrl = "https://gateway.test" });
        var application = await CreateAsync("/zoo", false);
        var openApi = await _client.GetStringAsync($"{url}/export/openapi?id={application.Id}");
        Assert.Contains("\"openapi\": \"3.0", openApi);
        Assert.Contains("\"url\": \"https://gateway.test/zoo\"", openApi);
        var swagger = await _client.GetStringAsync($"{url}/export/swagger?id={application.Id}");
        Assert.Contains("\"basePath\": \"/zoo\"", swagger);
        await SendAsync<object>(HttpMethod.Get, $"{url}/export/swagger?id={Guid.NewGuid()}", null, HttpStatusCode.NotFound);
    }
}
