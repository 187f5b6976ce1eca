using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace JalteTia.Infrastructure.Persistence;

/// <summary>
/// Used only by the dotnet-ef tools (migrations add, has-pending-model-changes); the program
/// builds its context through AddInfrastructureLayer.
/// </summary>
public class JalteTiaDbContextFactory : IDesignTimeDbContextFactory<JalteTiaDbContext>
{
    public JalteTiaDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<JalteTiaDbContext>()
            .UseSqlite("Data Source=jaltetia-design.db")
            .Options;
        return new JalteTiaDbContext(options);
    }
}
