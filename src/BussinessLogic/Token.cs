/*
 * Handles access tokens as the generic CRUD handler over AmToken, with listing narrowed by
 * subscriber. It also has a separate step that writes a fresh token value, saves it and returns
 * the mapped model, overwriting any earlier value.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class TokenCreateModel
{
    public string Name { get; set; }
    public Guid? SubscriberId { get; set; }
    public DateTime? ExpiredDate { get; set; }
}

public class TokenModel : TokenCreateModel
{
    public Guid Id { get; set; }
    public string AccessToken { get; set; }
}

public class TokenQueryModel : BaseQueryModel
{
    public Guid? SubscriberId { get; set; }
}

public interface ITokenHandler : ICrudHandler<TokenModel, TokenModel, TokenCreateModel, TokenModel, TokenQueryModel>
{
    Task<TokenModel> GenerateTokenAsync(Guid id);
}

public class TokenHandler : CrudHandler<AmToken, TokenModel, TokenModel, TokenCreateModel, TokenModel, TokenQueryModel>, ITokenHandler
{
    public TokenHandler(AMContext context) : base(context)
    {
    }

    /// <summary>
    /// Without SubscriberId every token passes. With one, tokens whose SubscriberId is null never
    /// match.
    /// </summary>
    protected override IQueryable<AmToken> Filter(IQueryable<AmToken> entities, TokenQueryModel query) =>
        query.SubscriberId.HasValue ? entities.Where(x => x.SubscriberId == query.SubscriberId) : entities;

    public async Task<TokenModel> GenerateTokenAsync(Guid id)
    {
        var entity = await GetEntityAsync(id);
        // There are 32 random bytes from the cryptographic generator, and Convert.ToHexString
        // writes two uppercase hex characters per byte, giving 64 characters. ExpiredDate is left
        // as it was.
        entity.AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        await _context.SaveChangesAsync();
        return AutoMapperUtils.AutoMap<AmToken, TokenModel>(entity);
    }
}
