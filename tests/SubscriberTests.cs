/*
 * Drives subscriber management: creating and renaming subscribers, and registering them to
 * applications (directly or through a category), to single APIs and to custom API sets. It then
 * reads the per-subscriber lists back. Deletes return true only when something was removed, which
 * the tests check by deleting twice.
 */
namespace GALREVAN.APIGateway.Admin.Tests;

public class SubscriberTests : AdminTests
{
    /// <summary>
    /// The path is kept exactly as the endpoint spells it.
    /// </summary>
    private const string url = "/api/v1/am/subcriber";

    public SubscriberTests(AdminFactory factory) : base(factory)
    {
    }

    [Fact]
    public async Task SubscribersAndRegistrationsAreManaged()
    {
        var category = (await PostAsync<CategoryModel>("/api/v1/am/category", new { Name = "Group" })).Id;
        var pets = await CreateApplicationAsync("pets", Pets);
        var shop = (await CreateApplicationAsync("shop")).Id;
        // Registering pets into the category lets the group registration below reach it.
        await PostAsync<bool>($"/api/v1/am/category/{category}/register?applicationIds={pets.Id}");
        var id = (await PostAsync<SubscriberModel>(url, new { Name = "Beta" })).Id;
        Assert.Equal("Beta Ltd", (await PutAsync<SubscriberModel>($"{url}/{id}", new { Name = "Beta Ltd" })).Name);
        var subscriber = $"{url}/{id}";

        Assert.True(await PostAsync<bool>($"{subscriber}/register_group", new { CategoryId = category }));
        await PostAsync<bool>($"{subscriber}/register", new { ApplicationIds = new[] { pets.Id, shop } });
        await SendAsync<object>(HttpMethod.Post, $"{subscriber}/register", new { ApplicationIds = new[] { Guid.NewGuid() } }, HttpStatusCode.NotFound);
        // Pets is reached both through the group and directly, and shop directly, yet only two
        // applications are listed, so no application appears twice.
        Assert.Equal(2, (await GetAsync<List<BaseApplicationModel>>($"{subscriber}/register")).Count);
        Assert.True(await DeleteAsync<bool>($"{subscriber}/register?applicationId={shop}"));
        Assert.False(await DeleteAsync<bool>($"{subscriber}/register?applicationId={shop}"));

        var apiIds = pets.Apis.Select(x => x.Id).ToList();
        // The first API id is sent twice, yet one delete removes it fully, so the second delete
        // finds nothing and only the second id is left.
        await PostAsync<bool>($"{subscriber}/register_api", new { ApiIds = new[] { apiIds[0], apiIds[1], apiIds[0] } });
        Assert.True(await DeleteAsync<bool>($"{subscriber}/register_api?apiId={apiIds[0]}"));
        Assert.False(await DeleteAsync<bool>($"{subscriber}/register_api?apiId={apiIds[0]}"));
        Assert.Equal(apiIds[1], (await GetAsync<List<BaseApiModel>>($"{subscriber}/register_api")).Single().Id);
        // A bulk delete returns the subscribers it removed.
        Assert.Equal(id, (await DeleteAsync<List<SubscriberModel>>($"{url}?listId={id}")).Single().Id);
    }

    [Fact]
    public async Task CustomRegistrationsAndTheirSync()
    {
        var zoo = await CreateApplicationAsync("zoo", Pets);
        var apiIds = zoo.Apis.Select(x => x.Id).OrderBy(x => x).ToList();
        // Without a SubscriberId, a new subscriber is created from SubscriberName. The second call
        // reuses that id and adds the next API.
        var custom = await PostAsync<RegisterApiCustom>($"{url}/register_custom", new { SubscriberName = "Gamma", ApiIds = new[] { apiIds[0] } });
        await PostAsync<RegisterApiCustom>($"{url}/register_custom", new { custom.SubscriberId, ApiIds = new[] { apiIds[1] } });

        var delta = await PostAsync<SubscriberModel>(url, new { Name = "Delta" });
        await PostAsync<bool>($"{url}/{delta.Id}/register", new { ApplicationIds = new[] { zoo.Id } });
        // The sync list gives each subscriber's APIs: Gamma's two custom ones, and every API of
        // zoo for Delta, which registered the whole application. Both sides are sorted so that the
        // comparison ignores order.
        var sync = await GetAsync<List<RegisterApiCustom>>($"{url}/sync_register_custom");
        Assert.Equal(2, sync.Single(x => x.SubscriberId == custom.SubscriberId).ApiIds.Count);
        Assert.Equal(apiIds, sync.Single(x => x.SubscriberId == delta.Id).ApiIds.OrderBy(x => x));
    }
}
