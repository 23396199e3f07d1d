/*
 * Entity Framework database-first context: it reads the connection string named prodcepdiEntities
 * from configuration and exposes three tables as sets.
 */
namespace GalnoBex.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class prodcepdiEntities : DbContext
    {
        public prodcepdiEntities()
            : base("name=prodcepdiEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Code First model building, so the model has to come from the
            // configured mapping.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<cancelacionregistros> cancelacionregistros { get; set; }
        public DbSet<dic_immex_jalrero> dic_immex_jalrero { get; set; }
        public DbSet<timbres> timbres { get; set; }
    }
}
