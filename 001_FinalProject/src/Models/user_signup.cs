/*
 * Implements IStore over three Entity Framework contexts: one long-lived Database1Entities for
 * users, a new Database1Entities2 for each admin check, and a new Database1Entities3 for each
 * product call. Queries return booleans or lists that are fully loaded before returning, and
 * writes return SaveChanges row counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Final_Project.Models;

namespace Final_Project.Models
{
    public class user_signup : IStore
    {
        /// <summary>
        /// Kept for the object's lifetime, so Signup and Check2 share one change tracker.
        /// </summary>
        private Database1Entities cx = new Database1Entities();

        public void Signup(User u)
        {
            cx.Users.Add(u);
            cx.SaveChanges();
        }

        public bool Check2(string email)
        {
            // Counts users whose stored email matches exactly; any count above zero means the
            // email already exists.
            int a = cx.Users.Where(n => n.email.Equals(email)).Count();
            if (a > 0) { return true; }
            else { return false; }
        }

        public bool Check_For_Admin(Admin a)
        {
            Database1Entities2 cxx = new Database1Entities2();
            // Both email and password must match the same stored row for the check to succeed.
            int c = cxx.Admins.Where(m => m.Email.Equals(a.Email) & m.Password.Equals(a.Password)).Count();
            if (c == 0) { return false; }
            else { return true; }
        }

        public List<Product> getData(string title)
        {
            Database1Entities3 cbx = new Database1Entities3();
            var a = cbx.Products.Where(x=>x.title.Equals(title)).ToList();
            return a;
          }

        public List<Product> get_list(string a)
        {
            Database1Entities3 cbxx = new Database1Entities3();
            // StartsWith makes this a prefix search, e.g. "Ca" matches titles "Cap" and "Camera".
            List<Product> p = cbxx.Products.Where(s => s.title.StartsWith(a)).ToList();
     
            
            return p;

           
        }

        public int Save_Product(Product p)
        {
            try
            {
                Database1Entities3 cbx = new Database1Entities3();
                cbx.Products.Add(p);
                // SaveChanges returns the number of rows written, 1 for one new product; any
                // exception instead yields 0.
                int i = cbx.SaveChanges();
                return i;
            }
            catch (System.Exception)
            {
                return 0;
            }
            
        }

        public List<Product> get_products(string cat)
        {
            Database1Entities3 cbx = new Database1Entities3();
            var c = cbx.Products.Where(d=>d.Category.Equals(cat)).ToList();
            return c;
        }
            
        public List<Product> getItem(string title)
        {
            Database1Entities3 cbx = new Database1Entities3();
            var c = cbx.Products.Where(x => x.title.Equals(title)).ToList();
            return c;
        }


        public int Update(int id, Product p)
        {
            Database1Entities3 cbx = new Database1Entities3();

            // Find loads the tracked row by primary key; copying the five fields onto it lets
            // SaveChanges write the changes and return the affected row count.
            var c = cbx.Products.Find(id);
            c.title = p.title;
            c.price = p.price;
            c.link = p.link;
            c.description = p.description;
            c.Category = p.Category;

            int i = cbx.SaveChanges();
            return i;

        }

        public int Delete(int id)
        {
            Database1Entities3 cbx = new Database1Entities3();
            // The row is loaded first because Remove needs a tracked entity; SaveChanges then
            // returns 1 for the deleted product.
            var c = cbx.Products.Find(id);


            cbx.Products.Remove(c);
            int i = cbx.SaveChanges();
            return i;

        }
    }
}
