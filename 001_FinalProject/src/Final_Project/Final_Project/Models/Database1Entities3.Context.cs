/*
 * Entity Framework context for the Database1Entities3 connection string, exposing Products, which
 * most store operations search, add, update or delete.
 */
namespace Final_Project.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class Database1Entities3 : DbContext
    {
        public Database1Entities3()
            : base("name=Database1Entities3")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Model comes from mapping metadata; code-first model building throws.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Product> Products { get; set; }
    }
}
