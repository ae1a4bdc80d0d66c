/*
 * Contract for store data work: user sign-up and email checks, admin login checks, and product
 * create, search, update and delete, implemented by user_signup.
 */
using System.Collections.Generic;
using System.Web;

namespace Final_Project.Models
{
    public interface IStore
    {
        void Signup(User u);
        bool Check2(string email);
        bool Check_For_Admin(Admin obj);
        int Save_Product(Product p);
        List<Product> get_products(string cat);
        List<Product> getItem(string title);

        int Update(int id, Product p);

        int Delete(int id);
        List<Product> get_list(string a);
        List<Product> getData(string title);
    }
}
