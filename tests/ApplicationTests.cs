/*
 * Integration tests for applications. They cover creating one from an uploaded Swagger or OpenAPI
 * document, re-uploading a document to update its APIs, the per-group settings endpoints, and
 * category registration with filtering and deletion.
 */
namespace GALREVAN.APIGateway.Admin.Tests;

public class ApplicationTests : AdminTests
{
    /// <summary>
    /// OpenAPI 3 written in YAML flow style, so uploads are expected to accept YAML as well as
    /// JSON. It keeps GET /pets (listPets) and adds GET /owners.
    /// </summary>
    private const string Owners = "openapi: 3.0.1\ninfo: {title: O, version: '2'}\npaths:\n  /pets: {get: {operationId: listPets}}\n  /owners: {get: {}}\n";

    public ApplicationTests(AdminFactory factory) : base(factory)
    {
    }

    /// <summary>
    /// fields holds name and value pairs taken two at a time and so needs an even count. The name
    /// File becomes a file part called api.json, and every other name becomes a plain form field.
    /// </summary>
    private async Task<HttpResponseMessage> UploadAsync(HttpMethod method, string url, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        for (int i = 0; i < fields.Length; i += 2)
        {
            if (fields[i] == "File")
            {
                form.Add(new StringContent(fields[i + 1]), "File", "api.json");
            }
            else
            {
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            }
        }
        return await _client.SendAsync(new HttpRequestMessage(method, url) { Content = form });
    }

    [Fact]
    public async Task CreateReadsTheDocument()
    {
        var response = await UploadAsync(HttpMethod.Post, $"{Applications}/upload", "File", Pets, "Name", "Pets", "BasePath", "/pets");
        var names = (await response.Content.ReadFromJsonAsync<AGApplicationModel>()).Apis.Select(x => x.Name).OrderBy(x => x);
        // Each API is expected to be named by its operationId, else by its summary, else by its
        // method and path.
        Assert.Equal(new[] { "Add pet", "GET /pets/{id}", "listPets" }, names);

        // An upload with no File part is expected to give 400, and so is malformed text in
        // SwaggerContent on the JSON create.
        Assert.Equal(HttpStatusCode.BadRequest, (await UploadAsync(HttpMethod.Post, $"{Applications}/upload", "Name", "x", "BasePath", "/x")).StatusCode);
        await SendAsync<object>(HttpMethod.Post, Applications, new { Name = "x", BasePath = "/x", SwaggerContent = "{not: [a" }, HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task UpdatesFollowTheDocument()
    {
        var application = await CreateApplicationAsync("zoo", Pets);
        var kept = $"{Apis}/{application.Apis.Single(x => x.Name == "listPets").Id}";
        // A custom ServiceScheme is set on listPets so the test can check that the re-upload keeps
        // it.
        await PutAsync<ApiModel>(kept, new { Name = "listPets", Path = "/pets", Method = "GET", ServiceScheme = "https" });

        var updated = await (await UploadAsync(HttpMethod.Put, $"{Applications}/{application.Id}/upload", "File", Owners)).Content.ReadFromJsonAsync<AGApplicationModel>();
        // Exactly two paths remain, so POST /pets and GET /pets/{id}, which are missing from
        // Owners, are expected to be removed. The matching GET /pets is kept along with its https
        // scheme, and /owners is added.
        Assert.Equal(new[] { "/owners", "/pets" }, updated.Apis.Select(x => x.Path).OrderBy(x => x));
        Assert.Equal("https", (await GetAsync<ApiModel>(kept)).ServiceScheme);
        // Renaming through the plain PUT is expected to return the new name.
        Assert.Equal("Zoo", (await PutAsync<AGApplicationModel>($"{Applications}/{application.Id}", new { Name = "Zoo", BasePath = "/z" })).Name);
    }

    [Fact]
    public async Task SettingsChangeOnlyTheirFields()
    {
        var policy = await PostAsync<PolicyModel>("/api/v1/am/policy", new { Name = "Gold" });
        var url = $"{Applications}/{(await CreateApplicationAsync("farm")).Id}";
        await PutAsync<AGApplicationModel>($"{url}/policy_config/{policy.Id}");
        // Several hosts go into one comma-separated string.
        await PutAsync<AGApplicationModel>($"{url}/connection_config", new { ServiceHostAndPorts = "a:1,b:2" });
        await PutAsync<AGApplicationModel>($"{url}/advanced_config", new { LoadBalancerType = "RoundRobin" });
        await PutAsync<AGApplicationModel>($"{url}/document_config", new { Description = "Farm API" });

        Assert.Equal("RoundRobin", (await GetAsync<ApiAdvancedConfigModel>($"{url}/advanced_config")).LoadBalancerType);
        Assert.Equal("Farm API", (await GetAsync<DocumentConfigModel>($"{url}/document_config")).Description);
        var application = await GetAsync<AGApplicationModel>(url);
        // BasePath is expected to survive the settings calls, since each one changes only its own
        // group.
        Assert.Equal(new[] { "/farm", "a:1,b:2", "Gold" }, new[] { application.BasePath, application.ServiceHostAndPorts, application.Policy.Name });
    }

    [Fact]
    public async Task CategoryRegisterFiltersAndDeleteTakesTheApis()
    {
        var category = (await PostAsync<CategoryModel>("/api/v1/am/category", new { Name = "Animals" })).Id;
        var cats = (await CreateApplicationAsync("cats", Pets)).Id;
        var dogs = (await CreateApplicationAsync("dogs")).Id;
        // The application ids go as repeated applicationIds query values, and the call is expected
        // to return true.
        Assert.True(await PostAsync<bool>($"/api/v1/am/category/{category}/register?applicationIds={cats}&applicationIds={dogs}"));
        // With both applications in the category, "/CATS" is expected to match only cats, by base
        // path and regardless of case.
        Assert.Equal(cats, (await GetAsync<Pagination<BaseApplicationModel>>($"{Applications}?CategoryId={category}&FullTextSearch=/CATS")).Content.Single().Id);

        // Deleting cats, which owns the three Pets APIs, is expected to delete those APIs as well.
        // After dogs is also removed through listId, the category is expected to list no
        // applications.
        await DeleteAsync<BaseApplicationModel>($"{Applications}/{cats}");
        await DeleteAsync<List<BaseApplicationModel>>($"{Applications}?listId={dogs}");
        Assert.Empty(await GetAsync<List<BaseApiModel>>($"{Apis}/list?ApplicationId={cats}"));
        Assert.Empty(await GetAsync<List<BaseApplicationModel>>($"{Applications}/list?CategoryId={category}"));
    }
}
