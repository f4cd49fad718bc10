/*
 * Starts the admin web service. It registers controllers, the EF context on SQLite using the "AM"
 * connection string, the HttpClient factory, and every concrete class in this assembly whose name
 * ends in Handler as a scoped service under its matching interface. It then creates the database
 * schema when none exists and runs the app.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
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
        foreach (var handler in typeof(Program).Assembly.GetTypes().Where(x => x.Name.EndsWith("Handler") && !x.IsAbstract && !x.IsInterface))
        {
            // GetInterface needs the exact name "I" plus the class name, for example
            // ISubscriberHandler for SubscriberHandler. A Handler class with no such interface
            // makes this null, and AddScoped throws on a null service type.
            builder.Services.AddScoped(handler.GetInterface("I" + handler.Name), handler);
        }

        var app = builder.Build();
        using (var scope = app.Services.CreateScope())
        {
            // EnsureCreated builds the tables only when the database does not exist; later model
            // changes are not applied to an existing file.
            scope.ServiceProvider.GetRequiredService<AMContext>().Database.EnsureCreated();
        }
        app.MapControllers();
        app.Run();
    }
}
