using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Controllers;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.Tests;

public class ApplicationTests : AdminTests
{
    private const string url = "/api/v1/am/application";
    public const string Pets = "{\"swagger\":\"2.0\",\"info\":{\"title\":\"Pets\",\"version\":\"1\"},\"paths\":"
        + "{\"/pets\":{\"get\":{\"operationId\":\"listPets\"},\"post\":{\"summary\":\"Add pet\"}},\"/pets/{id}\":{\"get\":{}}}}";
    private const string Owners = "openapi: 3.0.1\ninfo: {title: Owners, version: '2'}\npaths:\n"
        + "  /pets: {get: {operationId: listPets}}\n  /owners: {get: {operationId: listOwners}}\n";

    public ApplicationTests(AdminFactory factory) : base(factory)
    {
    }

    private async Task<HttpResponseMessage> UploadAsync(HttpMethod method, string path, string document, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        if (document != null)
        {
            form.Add(new StringContent(document), "File", "api.json");
        }
        for (int i = 0; i < fields.Length; i += 2)
        {
            form.Add(new StringContent(fields[i + 1]), fields[i]);
        }
        return await _client.SendAsync(new HttpRequestMessage(method, path) { Content = form });
    }

    [Fact]
    public async Task CreateReadsTheDocument()
    {
        var response = await UploadAsync(HttpMethod.Post, $"{url}/upload", Pets, "Name", "Pets", "BasePath", "/pets", "Region", "north");
        var application = await response.Content.ReadFromJsonAsync<AGApplicationModel>();
        Assert.Equal("north", application.Region);
        Assert.Equal(new[] { "Add pet", "GET /pets/{id}", "listPets" }, application.Apis.Select(x => x.Name).OrderBy(x => x));
        Assert.Equal(2, (await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = "O", BasePath = "/o", SwaggerContent = Owners })).Apis.Count);

        Assert.Equal(HttpStatusCode.BadRequest, (await UploadAsync(HttpMethod.Post, $"{url}/upload", null, "Name", "x", "BasePath", "/x")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await UploadAsync(HttpMethod.Post, $"{url}/upload", Pets, "BasePath", "/x")).StatusCode);
        await SendAsync<object>(HttpMethod.Post, url, new ApplicationCreateModel { Name = "Bad", BasePath = "/bad", SwaggerContent = "{not: [a document" }, HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task UpdatesFollowTheDocument()
    {
        var application = await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = "Zoo", BasePath = "/zoo", SwaggerContent = Pets });
        var kept = application.Apis.Single(x => x.Name == "listPets");
        await PutAsync<ApiModel>($"/api/v1/am/api/{kept.Id}", new ApiUpdateModel { Name = "listPets", Path = "/pets", Method = "GET", ServiceScheme = "https" });

        var updated = await (await UploadAsync(HttpMethod.Put, $"{url}/{application.Id}/upload", Owners)).Content.ReadFromJsonAsync<AGApplicationModel>();
        Assert.Equal(new[] { "listOwners", "listPets" }, updated.Apis.Select(x => x.Name).OrderBy(x => x));
        Assert.Equal("https", (await GetAsync<ApiModel>($"/api/v1/am/api/{kept.Id}")).ServiceScheme);

        updated = await PutAsync<AGApplicationModel>($"{url}/{application.Id}", new ApplicationUpdateModel { Name = "Zoo 2", BasePath = "/zoo2" });
        Assert.Equal(new[] { "Zoo 2", "/zoo2" }, new[] { updated.Name, updated.BasePath });
        Assert.Equal(2, updated.Apis.Count);
    }

    [Fact]
    public async Task SettingsChangeOnlyTheirFields()
    {
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new PolicyCreateModel { Name = "Gold" });
        var id = (await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = "Farm", BasePath = "/farm", Region = "south" })).Id;
        await PutAsync<AGApplicationModel>($"{url}/{id}/policy_config/{policy.Id}");
        await PutAsync<AGApplicationModel>($"{url}/{id}/connection_config", new ApplicationConnectionModel { ServiceHostAndPorts = "a:1,b:2" });
        await PutAsync<AGApplicationModel>($"{url}/{id}/advanced_config", new ApiAdvancedConfigModel { LoadBalancerType = "RoundRobin", TimeoutValue = 30 });
        await PutAsync<AGApplicationModel>($"{url}/{id}/document_config", new DocumentConfigModel { Description = "Farm API" });

        Assert.Equal(30, (await GetAsync<ApiAdvancedConfigModel>($"{url}/{id}/advanced_config")).TimeoutValue);
        Assert.Equal("Farm API", (await GetAsync<DocumentConfigModel>($"{url}/{id}/document_config")).Description);
        var application = await GetAsync<AGApplicationModel>($"{url}/{id}");
        Assert.Equal(new[] { "south", "a:1,b:2", "RoundRobin", "Gold" }, new[] { application.Region, application.ServiceHostAndPorts, application.LoadBalancerType, application.Policy.Name });
    }

    [Fact]
    public async Task CategoryRegisterFiltersAndDeleteTakesTheApis()
    {
        var category = await PostAsync<CategoryModel>("/api/v1/am/category", new CategoryCreateModel { Name = "Animals" });
        var cats = await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = "Cats", BasePath = "/cats", SwaggerContent = Pets });
        var dogs = await PostAsync<AGApplicationModel>(url, new ApplicationCreateModel { Name = "Dogs", BasePath = "/dogs" });
        Assert.True(await PostAsync<bool>($"/api/v1/am/category/{category.Id}/register?applicationIds={cats.Id}&applicationIds={dogs.Id}"));

        Assert.Equal(2, (await GetAsync<List<BaseApplicationModel>>($"{url}/list?CategoryId={category.Id}")).Count);
        Assert.Equal(cats.Id, (await GetAsync<Pagination<BaseApplicationModel>>($"{url}?CategoryId={category.Id}&FullTextSearch=/CATS")).Content.Single().Id);

        await DeleteAsync<BaseApplicationModel>($"{url}/{cats.Id}");
        await DeleteAsync<List<BaseApplicationModel>>($"{url}?listId={dogs.Id}");
        Assert.Empty(await GetAsync<List<BaseApiModel>>($"/api/v1/am/api/list?ApplicationId={cats.Id}"));
        Assert.Empty(await GetAsync<List<BaseApplicationModel>>($"{url}/list?CategoryId={category.Id}"));
    }
}
