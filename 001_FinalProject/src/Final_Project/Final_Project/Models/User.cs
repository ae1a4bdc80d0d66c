/*
 * Entity with a user's email and password, stored through Database1Entities.
 */
namespace Final_Project.Models
{
    public partial class User
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
