/*
 * Shop product entity with an integer key and text fields, price included, kept as strings.
 */
namespace Final_Project.Models
{
    public partial class Product
    {
        public int Id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string price { get; set; }
        public string link { get; set; }
        public string Category { get; set; }
    }
}
