/*
 * Defines the request, response and query shapes for gateway APIs, and the handler that stores
 * them on top of the generic CRUD handler. Each API belongs to an application. Its full upstream
 * path is the application's BasePath followed by the API's Path, the same join DeployConfigAsync
 * uses for gateway routes. Creation checks that the owning application exists before inserting.
 * The detail read and the extended-page read add the application and policy after the base lookup
 * has mapped the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class ApiUpdateModel
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Path { get; set; }
    public string Method { get; set; }
    /// <summary>
    /// ServiceScheme, ServiceHostAndPorts, ServiceAuthorization and PolicyId are per-API overrides:
    /// when one is null, DeployConfigAsync falls back to the owning application's value.
    /// </summary>
    public string ServiceScheme { get; set; }
    /// <summary>
    /// Comma-separated host or host:port entries, parsed by ReadHostAndPorts when routes are built.
    /// </summary>
    public string ServiceHostAndPorts { get; set; }
    /// <summary>
    /// JSON text read as ApiServiceAuthorizationModel when the route's Authorization header is
    /// built.
    /// </summary>
    public string ServiceAuthorization { get; set; }
    public Guid? PolicyId { get; set; }
}

public class ApiCreateModel : ApiUpdateModel
{
    public Guid ApplicationId { get; set; }
}

public class ApiModel : ApiCreateModel
{
    public Guid Id { get; set; }
    public string LoadBalancerType { get; set; }
    public int? TimeoutValue { get; set; }
    public string RequestExample { get; set; }
    public string ResponseExample { get; set; }
    public DateTime CreatedOnDate { get; set; }
    public BaseApplicationModel Application { get; set; }
    public PolicyModel Policy { get; set; }
}

public class BaseApiModel
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string Method { get; set; }
}

public class ExtendApiModel : BaseApiModel
{
    public string ApplicationName { get; set; }
    public string UpstreamPath { get; set; }
}

public class ApiQueryModel : BaseQueryModel
{
    public Guid? ApplicationId { get; set; }
}

public class ApiAdvancedConfigModel
{
    public string LoadBalancerType { get; set; }
    public int? TimeoutValue { get; set; }
}

public class ApiDocumentConfigModel
{
    public string Description { get; set; }
    public string RequestExample { get; set; }
    public string ResponseExample { get; set; }
}

/// <summary>
/// Type selects the header: "Basic" uses Username and Password, "Bearer" uses Token, and any other
/// value adds no header.
/// </summary>
public class ApiServiceAuthorizationModel
{
    public string Type { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Token { get; set; }
}

public interface IApiHandler : ICrudHandler<ApiModel, BaseApiModel, ApiCreateModel, ApiUpdateModel, ApiQueryModel>
{
    Task<ApiModel> FindAsync(Guid id, bool includeDetail);
    Task<ApiAdvancedConfigModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request);
    Task<ApiDocumentConfigModel> UpdateDocumentConfigAsync(Guid id, ApiDocumentConfigModel request);
    Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id);
    Task<ApiDocumentConfigModel> FindDocumentConfigAsync(Guid id);
    Task<Pagination<ExtendApiModel>> GetPageExtendAsync(ApiQueryModel query);
}

public class ApiHandler : CrudHandler<AmApi, ApiModel, BaseApiModel, ApiCreateModel, ApiUpdateModel, ApiQueryModel>, IApiHandler
{
    public ApiHandler(AMContext context) : base(context)
    {
    }

    /// <summary>
    /// Without ApplicationId every API is kept; with it, only that application's APIs match.
    /// </summary>
    protected override IQueryable<AmApi> Filter(IQueryable<AmApi> entities, ApiQueryModel query) =>
        query.ApplicationId.HasValue ? entities.Where(x => x.ApplicationId == query.ApplicationId) : entities;

    /// <summary>
    /// text arrives lower-cased from the base Query, so lowering the columns makes the match on
    /// Name and Path case-insensitive.
    /// </summary>
    protected override IQueryable<AmApi> Search(IQueryable<AmApi> entities, string text) =>
        entities.Where(x => x.Name.ToLower().Contains(text) || x.Path.ToLower().Contains(text));

    public override async Task<ApiModel> CreateAsync(ApiCreateModel request)
    {
        // Throws KeyNotFoundException for an unknown application before anything is inserted, so
        // no API is saved under a missing owner.
        await FindEntityAsync<AmApplication>(request.ApplicationId);
        return await base.CreateAsync(request);
    }

    public async Task<ApiModel> FindAsync(Guid id, bool includeDetail)
    {
        var model = await FindAsync(id);
        // Detail adds the owning application and the policy; FindPolicyAsync runs no lookup when
        // PolicyId is null.
        if (includeDetail)
        {
            model.Application = AutoMapperUtils.AutoMap<AmApplication, BaseApplicationModel>(await FindEntityAsync<AmApplication>(model.ApplicationId));
            model.Policy = await FindPolicyAsync(model.PolicyId);
        }
        return model;
    }

    /// <summary>
    /// Maps the request onto the stored entity and saves it, then maps the saved entity back so the
    /// caller sees the stored values.
    /// </summary>
    public async Task<ApiAdvancedConfigModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request) =>
        AutoMapperUtils.AutoMap<AmApi, ApiAdvancedConfigModel>(await UpdateFieldsAsync(id, request));

    public async Task<ApiDocumentConfigModel> UpdateDocumentConfigAsync(Guid id, ApiDocumentConfigModel request) =>
        AutoMapperUtils.AutoMap<AmApi, ApiDocumentConfigModel>(await UpdateFieldsAsync(id, request));

    public async Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id) =>
        AutoMapperUtils.AutoMap<AmApi, ApiAdvancedConfigModel>(await GetEntityAsync(id));

    public async Task<ApiDocumentConfigModel> FindDocumentConfigAsync(Guid id) =>
        AutoMapperUtils.AutoMap<AmApi, ApiDocumentConfigModel>(await GetEntityAsync(id));

    public async Task<Pagination<ExtendApiModel>> GetPageExtendAsync(ApiQueryModel query)
    {
        // The base page already holds the filtered, sorted slice and its counts; only Content is
        // rebuilt, and the paging numbers are copied unchanged.
        var page = await GetPageAsync(query);
        var extended = new Pagination<ExtendApiModel> { Content = new(), Page = page.Page, Size = page.Size, TotalElements = page.TotalElements, TotalPages = page.TotalPages };
        foreach (var api in page.Content)
        {
            // One application lookup per row; DbSet.FindAsync answers from the context's tracked
            // entities when the application was already loaded.
            var application = await _context.AmApplications.FindAsync(api.ApplicationId);
            var model = AutoMapperUtils.AutoMap<BaseApiModel, ExtendApiModel>(api);
            model.ApplicationName = application.Name;
            // For example, BasePath "/shop" and Path "/orders/{id}" give "/shop/orders/{id}", the
            // same string used as the route's UpstreamPathTemplate.
            model.UpstreamPath = application.BasePath + api.Path;
            extended.Content.Add(model);
        }
        return extended;
    }
}
