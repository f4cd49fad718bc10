/*
 * Calls an external HTTP service whose base URL and client credentials come from the "LGSP"
 * configuration section. Every call first fetches a fresh access token with the OAuth 2.0
 * client-credentials grant, then sends a Bearer-authorized GET, or a JSON POST when there is a
 * body. Lookups return the service's lists as received. The two registration methods gather API
 * rows, build each API's public URL from the global BaseUrl, the application's BasePath and the
 * API's Path, and post them. Registering by application also stores the returned status on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class GetTinhHuyenResponse
{
    public string Ma { get; set; }
    public string Ten { get; set; }
}

public class GetNhomDuLieuResponse
{
    public int Id { get; set; }
    public string Ten { get; set; }
}

public class GetMauDichVuResponse
{
    public int Id { get; set; }
    public string Ten { get; set; }
}

public class DangKyCungCapDichVuRequest
{
    public Guid? ApplicationId { get; set; }
    public string MaTinh { get; set; }
    public string MaHuyen { get; set; }
    public int? NhomDuLieuId { get; set; }
    public int? MauDichVuId { get; set; }
}

public class DangKyCungCapDichVuResponse
{
    public string MaDangKy { get; set; }
    public string TrangThai { get; set; }
}

public interface ILGSPHandler
{
    Task<string> GetToken();
    Task<List<GetTinhHuyenResponse>> GetTinh();
    Task<List<GetTinhHuyenResponse>> GetHuyen(string matinh);
    Task<List<GetNhomDuLieuResponse>> GetNhomDuLieuByLinhVuc(int idlinhvuc);
    Task<List<GetMauDichVuResponse>> GetMauDichVuByNhomDuLieu(int nhomdulieu_id);
    Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoUngDung(DangKyCungCapDichVuRequest request);
    Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoDichVu(List<Guid> apiIds);
}

public class LGSPHandler : ILGSPHandler
{
    private readonly AMContext _context;
    private readonly IGlobalConfigHandler _globalConfigHandler;
    /// <summary>
    /// Created once per handler from the factory and reused by every call this instance makes.
    /// </summary>
    private readonly HttpClient _client;
    private readonly IConfigurationSection _settings;

    public LGSPHandler(AMContext context, IGlobalConfigHandler globalConfigHandler, IHttpClientFactory httpClientFactory, IConfiguration configuration)
    {
        _context = context;
        _globalConfigHandler = globalConfigHandler;
        _client = httpClientFactory.CreateClient();
        _settings = configuration.GetSection("LGSP");
    }

    private async Task<T> SendAsync<T>(string path, HttpContent content, AuthenticationHeaderValue authorization)
    {
        // Content decides the method: none sends GET, any content sends POST.
        var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, _settings["BaseUrl"] + path) { Content = content };
        request.Headers.Authorization = authorization;
        var response = await _client.SendAsync(request);
        // A non-success status throws HttpRequestException, so no body is parsed from an error
        // response.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }

    public async Task<string> GetToken()
    {
        // ConsumerKey and ConsumerSecret are joined as "key:secret" and Base64 encoded for the
        // Basic header that the client-credentials grant uses.
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_settings["ConsumerKey"]}:{_settings["ConsumerSecret"]}"));
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "client_credentials" });
        // Only access_token is read; a response without it throws from GetProperty.
        return (await SendAsync<JsonElement>("/token", form, new AuthenticationHeaderValue("Basic", credentials))).GetProperty("access_token").GetString();
    }

    /// <summary>
    /// A new token is fetched for every call, so each lookup or registration makes two requests.
    /// </summary>
    private async Task<T> CallAsync<T>(string path, object body = null) =>
        await SendAsync<T>(path, body == null ? null : JsonContent.Create(body), new AuthenticationHeaderValue("Bearer", await GetToken()));

    public Task<List<GetTinhHuyenResponse>> GetTinh() => CallAsync<List<GetTinhHuyenResponse>>("/danhmuc/tinh");

    public Task<List<GetTinhHuyenResponse>> GetHuyen(string matinh) => CallAsync<List<GetTinhHuyenResponse>>("/danhmuc/huyen?matinh=" + matinh);

    public Task<List<GetNhomDuLieuResponse>> GetNhomDuLieuByLinhVuc(int idlinhvuc) => CallAsync<List<GetNhomDuLieuResponse>>($"/danhmuc/nhomdulieu?idlinhvuc={idlinhvuc}");

    public Task<List<GetMauDichVuResponse>> GetMauDichVuByNhomDuLieu(int nhomdulieu_id) =>
        CallAsync<List<GetMauDichVuResponse>>($"/danhmuc/maudichvu?nhomdulieu_id={nhomdulieu_id}");

    public async Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoUngDung(DangKyCungCapDichVuRequest request)
    {
        // An unknown ApplicationId throws before anything is sent.
        var application = await _context.AmApplications.FindAsync(request.ApplicationId)
            ?? throw new KeyNotFoundException($"Application {request.ApplicationId} not found");
        // Every API row of the application is registered together with the request's selection
        // fields.
        var response = await RegisterAsync(request, await _context.AmApis.Where(x => x.ApplicationId == application.Id).ToListAsync());
        // The returned status is stored and saved only after the remote call has succeeded.
        application.TRANGTHAIDANGKY = response.TrangThai;
        await _context.SaveChangesAsync();
        return response;
    }

    public async Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoDichVu(List<Guid> apiIds)
    {
        var apis = await _context.AmApis.Where(x => apiIds.Contains(x.Id)).ToListAsync();
        // Compared against distinct ids, so repeats in the list don't count as missing: [a, a, b]
        // with both found passes, while [a, b] with one found throws.
        if (apis.Count < apiIds.Distinct().Count())
        {
            throw new KeyNotFoundException("An API of the list was not found");
        }
        // An empty request leaves the four selection fields null in the posted body.
        return await RegisterAsync(new DangKyCungCapDichVuRequest(), apis);
    }

    private async Task<DangKyCungCapDichVuResponse> RegisterAsync(DangKyCungCapDichVuRequest request, List<AmApi> apis)
    {
        var baseUrl = (await _globalConfigHandler.GetAsync()).BaseUrl;
        var applicationIds = apis.Select(x => x.ApplicationId).ToList();
        // Base paths of the owning applications are fetched in one query, then looked up per API.
        var basePaths = await _context.AmApplications.Where(x => applicationIds.Contains(x.Id)).ToDictionaryAsync(x => x.Id, x => x.BasePath);
        // Url joins BaseUrl, BasePath and Path, the same upstream path that DeployConfigAsync
        // routes under that BaseUrl.
        var services = apis.Select(api => new { Ten = api.Name, Url = baseUrl + basePaths[api.ApplicationId] + api.Path, PhuongThuc = api.Method });
        // The body carries the request's four selection fields and the service list under DichVu.
        return await CallAsync<DangKyCungCapDichVuResponse>("/dangky/cungcapdichvu",
            new { request.MaTinh, request.MaHuyen, request.NhomDuLieuId, request.MauDichVuId, DichVu = services });
    }
}
