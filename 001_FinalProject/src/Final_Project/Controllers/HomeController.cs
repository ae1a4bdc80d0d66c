/*
 * Runs a storefront through one MVC controller. Check signs a user in by matching email and
 * password against the Users table and storing the email in session. Each category page renders
 * that category's products only when the request has a Referer header and the session holds "user"
 * or "UN". Add_To_Cart puts a product, looked up by id, into a cart list kept in session and
 * redirects to its category page. Checkout and Buy read that cart, and Logout empties it.
 */
using Final_Project.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Final_Project.Controllers
{
    public class HomeController : Controller
    {
        int count = 0;
        /// <summary>
        /// Gets the cart, creating it on first read. The null-coalescing assignment stores the new
        /// list under "cart", so every later read in the same session returns that same instance.
        /// Add and Clear on it therefore change session state directly, with no write-back needed.
        /// </summary>
        List<Product> list { get { return (List<Product>)(Session["cart"] ?? (Session["cart"] = new List<Product>())); } }
        IStore store;
        /// <summary>
        /// Context shared by the category pages. Their LINQ queries are deferred and run against it
        /// when the view enumerates the result.
        /// </summary>
        Database1Entities3 cx = new Database1Entities3();
        public HomeController(IStore store)
        {
            this.store = store;
        }
        // GET: Home
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Check()
        {
            // This local context shadows the field and is of a different type, Database1Entities,
            // which is the one that exposes Users here.
            Database1Entities cx = new Database1Entities();
            bool value = false;
           

            string email = Request["mail"];
            string password = Request["pass"];
            // Needs an exact match on both email and password, as sent in the "mail" and "pass"
            // request values.
            List<User> list = cx.Users.Where(c => c.email.Equals(email) && c.password.Equals(password)).ToList();
            // With no match, the reply is JSON false and the session is left untouched.
            if(list.Count() == 0)
            {
            return Json(value, JsonRequestBehavior.AllowGet);
            }
            // This "user" key is what the category pages check and what their greeting prints.
            Session["user"] = email;
            value = true;
            // AllowGet is required because JsonResult otherwise refuses to answer GET requests.
            return Json(value, JsonRequestBehavior.AllowGet);

        }

       
        public ActionResult Desktop()
        {
            
            // A request typed straight into the address bar usually carries no Referer, so it is
            // sent to Account/Signin here. The other category pages send it to Index instead.
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Signin", "Account");
            }
            else
            {
                // Either session key lets the page render. "UN" is only read in this controller,
                // never set.
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    // For example, a cart holding 3 products gives "Items 3".
                    ViewBag.collection = "Items "+ count;
                    // If only "UN" is set, the null "user" value concatenates as empty text,
                    // giving "Hello !".
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Desktop")
                              select s;
                    return View(res);

                }

                // A request with a Referer but no signed-in session lands on Index.
                return RedirectToAction("Index");
            }



        }
        /// <summary>
        /// Appends the product with this id to the session cart, then redirects to the action named
        /// after its category so that page recomputes its own count from the cart.
        /// </summary>
        public ActionResult Add_To_Cart(int id)
        {
            Database1Entities3 cx = new Database1Entities3();
            // Find looks the row up by primary key.
            var result = cx.Products.Find(id);
          
            // No duplicate check: adding the same id twice stores two entries, and Buy prices
            // both.
            list.Add(result);
            // string.Equals is an ordinal, case-sensitive comparison, so "desktop" would not match
            // this branch.
            if (result.Category.Equals("Desktop"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("Desktop");


            }
            else if (result.Category.Equals("Laptop"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("Laptop");

            }
            else if (result.Category.Equals("Mobile"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("Mobile");

            }
            else if (result.Category.Equals("MP3"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("MP3");

            }
            else if (result.Category.Equals("PDA"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("PDA");

            }
            else if (result.Category.Equals("Component"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("Component");

            }
            else if (result.Category.Equals("Camera"))
            {
                count = list.Count();
                ViewBag.collection = count;
                return RedirectToAction("Camera");

            }
           
             // Any other category, including Tab and Software, falls through to the Notebook page.
             count = list.Count();
             ViewBag.collection = count;
             return RedirectToAction("Notebook");

           
        }
       
        /// <summary>
        /// Loads one product by id for its view. Unlike the category pages, it checks neither
        /// Referer nor session.
        /// </summary>
        public ActionResult Show_Image(int id)
        {
           
            Database1Entities3 cx = new Database1Entities3();
            var res = cx.Products.Find(id);
            return View(res);
        }

      
       
        /// <summary>
        /// Follows the same Referer and session gate as Desktop and lists the "Mobile" products.
        /// </summary>
        public ActionResult Mobile()
        {
            if(string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Mobile")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }
            
        
        }
        /// <summary>
        /// Follows the same gate and listing pattern for the "Laptop" category.
        /// </summary>
        public ActionResult Laptop()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Laptop")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }


        }
        /// <summary>
        /// Follows the same gate and listing pattern for the "Camera" category.
        /// </summary>
        public ActionResult Camera()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Camera")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }
        }
        /// <summary>
        /// Follows the same gate and listing pattern for the "MP3" category.
        /// </summary>
        public ActionResult MP3()
        {

            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("MP3")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }





        }
        public ActionResult Items()
        {
            return PartialView();
        }

        public ActionResult Checkout()
        {
            
            // Hands the live session list to the view with no sign-in check, so the view sees the
            // cart exactly as Add_To_Cart left it.
            return View(list);
        }
        public ActionResult share2()
        {
            return PartialView();
        }
        public ActionResult footer()
        {
            return PartialView();
        }


        /// <summary>
        /// Follows the same gate and listing pattern for the "PDA" category.
        /// </summary>
        public ActionResult PDA()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("PDA")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }





        }
        /// <summary>
        /// Tab is reached only by direct navigation, since Add_To_Cart sends Tab products to
        /// Notebook.
        /// </summary>
        public ActionResult Tab()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    // Here the bare count, such as 3, is stored rather than the "Items 3" text the
                    // other pages use.
                    ViewBag.collection = count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Tab")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }





        }
        public ActionResult About()
        {
            return View();
        }
        public ActionResult Privacy()
        {
            return View();
        }
        public ActionResult Term()
        {
            return View();
        }
        /// <summary>
        /// Notebook also receives every product whose category Add_To_Cart does not list.
        /// </summary>
        public ActionResult Notebook()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Notebook")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }
        }
        public ActionResult For_Sigin()
        {
            return PartialView();
        }

        public ViewResult Special()
        {
            return View();
        }

        public ViewResult Contact()
        {
            return View();
        }
        public ActionResult shared()
        {
            return PartialView();
        }
        /// <summary>
        /// Follows the same gate and listing pattern for the "Software" category.
        /// </summary>
        public ActionResult Software()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    ViewBag.Name = "Hello " + Session["user"] + "!";
                    var res = from s in cx.Products
                              where s.Category.Equals("Software")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }





        }
        public ActionResult Component()
        {
            if (string.IsNullOrEmpty(Request.ServerVariables["HTTP_REFERER"]))
            {
                return RedirectToAction("Index");
            }
            else
            {
                if (Session["user"] != null || Session["UN"] != null)
                {
                    count = list.Count();
                    ViewBag.collection = "Items " + count;
                    // Stores the raw session value with no "Hello" text. It is null when only "UN"
                    // is set.
                    ViewBag.Name = Session["user"];
                    var res = from s in cx.Products
                              where s.Category.Equals("Component")
                              select s;
                    return View(res);

                }

                return RedirectToAction("Index");
            }
        }
        public ActionResult Logout()
        {
            // Clear empties the shared session list in place, so the next cart read sees it empty
            // without a new list being created.
            list.Clear();
            // Only the "user" key is reset here.
            Session["user"] = null;
            return RedirectToAction("Index");
        }
        public ActionResult Buy()
        {
           
            // Adds up the cart's prices, which are stored as text, starting from 0, so an empty
            // cart totals 0.
            decimal total = 0;
            foreach (var item in list)
            {
                // Invariant culture makes "19.99" parse with a dot as the decimal separator
                // whatever the server locale is. For example, prices "19.99" and "5" give 24.99.
                // Text that is not a number makes decimal.Parse throw a FormatException.
                total += decimal.Parse(item.price, System.Globalization.CultureInfo.InvariantCulture);
            }
            ViewBag.total =total;
            return View();
        }
    }
}
