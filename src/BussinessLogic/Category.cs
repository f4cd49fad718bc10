/*
 * Stores categories that form a tree through ParentId and assigns applications to a category.
 * GetTreeAsync builds the tree in memory from one filtered list. RegisterApplicationAsync writes
 * CategoryId straight to the database.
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

public class CategoryUpdateModel
{
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? ParentId { get; set; }
}

public class CategoryCreateModel : CategoryUpdateModel
{
}

public class CategoryModel : CategoryUpdateModel
{
    public Guid Id { get; set; }
    public List<CategoryModel> Children { get; set; }
}

public class CategoryQueryModel : BaseQueryModel
{
    public Guid? ParentId { get; set; }
}

public interface ICategoryHandler : ICrudHandler<CategoryModel, CategoryModel, CategoryCreateModel, CategoryUpdateModel, CategoryQueryModel>
{
    Task<List<CategoryModel>> GetTreeAsync(CategoryQueryModel query);
    Task<bool> RegisterApplicationAsync(Guid id, List<Guid> applicationIds);
}

public class CategoryHandler : CrudHandler<AmCategory, CategoryModel, CategoryModel, CategoryCreateModel, CategoryUpdateModel, CategoryQueryModel>, ICategoryHandler
{
    public CategoryHandler(AMContext context) : base(context)
    {
    }

    /// <summary>
    /// With ParentId set, only that parent's direct children are listed.
    /// </summary>
    protected override IQueryable<AmCategory> Filter(IQueryable<AmCategory> entities, CategoryQueryModel query) =>
        query.ParentId.HasValue ? entities.Where(x => x.ParentId == query.ParentId) : entities;

    public async Task<List<CategoryModel>> GetTreeAsync(CategoryQueryModel query)
    {
        // Each Children list holds the same objects as the flat list, so linking every node once
        // nests all depths. Example: A, B under A, C under B returns [A], with A.Children [B] and
        // B.Children [C].
        var categories = await GetListAsync(query);
        foreach (var category in categories)
        {
            category.Children = categories.Where(x => x.ParentId == category.Id).ToList();
        }
        // Roots are nodes whose parent is absent from the loaded list, so filtered results become
        // roots even when they have a parent.
        return categories.Where(x => !categories.Any(parent => parent.Id == x.ParentId)).ToList();
    }

    public async Task<bool> RegisterApplicationAsync(Guid id, List<Guid> applicationIds)
    {
        await GetEntityAsync(id);
        // Unknown ids are ignored, and applications outside the list keep their category. The
        // update runs as one statement and bypasses tracked entities.
        await _context.AmApplications.Where(x => applicationIds.Contains(x.Id)).ExecuteUpdateAsync(x => x.SetProperty(application => application.CategoryId, id));
        return true;
    }
}
