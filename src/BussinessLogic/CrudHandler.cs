/*
 * Provides the shared create, read, update, delete, list and page operations that the API,
 * application and category handlers inherit. Subclasses narrow reads by overriding Filter and
 * Search, which Query applies in that order before sorting newest first; GetListAsync and
 * GetPageAsync both go through Query. Models and entities are converted with AutoMapperUtils.
 * Lookups by id throw KeyNotFoundException when nothing matches.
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

public interface ICrudHandler<TModel, TListModel, TCreateModel, TUpdateModel, TQueryModel>
{
    Task<TModel> CreateAsync(TCreateModel request);
    Task<TModel> UpdateAsync(Guid id, TUpdateModel request);
    Task<TModel> FindAsync(Guid id);
    Task<List<TListModel>> GetListAsync(TQueryModel query);
    Task<Pagination<TListModel>> GetPageAsync(TQueryModel query);
    Task<TListModel> DeleteAsync(Guid id);
    Task<List<TListModel>> DeleteRangeAsync(List<Guid> listId);
}

public abstract class CrudHandler<TEntity, TModel, TListModel, TCreateModel, TUpdateModel, TQueryModel>
    : ICrudHandler<TModel, TListModel, TCreateModel, TUpdateModel, TQueryModel>
    where TEntity : AmEntity
    where TQueryModel : BaseQueryModel
{
    protected readonly AMContext _context;

    protected CrudHandler(AMContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The default applies no filter; query fields beyond BaseQueryModel are handled by overrides.
    /// </summary>
    protected virtual IQueryable<TEntity> Filter(IQueryable<TEntity> entities, TQueryModel query) => entities;

    /// <summary>
    /// text is already lower-cased by Query; the default searches Name only.
    /// </summary>
    protected virtual IQueryable<TEntity> Search(IQueryable<TEntity> entities, string text) => entities.Where(x => x.Name.ToLower().Contains(text));

    /// <summary>
    /// The message drops the first two characters of the type name, so AmApi gives "Api &lt;id&gt;
    /// not found".
    /// </summary>
    protected async Task<T> FindEntityAsync<T>(Guid id) where T : AmEntity =>
        await _context.Set<T>().FindAsync(id) ?? throw new KeyNotFoundException($"{typeof(T).Name.Substring(2)} {id} not found");

    protected Task<TEntity> GetEntityAsync(Guid id) => FindEntityAsync<TEntity>(id);

    /// <summary>
    /// Copies the given field set onto the stored entity and saves it at once, returning the
    /// tracked entity for the caller to map.
    /// </summary>
    protected async Task<TEntity> UpdateFieldsAsync<TFields>(Guid id, TFields fields)
    {
        var entity = await GetEntityAsync(id);
        AutoMapperUtils.AutoMap(fields, entity);
        await _context.SaveChangesAsync();
        return entity;
    }

    protected async Task<PolicyModel> FindPolicyAsync(Guid? id)
    {
        // With no id, no query runs and a null policy is handed to the mapper.
        var policy = id.HasValue ? await _context.AmPolicies.FindAsync(id.Value) : null;
        return AutoMapperUtils.AutoMap<AmPolicy, PolicyModel>(policy);
    }

    public virtual async Task<TModel> CreateAsync(TCreateModel request)
    {
        var entity = AutoMapperUtils.AutoMap<TCreateModel, TEntity>(request);
        // Key and creation time are set here, whatever the request mapped.
        entity.Id = Guid.NewGuid();
        entity.CreatedOnDate = DateTime.Now;
        _context.Add(entity);
        await _context.SaveChangesAsync();
        return AutoMapperUtils.AutoMap<TEntity, TModel>(entity);
    }

    public virtual async Task<TModel> UpdateAsync(Guid id, TUpdateModel request)
    {
        var entity = await GetEntityAsync(id);
        // Id and CreatedOnDate are kept before mapping and restored after it, so an update can't
        // change an entity's key or creation time.
        var createdOnDate = entity.CreatedOnDate;
        AutoMapperUtils.AutoMap(request, entity);
        entity.Id = id;
        entity.CreatedOnDate = createdOnDate;
        await _context.SaveChangesAsync();
        return AutoMapperUtils.AutoMap<TEntity, TModel>(entity);
    }

    public virtual async Task<TModel> FindAsync(Guid id) => AutoMapperUtils.AutoMap<TEntity, TModel>(await GetEntityAsync(id));

    private IQueryable<TEntity> Query(TQueryModel query)
    {
        var entities = Filter(_context.Set<TEntity>(), query);
        if (!string.IsNullOrEmpty(query.FullTextSearch))
        {
            entities = Search(entities, query.FullTextSearch.ToLower());
        }
        // Newest first by CreatedOnDate, the order that both list and page reads return.
        return entities.OrderByDescending(x => x.CreatedOnDate);
    }

    public async Task<List<TListModel>> GetListAsync(TQueryModel query)
    {
        var entities = await Query(query).ToListAsync();
        return entities.Select(AutoMapperUtils.AutoMap<TEntity, TListModel>).ToList();
    }

    public async Task<Pagination<TListModel>> GetPageAsync(TQueryModel query)
    {
        var entities = Query(query);
        // Counted before Skip and Take, so TotalElements covers every filtered row, not just the
        // page.
        int total = await entities.CountAsync();
        // Page is 1-based: Page 1 with Size 20 skips 0 rows, and Page 3 skips 40.
        var page = await entities.Skip((query.Page - 1) * query.Size).Take(query.Size).ToListAsync();
        // TotalPages rounds up: 45 rows at size 10 gives (45 + 9) / 10 = 5, and a size of 0 gives
        // 0.
        return new Pagination<TListModel>
        {
            Content = page.Select(AutoMapperUtils.AutoMap<TEntity, TListModel>).ToList(),
            Page = query.Page,
            Size = query.Size,
            TotalElements = total,
            TotalPages = query.Size > 0 ? (total + query.Size - 1) / query.Size : 0
        };
    }

    public async Task<TListModel> DeleteAsync(Guid id)
    {
        var entity = await GetEntityAsync(id);
        _context.Remove(entity);
        await _context.SaveChangesAsync();
        return AutoMapperUtils.AutoMap<TEntity, TListModel>(entity);
    }

    public async Task<List<TListModel>> DeleteRangeAsync(List<Guid> listId)
    {
        // Ids with no matching row are skipped without error; the returned list holds just the
        // rows deleted.
        var entities = await _context.Set<TEntity>().Where(x => listId.Contains(x.Id)).ToListAsync();
        _context.RemoveRange(entities);
        await _context.SaveChangesAsync();
        return entities.Select(AutoMapperUtils.AutoMap<TEntity, TListModel>).ToList();
    }
}
