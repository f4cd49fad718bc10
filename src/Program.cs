using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;

namespace GALREVAN.APIGateway.Admin;

public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddControllers();
        builder.Services.AddDbContext<AMContext>((services, options) =>
            options.UseSqlite(services.GetRequiredService<IConfiguration>().GetConnectionString("AM")));
        builder.Services.AddHttpClient();
        builder.Services.AddScoped<IGlobalConfigHandler, GlobalConfigHandler>();
        builder.Services.AddScoped<IPolicyHandler, PolicyHandler>();
        builder.Services.AddScoped<ITokenHandler, TokenHandler>();
        builder.Services.AddScoped<ICategoryHandler, CategoryHandler>();
        builder.Services.AddScoped<IApplicationHandler, ApplicationHandler>();
        builder.Services.AddScoped<IApiHandler, ApiHandler>();

        var app = builder.Build();
        using (var scope = app.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<AMContext>().Database.EnsureCreated();
        }
        app.MapControllers();
        app.Run();
    }
}
