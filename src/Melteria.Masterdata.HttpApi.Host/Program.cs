using Melteria.Masterdata;
using Melteria.Masterdata.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.Uow;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddApplication<MasterdataHttpApiHostModule>(builder.Configuration);

var app = builder.Build();
// The scope and unit of work let the DbContext come from ABP's unit of work. EnsureCreatedAsync
// creates the database and tables when they are absent but does not update an existing schema.
using (var scope = app.Services.CreateScope())
using (var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin())
{
    await unitOfWork.GetOrCreateDbContext(typeof(MasterdataDbContext)).Database.EnsureCreatedAsync();
}
// Seeding runs only after the schema step, so the seeder finds its tables.
await app.Services.GetRequiredService<IDataSeeder>().SeedAsync();

app.UseAuthentication();
app.MapControllers();
await app.RunAsync();

public partial class Program;
