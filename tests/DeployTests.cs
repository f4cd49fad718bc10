/*
 * Checks how the admin service turns stored applications, APIs and policies into Ocelot file
 * routes. It also checks that a configuration is pushed to the gateway addresses listed in the
 * global configuration, and that an application is exported as an OpenAPI or Swagger document. The
 * gateway addresses point at paths on the fixture's server, and a path it does not serve answers
 * 404, so it acts as a failing gateway.
 */
using Ocelot.Configuration.File;

namespace GALREVAN.APIGateway.Admin.Tests;

public class DeployTests : AdminTests, IClassFixture<StandInFixture>
{
    private const string GlobalConfig = "/api/v1/am/global_config";
    private readonly string _standIn;

    public DeployTests(AdminFactory factory, StandInFixture standIn) : base(factory)
    {
        _standIn = standIn.Address;
    }

    /// <summary>
    /// Flattens a route into one comparable line: method, scheme, hosts with ports, downstream path
    /// and Authorization header transform, then rate limit, load balancer type and QoS timeout.
    /// Each of the last three is empty when its options are absent.
    /// </summary>
    private static string Describe(FileRoute route)
    {
        var hosts = string.Join(",", route.DownstreamHostAndPorts.Select(x => $"{x.Host}:{x.Port}"));
        return $"{route.UpstreamHttpMethod.Single()} {route.DownstreamScheme}://{hosts}{route.DownstreamPathTemplate} {route.UpstreamHeaderTransform["Authorization"]} "
            + $"{route.RateLimitOptions?.Limit} {route.LoadBalancerOptions?.Type} {route.QoSOptions?.TimeoutValue}";
    }

    [Fact]
    public async Task DeployTakesEachSettingFromTheApiBeforeTheApplication()
    {
        // The policy's limit of 10 is expected on every route of the application it is attached
        // to.
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new { Name = "Gold", Limit = 10 });
        var shop = await CreateApplicationAsync("shop", Pets);
        foreach (var id in new[] { shop.Id, (await CreateApplicationAsync("bank", Pets)).Id })
        {
            Assert.True(await PostAsync<bool>($"{Applications}/{id}/deploy"));
        }
        // This application is never deployed, and the route count below is expected to leave it
        // out.
        await CreateApplicationAsync("hidden", Pets);
        var url = $"{Applications}/{shop.Id}";
        var authorization = new { Type = "Basic", Username = "u", Password = "p" };
        // A host without a port takes the scheme default, so "b" under https becomes b:443 below.
        await PutAsync<AGApplicationModel>($"{url}/connection_config", new { ServiceScheme = "https", ServiceHostAndPorts = "a:8443, b", ServiceAuthorization = authorization });
        await PutAsync<AGApplicationModel>($"{url}/policy_config/{policy.Id}");
        await PutAsync<AGApplicationModel>($"{url}/advanced_config", new { LoadBalancerType = "RoundRobin" });
        var own = $"{Apis}/{shop.Apis.Single(x => x.Method == "POST").Id}";
        await PutAsync<ApiModel>($"{own}/connection_config", new { ServiceScheme = "http", ServiceHostAndPorts = "c", ServiceAuthorization = new { Type = "Bearer", Token = "t" } });
        await PutAsync<ApiAdvancedConfigModel>($"{own}/advanced_config", new { TimeoutValue = 5 });

        var routes = (await PostAsync<FileConfiguration>($"{Applications}/all/deploy")).Routes;
        Assert.Equal(6, routes.Count);
        // Only the POST API received a timeout, so this route's QoS field stays empty and the line
        // ends in a space.
        Assert.Equal("GET https://a:8443,b:443/pets/{id} Basic dTpw 10 RoundRobin ", Describe(routes.Single(x => x.UpstreamPathTemplate == "/shop/pets/{id}")));
        Assert.Equal("POST http://c:80/pets Bearer t 10 RoundRobin 5", Describe(routes.Single(x => x.UpstreamPathTemplate == "/shop/pets" && x.UpstreamHttpMethod[0] == "POST")));

        // A port that is not a number makes the next deploy fail with 400.
        await PutAsync<AGApplicationModel>($"{url}/connection_config", new { ServiceHostAndPorts = "a:port" });
        await SendAsync<object>(HttpMethod.Post, $"{Applications}/all/deploy", null, HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task ApplySendsTheConfigurationToEachGateway()
    {
        var config = new { Routes = new[] { new { UpstreamPathTemplate = "/x" } } };
        // With no gateway addresses configured, applying has nowhere to send the configuration and
        // is refused with 400.
        await PostAsync<AmGlobalConfig>(GlobalConfig, new { });
        await SendAsync<object>(HttpMethod.Post, $"{Applications}/all/apply", config, HttpStatusCode.BadRequest);

        await PostAsync<AmGlobalConfig>(GlobalConfig, new { GatewayUris = new[] { $"{_standIn}/gw1", $"{_standIn}/gw2" } });
        Assert.True(await PostAsync<bool>($"{Applications}/all/apply", config));
        Assert.Contains("\"/x\"", await new HttpClient().GetStringAsync($"{_standIn}/gw2/administration/configuration"));
        // The progress text starts with a count out of the total, 2/2 once both gateways have
        // taken the configuration.
        Assert.StartsWith("2/2", await _client.GetStringAsync($"{Applications}/all/apply_process"));
        // A single gateway can be targeted by address even when the global configuration does not
        // list it.
        Assert.True(await PostAsync<bool>($"{Applications}/all/apply_item?gatewayUri={_standIn}/gw3", config));

        await PostAsync<AmGlobalConfig>(GlobalConfig, new { GatewayUris = new[] { $"{_standIn}/gw1", $"{_standIn}/no/such" } });
        // One failing gateway makes the whole apply return false, and the progress text names the
        // failing address with its status.
        Assert.False(await PostAsync<bool>($"{Applications}/all/apply", config));
        Assert.Contains("/no/such: 404", await _client.GetStringAsync($"{Applications}/all/apply_process"));
    }

    [Fact]
    public async Task ExportWritesTheDocumentWithTheGatewayAddress()
    {
        await PostAsync<AmGlobalConfig>(GlobalConfig, new { BaseUrl = "https://gateway.test" });
        var id = (await CreateApplicationAsync("zoo", Pets)).Id;
        // The exported server address joins the configured base URL with the application name, and
        // the Swagger export uses the name as its base path. An unknown id gives 404.
        Assert.Contains("\"url\": \"https://gateway.test/zoo\"", await _client.GetStringAsync($"{Applications}/export/openapi?id={id}"));
        Assert.Contains("\"basePath\": \"/zoo\"", await _client.GetStringAsync($"{Applications}/export/swagger?id={id}"));
        await SendAsync<object>(HttpMethod.Get, $"{Applications}/export/swagger?id={Guid.NewGuid()}", null, HttpStatusCode.NotFound);
    }
}
