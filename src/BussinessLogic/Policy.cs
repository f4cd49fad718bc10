/*
 * Defines the request, response and query shapes for policies and binds them to the generic CRUD
 * handler over AmPolicy rows, adding no logic of its own. The create model carries the same fields
 * as AmPolicy apart from Id and CreatedOnDate, and PolicyModel adds the Id.
 */
using System;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class PolicyCreateModel
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string Period { get; set; }
    public double PeriodTimespan { get; set; }
    public long Limit { get; set; }
}

public class PolicyModel : PolicyCreateModel
{
    public Guid Id { get; set; }
}

public class PolicyQueryModel : BaseQueryModel
{
}

public interface IPolicyHandler : ICrudHandler<PolicyModel, PolicyModel, PolicyCreateModel, PolicyModel, PolicyQueryModel>
{
}

public class PolicyHandler : CrudHandler<AmPolicy, PolicyModel, PolicyModel, PolicyCreateModel, PolicyModel, PolicyQueryModel>, IPolicyHandler
{
    /// <summary>
    /// The context goes to the base class, whose _context the derived handlers query.
    /// </summary>
    public PolicyHandler(AMContext context) : base(context)
    {
    }
}
