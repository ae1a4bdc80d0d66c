/*
 * Entity holding an admin's email and password, read through Database1Entities2.
 */
namespace Final_Project.Models
{
    public partial class Admin
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
