/*
 * Runs the platform endpoints against the fixture's server by pointing LGSP:BaseUrl at its /lgsp
 * path, so tokens, catalogue lists and registrations are fetched from it over HTTP.
 */
namespace GALREVAN.APIGateway.Admin.Tests;

public class LGSPTests : AdminTests, IClassFixture<StandInFixture>
{
    private readonly WebApplicationFactory<Program> _factory;

    public LGSPTests(AdminFactory factory, StandInFixture standIn) : base(factory)
    {
        // The reconfigured factory replaces the base client, so requests sent through _client
        // reach a host that uses the redirected setting.
        _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("LGSP:BaseUrl", standIn.Address + "/lgsp"));
        _client = _factory.CreateClient();
    }

    [Fact]
    public async Task TokenAndCataloguesComeFromThePlatform()
    {
        Assert.Matches("^[0-9a-f]{32}$", await _client.GetStringAsync("/lgsp/token"));
        var refused = _factory.WithWebHostBuilder(builder => builder.UseSetting("LGSP:ConsumerSecret", "wrong")).CreateClient();
        // A wrong consumer secret makes the token request come back as 500 rather than as a client
        // error.
        Assert.Equal(HttpStatusCode.InternalServerError, (await refused.GetAsync("/lgsp/token")).StatusCode);

        Assert.Equal(2, (await GetAsync<List<GetTinhHuyenResponse>>("/lgsp/tinh")).Count);
        Assert.Equal("001", (await GetAsync<List<GetTinhHuyenResponse>>("/lgsp/huyen?matinh=01"))[0].Ma);
        // An unknown province code returns an empty list rather than an error.
        Assert.Empty(await GetAsync<List<GetTinhHuyenResponse>>("/lgsp/huyen?matinh=99"));
        Assert.Equal(20, (await GetAsync<List<GetNhomDuLieuResponse>>("/lgsp/nhom-du-lieu?idlinhvuc=2")).Single().Id);
        Assert.Equal(2, (await GetAsync<List<GetMauDichVuResponse>>("/lgsp/mau-dich-vu?nhomdulieu_id=10")).Count);
    }

    [Fact]
    public async Task RegistrationsAreSentAndTheirStateKept()
    {
        var application = await CreateApplicationAsync("clinics", Pets);
        var request = new { ApplicationId = application.Id, MaTinh = "01", MaHuyen = "001", NhomDuLieuId = 10, MauDichVuId = 100 };
        // The appId query carries a random id, yet the call succeeds, so the application is found
        // through ApplicationId in the body. The returned state is also stored on the application
        // record.
        var response = await PostAsync<DangKyCungCapDichVuResponse>($"/lgsp/dang-ky-cung-cap-dich-vu/ung-dung?appId={Guid.NewGuid()}", request);
        Assert.StartsWith("DK", response.MaDangKy);
        Assert.Equal(response.TrangThai, (await GetAsync<AGApplicationModel>($"{Applications}/{application.Id}")).TRANGTHAIDANGKY);
        // An empty body names no known application, so the call answers 404.
        await SendAsync<object>(HttpMethod.Post, $"/lgsp/dang-ky-cung-cap-dich-vu/ung-dung?appId={Guid.NewGuid()}", new { }, HttpStatusCode.NotFound);

        // Registering by API ids alone leaves the request waiting for approval.
        var byService = await PostAsync<DangKyCungCapDichVuResponse>("/lgsp/dang-ky-cung-cap-dich-vu/dich-vu", new { ListApiIds = new[] { application.Apis[0].Id } });
        Assert.Equal("CHO_DUYET", byService.TrangThai);
    }
}
