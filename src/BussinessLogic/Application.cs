/*
 * Manages applications, each a base path that groups APIs, and turns them into gateway routing. A
 * stored Swagger/OpenAPI document is parsed into API rows on create, and on update when the
 * document changes; UpdateApisAsync then reconciles those rows by path and method. DeployAsync
 * flags an application, and DeployConfigAsync builds an Ocelot FileConfiguration from every
 * flagged application's APIs, with API-level settings overriding application-level ones.
 * ApplyConfigAsync posts that configuration to each gateway and records progress in a static
 * string that GetApplyConfigProcessAsync returns. Export reserializes the stored document with the
 * gateway address as its server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Extensions;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using Newtonsoft.Json;
using Ocelot.Configuration.File;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class ApplicationUpdateModel
{
    [Required]
    public string Name { get; set; }
    [Required]
    public string BasePath { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// When this text changes, the application's API rows are reconciled against its operations.
    /// </summary>
    public string SwaggerContent { get; set; }
    /// <summary>
    /// Written by DangKyCungCapDichVuTheoUngDung with the TrangThai value that call returns.
    /// </summary>
    public string TRANGTHAIDANGKY { get; set; }
    public string MetadataContent { get; set; }
    public string Region { get; set; }
    public string Type { get; set; }
    public string ServiceScheme { get; set; }
    public string ServiceHostAndPorts { get; set; }
    public string ServiceAuthorization { get; set; }
    public Guid? PolicyId { get; set; }
}

public class ApplicationCreateModel : ApplicationUpdateModel
{
}

public class AGApplicationModel : ApplicationUpdateModel
{
    public Guid Id { get; set; }
    public Guid? CategoryId { get; set; }
    public string LoadBalancerType { get; set; }
    public int? TimeoutValue { get; set; }
    /// <summary>
    /// Only applications with IsDeployed set contribute routes in DeployConfigAsync.
    /// </summary>
    public bool IsDeployed { get; set; }
    public DateTime CreatedOnDate { get; set; }
    public List<BaseApiModel> Apis { get; set; }
    public PolicyModel Policy { get; set; }
}

public class BaseApplicationModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string BasePath { get; set; }
    public string Description { get; set; }
    public Guid? CategoryId { get; set; }
    public bool IsDeployed { get; set; }
}

public class ApplicationQueryModel : BaseQueryModel
{
    public Guid? CategoryId { get; set; }
}

public class DocumentConfigModel
{
    public string Description { get; set; }
    public string MetadataContent { get; set; }
}

public interface IApplicationHandler : ICrudHandler<AGApplicationModel, BaseApplicationModel, ApplicationCreateModel, ApplicationUpdateModel, ApplicationQueryModel>
{
    Task<AGApplicationModel> FindAsync(Guid id, bool includeDetail);
    Task<AGApplicationModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request);
    Task<AGApplicationModel> UpdateDocumentConfigAsync(Guid id, DocumentConfigModel request);
    Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id);
    Task<DocumentConfigModel> FindDocumentConfigAsync(Guid id);
    Task<bool> DeployAsync(Guid id);
    Task<FileConfiguration> DeployConfigAsync();
    Task<bool> ApplyConfigAsync(FileConfiguration config);
    Task<bool> ApplyConfigAsync(FileConfiguration config, string gatewayUri);
    Task<string> GetApplyConfigProcessAsync();
    Task<string> ExportOpenApiAsync(Guid id);
    Task<string> ExportSwaggerAsync(Guid id);
}

public class ApplicationHandler : CrudHandler<AmApplication, AGApplicationModel, BaseApplicationModel, ApplicationCreateModel, ApplicationUpdateModel, ApplicationQueryModel>, IApplicationHandler
{
    /// <summary>
    /// Static, so the progress text is shared by every ApplicationHandler instance and outlives the
    /// request that started an apply; the last writer wins.
    /// </summary>
    private static string _applyProcess = "No configuration has been applied yet.";
    private readonly IGlobalConfigHandler _globalConfigHandler;
    private readonly IHttpClientFactory _httpClientFactory;

    public ApplicationHandler(AMContext context, IGlobalConfigHandler globalConfigHandler, IHttpClientFactory httpClientFactory) : base(context)
    {
        _globalConfigHandler = globalConfigHandler;
        _httpClientFactory = httpClientFactory;
    }

    protected override IQueryable<AmApplication> Filter(IQueryable<AmApplication> entities, ApplicationQueryModel query) =>
        query.CategoryId.HasValue ? entities.Where(x => x.CategoryId == query.CategoryId) : entities;

    protected override IQueryable<AmApplication> Search(IQueryable<AmApplication> entities, string text) =>
        entities.Where(x => x.Name.ToLower().Contains(text) || x.BasePath.ToLower().Contains(text));

    /// <summary>
    /// Parse errors are tolerated as long as at least one path was read; a document with errors and
    /// no paths is rejected with the joined error messages.
    /// </summary>
    private static OpenApiDocument ReadDocument(string content)
    {
        // Every failure, including the FormatException below, is rethrown as ArgumentException, so
        // callers get one error type for an unreadable document.
        try
        {
            var document = new OpenApiStringReader().Read(content, out var diagnostic);
            return document.Paths.Count > 0 || diagnostic.Errors.Count == 0
                ? document
                : throw new FormatException(string.Join("; ", diagnostic.Errors.Select(x => x.Message)));
        }
        catch (Exception exception)
        {
            throw new ArgumentException("The Swagger/OpenAPI document can't be read: " + exception.Message);
        }
    }

    private static List<AmApi> ReadApis(string content)
    {
        // Null or empty content yields null, which UpdateApisAsync reads as "leave the API rows
        // alone". A readable document with no operations yields an empty list, which removes every
        // existing row.
        return string.IsNullOrEmpty(content) ? null : ReadDocument(content).Paths.SelectMany(path => path.Value.Operations.Select(operation =>
        {
            // The operation key is the HTTP method enum, so Get becomes "GET" to match the stored
            // Method values.
            var method = operation.Key.ToString().ToUpper();
            // Name falls back from OperationId, to Summary, to a label such as "GET /pets/{id}".
            var name = operation.Value.OperationId ?? operation.Value.Summary ?? $"{method} {path.Key}";
            return new AmApi { Name = name, Path = path.Key, Method = method, Description = operation.Value.Description };
        })).ToList();
    }

    public override async Task<AGApplicationModel> CreateAsync(ApplicationCreateModel request)
    {
        // Parsed before the base create, so an unreadable document throws before any application
        // row exists.
        var apis = ReadApis(request.SwaggerContent);
        return await UpdateApisAsync((await base.CreateAsync(request)).Id, apis);
    }

    public override async Task<AGApplicationModel> UpdateAsync(Guid id, ApplicationUpdateModel request)
    {
        var stored = (await GetEntityAsync(id)).SwaggerContent;
        // A null SwaggerContent keeps the stored document instead of clearing it.
        request.SwaggerContent ??= stored;
        // APIs are reconciled only when the document text differs from the stored text. Parsing
        // happens before base.UpdateAsync, so a bad document fails before the application is
        // changed.
        var apis = request.SwaggerContent == stored ? null : ReadApis(request.SwaggerContent);
        await base.UpdateAsync(id, request);
        return await UpdateApisAsync(id, apis);
    }

    private async Task<AGApplicationModel> UpdateApisAsync(Guid id, List<AmApi> apis)
    {
        if (apis != null)
        {
            // Rows are matched on Path and Method only. Example: stored GET /a and POST /a,
            // document GET /a and GET /b. POST /a is removed, GET /b is added, and GET /a is kept
            // as stored, with its name, description and per-API settings unchanged.
            var existing = await _context.AmApis.Where(x => x.ApplicationId == id).ToListAsync();
            _context.RemoveRange(existing.Where(x => !apis.Any(api => api.Path == x.Path && api.Method == x.Method)));
            foreach (var api in apis.Where(api => !existing.Any(x => x.Path == api.Path && x.Method == api.Method)))
            {
                // Rows from ReadApis carry no key, owner or creation time, so those are filled
                // here.
                api.Id = Guid.NewGuid();
                api.ApplicationId = id;
                api.CreatedOnDate = DateTime.Now;
                _context.Add(api);
            }
            // Removals and additions are saved together in one SaveChangesAsync.
            await _context.SaveChangesAsync();
        }
        // Returns the detailed model, with the current API list and policy, whether or not
        // anything was reconciled.
        return await FindAsync(id, true);
    }

    public async Task<AGApplicationModel> FindAsync(Guid id, bool includeDetail)
    {
        var model = await FindAsync(id);
        if (includeDetail)
        {
            var apis = await _context.AmApis.Where(x => x.ApplicationId == id).ToListAsync();
            model.Apis = apis.Select(AutoMapperUtils.AutoMap<AmApi, BaseApiModel>).ToList();
            model.Policy = await FindPolicyAsync(model.PolicyId);
        }
        return model;
    }

    /// <summary>
    /// Maps the advanced-config request onto the stored application and returns the full
    /// application model, whereas FindAdvancedConfigAsync returns just the advanced fields.
    /// </summary>
    public async Task<AGApplicationModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request) =>
        AutoMapperUtils.AutoMap<AmApplication, AGApplicationModel>(await UpdateFieldsAsync(id, request));

    public async Task<AGApplicationModel> UpdateDocumentConfigAsync(Guid id, DocumentConfigModel request) =>
        AutoMapperUtils.AutoMap<AmApplication, AGApplicationModel>(await UpdateFieldsAsync(id, request));

    public async Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id) =>
        AutoMapperUtils.AutoMap<AmApplication, ApiAdvancedConfigModel>(await GetEntityAsync(id));

    public async Task<DocumentConfigModel> FindDocumentConfigAsync(Guid id) =>
        AutoMapperUtils.AutoMap<AmApplication, DocumentConfigModel>(await GetEntityAsync(id));

    /// <summary>
    /// Marks the application for the next DeployConfigAsync; no gateway is contacted until
    /// ApplyConfigAsync. GetEntityAsync throws KeyNotFoundException for an unknown id.
    /// </summary>
    public async Task<bool> DeployAsync(Guid id)
    {
        (await GetEntityAsync(id)).IsDeployed = true;
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<FileConfiguration> DeployConfigAsync()
    {
        // Keyed by Id so each API finds its application in one lookup; the key set also limits the
        // API query to deployed applications.
        var applications = await _context.AmApplications.Where(x => x.IsDeployed).ToDictionaryAsync(x => x.Id);
        var apis = await _context.AmApis.Where(x => applications.Keys.Contains(x.ApplicationId)).ToListAsync();
        // All policies are loaded once, so each route's policy is a dictionary lookup.
        var policies = await _context.AmPolicies.ToDictionaryAsync(x => x.Id);
        var config = new FileConfiguration();
        // GetAsync returns a new empty AmGlobalConfig when no row is stored.
        config.GlobalConfiguration.BaseUrl = (await _globalConfigHandler.GetAsync()).BaseUrl;
        // Each API becomes one route. For scheme, hosts, authorization, policy, load balancer and
        // timeout, the API's value wins, and a null falls back to the application's value.
        foreach (var api in apis)
        {
            var application = applications[api.ApplicationId];
            var scheme = api.ServiceScheme ?? application.ServiceScheme;
            var policyId = api.PolicyId ?? application.PolicyId;
            var loadBalancerType = api.LoadBalancerType ?? application.LoadBalancerType;
            var timeoutValue = api.TimeoutValue ?? application.TimeoutValue;
            // A policy id that matches no stored policy leaves rate limiting off instead of
            // failing; a null load balancer type or timeout leaves those options null.
            config.Routes.Add(new FileRoute
            {
                UpstreamPathTemplate = application.BasePath + api.Path,
                UpstreamHttpMethod = new List<string> { api.Method },
                DownstreamPathTemplate = api.Path,
                DownstreamScheme = scheme,
                DownstreamHostAndPorts = ReadHostAndPorts(api.ServiceHostAndPorts ?? application.ServiceHostAndPorts, scheme),
                UpstreamHeaderTransform = ReadAuthorization(api.ServiceAuthorization ?? application.ServiceAuthorization),
                RateLimitOptions = policyId.HasValue && policies.TryGetValue(policyId.Value, out var policy)
                    ? new FileRateLimitRule { EnableRateLimiting = true, Period = policy.Period, PeriodTimespan = policy.PeriodTimespan, Limit = policy.Limit }
                    : null,
                LoadBalancerOptions = loadBalancerType == null ? null : new FileLoadBalancerOptions { Type = loadBalancerType },
                QoSOptions = timeoutValue.HasValue ? new FileQoSOptions { TimeoutValue = timeoutValue.Value } : null
            });
        }
        // The configuration is only built here; it is neither stored nor sent.
        return config;
    }

    private static List<FileHostAndPort> ReadHostAndPorts(string hostAndPorts, string scheme)
    {
        // Entries are split on commas, trimmed, and blanks are dropped; a missing port defaults
        // from the scheme. Example with scheme "http": "a.local:8080, b.local" gives a.local:8080
        // and b.local:80, while "a.local:x" or "a:1:2" throws.
        return (hostAndPorts ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(item =>
        {
            var parts = item.Split(':');
            // Assigned before the check because TryParse writes port only when a port part is
            // present.
            int port = scheme == "https" ? 443 : 80;
            if (parts.Length > 2 || parts[0].Length == 0 || parts.Length == 2 && !int.TryParse(parts[1], out port))
            {
                throw new ArgumentException($"The host and port '{item}' can't be read");
            }
            return new FileHostAndPort { Host = parts[0], Port = port };
        }).ToList();
    }

    private static Dictionary<string, string> ReadAuthorization(string serviceAuthorization)
    {
        // Empty authorization text means no header; otherwise the JSON is read as
        // ApiServiceAuthorizationModel.
        var authorization = string.IsNullOrEmpty(serviceAuthorization) ? null : JsonConvert.DeserializeObject<ApiServiceAuthorizationModel>(serviceAuthorization);
        // Basic encodes "Username:Password" as UTF-8, then Base64. A null Type, or any Type other
        // than "Basic" or "Bearer", gives no header.
        var header = authorization?.Type switch
        {
            "Basic" => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{authorization.Username}:{authorization.Password}")),
            "Bearer" => "Bearer " + authorization.Token,
            _ => null
        };
        // A null result leaves the route's UpstreamHeaderTransform unset.
        return header == null ? null : new Dictionary<string, string> { ["Authorization"] = header };
    }

    /// <summary>
    /// Targets every gateway URI in the global configuration.
    /// </summary>
    public async Task<bool> ApplyConfigAsync(FileConfiguration config) =>
        await ApplyAsync(config, (await _globalConfigHandler.GetAsync()).GatewayUris);

    public async Task<bool> ApplyConfigAsync(FileConfiguration config, string gatewayUri) =>
        await ApplyAsync(config, new List<string> { gatewayUri });

    private async Task<bool> ApplyAsync(FileConfiguration config, List<string> gatewayUris)
    {
        // A missing, empty or partly blank gateway list is rejected before any request is sent.
        if (gatewayUris == null || gatewayUris.Count == 0 || gatewayUris.Any(string.IsNullOrEmpty))
        {
            throw new ArgumentException("No gateway is configured");
        }
        var client = _httpClientFactory.CreateClient();
        var outcomes = new List<string>();
        // Gateways are posted to one after another; a failure or exception on one is recorded, and
        // the loop goes on with the rest.
        foreach (var gatewayUri in gatewayUris)
        {
            string outcome;
            try
            {
                // Trailing slashes are trimmed, so a URI with or without one yields a single slash
                // before administration/configuration.
                var response = await client.PostAsJsonAsync(gatewayUri.TrimEnd('/') + "/administration/configuration", config);
                outcome = response.IsSuccessStatusCode ? "OK" : $"{(int)response.StatusCode} {response.StatusCode}";
            }
            catch (Exception exception)
            {
                outcome = exception.Message;
            }
            outcomes.Add($"{gatewayUri}: {outcome}");
            // Rewritten after each gateway, for example "2/3 gateways done. " followed by the
            // outcomes so far, so a caller polling GetApplyConfigProcessAsync sees partial
            // results.
            _applyProcess = $"{outcomes.Count}/{gatewayUris.Count} gateways done. " + string.Join("; ", outcomes);
        }
        // True only when every gateway answered with a success status.
        return outcomes.All(x => x.EndsWith(": OK"));
    }

    public Task<string> GetApplyConfigProcessAsync() => Task.FromResult(_applyProcess);

    public Task<string> ExportOpenApiAsync(Guid id) => ExportAsync(id, OpenApiSpecVersion.OpenApi3_0);

    public Task<string> ExportSwaggerAsync(Guid id) => ExportAsync(id, OpenApiSpecVersion.OpenApi2_0);

    /// <summary>
    /// Both exports share this path; only the output spec version differs.
    /// </summary>
    private async Task<string> ExportAsync(Guid id, OpenApiSpecVersion version)
    {
        var application = await GetEntityAsync(id);
        // An application without a stored document can't be exported and is rejected with
        // ArgumentException.
        if (string.IsNullOrEmpty(application.SwaggerContent))
        {
            throw new ArgumentException($"Application {id} has no document");
        }
        var document = ReadDocument(application.SwaggerContent);
        var baseUrl = (await _globalConfigHandler.GetAsync()).BaseUrl;
        // The output lists the gateway address, BaseUrl plus the application's BasePath, in place
        // of the stored document's servers; the stored text is not changed.
        document.Servers = new List<OpenApiServer> { new OpenApiServer { Url = baseUrl + application.BasePath } };
        return document.Serialize(version, OpenApiFormat.Json);
    }
}
