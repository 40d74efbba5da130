using Microsoft.EntityFrameworkCore;

namespace Agents.Models;

/// <summary>The sales database user11 on this machine's PostgreSQL (db/schema.sql).</summary>
public class User11Context : DbContext
{
    public DbSet<Agent> Agents => Set<Agent>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Productsale> Productsales => Set<Productsale>();
    public DbSet<Producttype> Producttypes => Set<Producttype>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseNpgsql("Host=localhost;Database=user11;Username=user11;Password=user11");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Tables and columns are the lower-case names of the classes and properties.
        foreach (var entity in modelBuilder.Model.GetEntityTypes())
        {
            entity.SetTableName(entity.ClrType.Name.ToLower());
            foreach (var property in entity.GetProperties())
                property.SetColumnName(property.Name.ToLower());
        }
    }
}
