// Host stand-in: the program's start.
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Infrastructure;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.AddNopHost();
var app = builder.Build();
app.UseNopHost(HostRoutes.Map);
app.Run();

public partial class Program { }
