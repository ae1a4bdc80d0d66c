/*
 * Entity Framework context for the Database1Entities2 connection string, exposing the Admins set
 * used for admin login checks.
 */
namespace Final_Project.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class Database1Entities2 : DbContext
    {
        public Database1Entities2()
            : base("name=Database1Entities2")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Building the model from code throws, so the mapping must come from the connection
            // string's metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Admin> Admins { get; set; }
    }
}
