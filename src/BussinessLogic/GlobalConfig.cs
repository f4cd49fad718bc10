/*
 * Keeps a single global gateway configuration row, which the other handlers read for BaseUrl and
 * GatewayUris.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public interface IGlobalConfigHandler
{
    Task<AmGlobalConfig> GetAsync();
    Task<AmGlobalConfig> SetAsync(AmGlobalConfig config);
}

public class GlobalConfigHandler : IGlobalConfigHandler
{
    private readonly AMContext _context;

    public GlobalConfigHandler(AMContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Read untracked; when no row exists, a new empty AmGlobalConfig is returned, so callers never
    /// get null.
    /// </summary>
    public async Task<AmGlobalConfig> GetAsync() => await _context.AmGlobalConfigs.AsNoTracking().FirstOrDefaultAsync() ?? new AmGlobalConfig();

    public async Task<AmGlobalConfig> SetAsync(AmGlobalConfig config)
    {
        var current = await _context.AmGlobalConfigs.FirstOrDefaultAsync();
        if (current == null)
        {
            // With no stored row, the given object itself is inserted.
            _context.Add(config);
        }
        else
        {
            // Copying the stored Id first keeps SetValues from changing the key, so the existing
            // row is overwritten in place.
            config.Id = current.Id;
            _context.Entry(current).CurrentValues.SetValues(config);
        }
        await _context.SaveChangesAsync();
        return config;
    }
}
