/*
 * Manages subscribers and their links to applications and APIs, which are stored as rows of two
 * join tables keyed by subscriber id plus target id. Every registration path ends in LinkAsync,
 * which checks the subscriber and each target, adds only the missing links and saves once.
 * RegisterGroupAsync first expands a category into its applications, and RegisterCustomAsync first
 * resolves or creates the subscriber before it links APIs. Unregistering deletes a single link
 * through UnlinkAsync. SyncRegisterCollection works out, for each subscriber, every API id it
 * reaches either directly or through a registered application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class SubscriberCreateModel
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Description { get; set; }
}

public class SubscriberModel : SubscriberCreateModel
{
    public Guid Id { get; set; }
}

public class SubscriberQueryModel : BaseQueryModel
{
}

public class RegisterGroup
{
    public Guid CategoryId { get; set; }
}

public class RegisterApplication
{
    public List<Guid> ApplicationIds { get; set; }
}

public class RegisterApi
{
    public List<Guid> ApiIds { get; set; }
}

public class RegisterApiCustom
{
    public Guid? SubscriberId { get; set; }
    public string SubscriberName { get; set; }
    public List<Guid> ApiIds { get; set; }
}

public interface ISubscriberHandler : ICrudHandler<SubscriberModel, SubscriberModel, SubscriberCreateModel, SubscriberModel, SubscriberQueryModel>
{
    Task<bool> RegisterGroupAsync(Guid id, RegisterGroup request);
    Task<bool> RegisterApplicationAsync(Guid id, RegisterApplication request);
    Task<List<BaseApplicationModel>> GetRegisteredApplicationAsync(Guid id);
    Task<bool> UnRegisterApplicationAsync(Guid id, Guid applicationId);
    Task<bool> RegisterApiAsync(Guid id, RegisterApi request);
    Task<List<BaseApiModel>> GetRegisteredApiAsync(Guid id);
    Task<bool> UnRegisterApiAsync(Guid id, Guid apiId);
    Task<RegisterApiCustom> RegisterCustomAsync(RegisterApiCustom request);
    Task<List<RegisterApiCustom>> SyncRegisterCollection();
}

public class SubscriberHandler : CrudHandler<AmSubscriber, SubscriberModel, SubscriberModel, SubscriberCreateModel, SubscriberModel, SubscriberQueryModel>, ISubscriberHandler
{
    public SubscriberHandler(AMContext context) : base(context)
    {
    }

    public async Task<bool> RegisterGroupAsync(Guid id, RegisterGroup request)
    {
        // The returned category is discarded; only the lookup itself is wanted here.
        await FindEntityAsync<AmCategory>(request.CategoryId);
        // Only applications whose CategoryId equals this id are taken, so applications in child
        // categories (ParentId) are not included. An empty category gives an empty list, and
        // LinkAsync still checks the subscriber, saves nothing new and returns true.
        var applicationIds = await _context.AmApplications.Where(x => x.CategoryId == request.CategoryId).Select(x => x.Id).ToListAsync();
        return await RegisterApplicationAsync(id, new RegisterApplication { ApplicationIds = applicationIds });
    }

    public Task<bool> RegisterApplicationAsync(Guid id, RegisterApplication request) =>
        LinkAsync<AmApplication, AmSubscriberApplication>(id, request.ApplicationIds, applicationId => new AmSubscriberApplication { SubscriberId = id, ApplicationId = applicationId });

    public Task<bool> RegisterApiAsync(Guid id, RegisterApi request) =>
        LinkAsync<AmApi, AmSubscriberApi>(id, request.ApiIds, apiId => new AmSubscriberApi { SubscriberId = id, ApiId = apiId });

    /// <summary>
    /// Duplicate ids are dropped by Distinct, and a pair that already exists is found by FindAsync
    /// with the values (subscriber id, record id). That order must match the composite key order
    /// set in AMContext.OnModelCreating. All adds are saved by one SaveChangesAsync at the end, so
    /// if any call in the loop throws, nothing queued is saved. Example: ids [A, A, B] with A
    /// already linked adds only B. A null list throws ArgumentNullException from Distinct.
    /// </summary>
    private async Task<bool> LinkAsync<TRecord, TLink>(Guid id, List<Guid> recordIds, Func<Guid, TLink> link)
        where TRecord : AmEntity
        where TLink : class
    {
        // The result is discarded; the subscriber is looked up before any link is queued.
        await GetEntityAsync(id);
        foreach (var recordId in recordIds.Distinct())
        {
            await FindEntityAsync<TRecord>(recordId);
            if (await _context.Set<TLink>().FindAsync(id, recordId) == null)
            {
                _context.Add(link(recordId));
            }
        }
        await _context.SaveChangesAsync();
        return true;
    }

    public Task<bool> UnRegisterApplicationAsync(Guid id, Guid applicationId) => UnlinkAsync<AmSubscriberApplication>(id, applicationId);

    public Task<bool> UnRegisterApiAsync(Guid id, Guid apiId) => UnlinkAsync<AmSubscriberApi>(id, apiId);

    /// <summary>
    /// Returns false without saving when no link row has the key (subscriber, record), so
    /// unregistering twice gives true and then false. Neither id is checked against its own table.
    /// </summary>
    private async Task<bool> UnlinkAsync<TLink>(Guid id, Guid recordId) where TLink : class
    {
        var link = await _context.Set<TLink>().FindAsync(id, recordId);
        if (link == null)
        {
            return false;
        }
        _context.Remove(link);
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<List<BaseApplicationModel>> GetRegisteredApplicationAsync(Guid id)
    {
        // The filter is an Any subquery on the link table, so an unknown subscriber gives an empty
        // list rather than an error. Mapping runs in memory after the query.
        var applications = await _context.AmApplications.Where(x => _context.AmSubscriberApplications.Any(link => link.SubscriberId == id && link.ApplicationId == x.Id)).ToListAsync();
        return applications.Select(AutoMapperUtils.AutoMap<AmApplication, BaseApplicationModel>).ToList();
    }

    public async Task<List<BaseApiModel>> GetRegisteredApiAsync(Guid id)
    {
        var apis = await _context.AmApis.Where(x => _context.AmSubscriberApis.Any(link => link.SubscriberId == id && link.ApiId == x.Id)).ToListAsync();
        return apis.Select(AutoMapperUtils.AutoMap<AmApi, BaseApiModel>).ToList();
    }

    /// <summary>
    /// The subscriber is looked up by id first, then by exact name, and one named SubscriberName is
    /// created when neither matches. With a null SubscriberId the first query can match no row,
    /// because Id is a non-null Guid. The request comes back with SubscriberId filled in and ApiIds
    /// unchanged, and the boolean from RegisterApiAsync is ignored.
    /// </summary>
    public async Task<RegisterApiCustom> RegisterCustomAsync(RegisterApiCustom request)
    {
        var subscriber = await _context.AmSubscribers.FirstOrDefaultAsync(x => x.Id == request.SubscriberId)
            ?? await _context.AmSubscribers.FirstOrDefaultAsync(x => x.Name == request.SubscriberName);
        request.SubscriberId = subscriber?.Id ?? (await CreateAsync(new SubscriberCreateModel { Name = request.SubscriberName })).Id;
        await RegisterApiAsync(request.SubscriberId.Value, new RegisterApi { ApiIds = request.ApiIds });
        return request;
    }

    /// <summary>
    /// applicationIds stays a query rather than a list: it is composed into the API query and
    /// evaluated again by AnyAsync, so each subscriber costs two queries. Because one query over
    /// AmApis collects both the application-owned and the directly linked APIs, each id appears
    /// once. Example: S is linked to app A (APIs a1, a2) and directly to a2 and b1, which gives
    /// [a1, a2, b1]. A subscriber whose applications have no APIs still appears, with empty ApiIds.
    /// A subscriber with no links at all is left out.
    /// </summary>
    public async Task<List<RegisterApiCustom>> SyncRegisterCollection()
    {
        var result = new List<RegisterApiCustom>();
        foreach (var subscriber in await _context.AmSubscribers.ToListAsync())
        {
            var applicationIds = _context.AmSubscriberApplications.Where(x => x.SubscriberId == subscriber.Id).Select(x => x.ApplicationId);
            var apiIds = await _context.AmApis.Where(x => applicationIds.Contains(x.ApplicationId)
                || _context.AmSubscriberApis.Any(link => link.SubscriberId == subscriber.Id && link.ApiId == x.Id)).Select(x => x.Id).ToListAsync();
            if (apiIds.Count > 0 || await applicationIds.AnyAsync())
            {
                result.Add(new RegisterApiCustom { SubscriberId = subscriber.Id, SubscriberName = subscriber.Name, ApiIds = apiIds });
            }
        }
        return result;
    }
}
