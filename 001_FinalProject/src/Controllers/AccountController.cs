/*
 * Runs an admin area on top of an injected IStore: admin sign-in, product search and listing,
 * adding, updating and deleting products, and user signup. Check_For_Admin stores the signed-in
 * email in Session["UN"]. The add, update and delete actions require that key and redirect to
 * Signin without it. getItem must run before Update or Delete, because it stores the chosen
 * product and its Id in the session, and those actions read them from there. Lookup actions answer
 * with JSON over GET. Form actions redirect based on the store's integer result, and 0 sends the
 * user back to the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Final_Project.Models;

namespace Final_Project.Controllers
{
    public class AccountController : Controller
    {
        /// <summary>
        /// Ninject supplies this through the constructor and resolves it to user_signup, as
        /// NinjectWebCommon binds it.
        /// </summary>
        IStore store;
        public AccountController(IStore store)
        {
            this.store = store;
        }

        public ViewResult Admin_Panel()
        {
            // Before sign-in Session["UN"] is null, and concatenating null adds nothing, so the
            // greeting reads "Hello !".
            ViewBag.Name = "Hello " + Session["UN"] + "!";
            return View();
        }

        
        public ActionResult getSearchData()
        {
            List<Product> list=store.getData(Request["id"]);
            // When nothing matches, the client gets JSON false instead of a product, so it must
            // test for false before reading fields. Otherwise only the first match is sent.
            if(list.Count()==0)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            
                return Json(list.First(), JsonRequestBehavior.AllowGet);
        }
        public ActionResult show()
        
        {
            // Builds the detail page only from request values, with no store lookup, so the page
            // shows whatever the caller passed in.
            string link = Request["link"];
            string title = Request["title"];
            string description = Request["description"];
            string price = Request["price"];
            string res = Request["cat"];
            ViewBag.cat = res;
            ViewBag.title = title;
            ViewBag.link = link;
            ViewBag.des = description;
            ViewBag.price = price;
            return View();
        }

        public ActionResult Signin()
        {
            return View();
        }
        public ActionResult Check2()
        {
            string id = Request["id"];

            bool b = store.Check2(id);

            return Json(b, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Check_For_Admin()
        {
            // ModelState includes errors if any before this methos 
            if (ModelState.IsValid)
            {
                Admin admin = new Admin();

                string id = Request["mail"];
                string pass = Request["pass"];
       
                admin.Email = id;
                admin.Password = pass;
                
                bool x = store.Check_For_Admin(admin);
                if (x)
                {
                    // Only a successful check sets Session["UN"]. Every guarded action treats a
                    // non-null value as signed in.
                    Session["UN"] = id;
                }
                return Json(x , JsonRequestBehavior.AllowGet);
            }
            return RedirectToAction("Signin");
        }
        
        public ActionResult Add_Product()
        {
            // A request without a Referer header, such as a typed URL, goes to Signin even when a
            // session exists. The session check comes after this one.
            string referrerUrl = Request.ServerVariables["HTTP_REFERER"];
            if (string.IsNullOrEmpty(referrerUrl))
            {
                return RedirectToAction("Signin");
            }
            if (Session["UN"] != null)
            {
                return View();
            }
            else
            {
                return RedirectToAction("Signin");
            }
        }

        public JsonResult get_list()
        {
            string x = Request["id"];
            List<Product> list=store.get_list(x);

            List<string> arr = new List<string>();
            
            foreach (Product p in list)
            {
                arr.Add(p.title);
            }
                return Json(arr, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Save_Product(HttpPostedFileBase file)
        {
            if (Session["UN"] == null)
            {
                return RedirectToAction("Signin");
            }
            if (file != null)
            {
                 string _FileName = System.IO.Path.GetFileName(file.FileName);
                // The extension is lowercased before the list check. For example, photo.JPG
                // becomes .jpg and passes, while notes.txt redirects back to the form.
                if (!new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" }.Contains(System.IO.Path.GetExtension(_FileName).ToLowerInvariant()))
                {
                    return RedirectToAction("Add_Product");
                }
                // The file is saved under ~/images with its uploaded name, and only that bare
                // name, such as cat.png, goes into p.link.
                string _path = Server.MapPath("~/images/" + _FileName);
                file.SaveAs(_path);
                Product p = new Product();

                p.Category = Request.Form["c"];
                p.title = Request.Form["t"];
                p.description = Request.Form["d"];
                p.price = Request.Form["p"];
                p.link = _FileName;
                int x = store.Save_Product(p);
                // The store reports failure as 0, which sends the admin back to the form.
                if (x == 0)
                {
                    return RedirectToAction("Add_Product");
                }
                return RedirectToAction("Admin_Panel");
            }
            else
                return RedirectToAction("Admin_Panel","Home");
        }
        public JsonResult get_products()
        {
            string cat = Request["category"];
            
            List<Product> list=  store.get_products(cat);
       
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Holds the Id chosen by the last getItem call across requests. It is 0 until one is
        /// chosen, and Update and Delete then pass 0 to the store unchanged.
        /// </summary>
        int updateId { get { return (int)(Session["updateId"] ?? 0); } set { Session["updateId"] = value; } }
        public ActionResult Update_Product()
        {
            string referrerUrl = Request.ServerVariables["HTTP_REFERER"];
            if (string.IsNullOrEmpty(referrerUrl))
            {
                return RedirectToAction("Signin");
            }
            if (Session["UN"] != null)
            {
                return View();
            }
            else
            {
                return RedirectToAction("Signin");
            }
        }
        public ViewResult Register()
        {

            return View();
        }
        /// <summary>
        /// Holds the last product loaded by getItem. Update reads its link when no new image is
        /// sent, so getItem must run earlier in the session.
        /// </summary>
        Product update { get { return (Product)Session["update"]; } set { Session["update"] = value; } }
        public JsonResult getItem()
        {
            string id = Request["id"];

            List<Product> item = store.getItem(id);
            // First() throws when the store returns no rows, so id must match an existing product.
            Product p = item.First();
            updateId = p.Id;
            update = item.First();
            return Json(p, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Signup(User obj)
        {
            // Model binding fills User from the posted fields. The store's result is ignored, and
            // the user is always sent to Home/Index.
            store.Signup(obj);
            return RedirectToAction("Index", "Home");
        }
        public ActionResult Update()
        {
            if (Session["UN"] == null)
            {
                return RedirectToAction("Signin");
            }

            Product obj=new Product();
            obj.Category = Request["update_category"];
            obj.description = Request["update_desc"];
            // With no update_image value, the product keeps the image name from the session copy.
            if (Request["update_image"] == null)
            {
                obj.link = update.link;
            }
            else
                obj.link = Request["update_image"];
            obj.price = Request["update_price"];
            obj.title = Request["update_title"];
            // The row to change comes from updateId in the session, not from any request field.
            int res = store.Update(updateId,obj);
            if (res == 0)
            {
                return RedirectToAction("Update_Product");
            }
            return RedirectToAction("Admin_Panel");
        }

        public ActionResult Delete_Product()
        {
            string referrerUrl = Request.ServerVariables["HTTP_REFERER"];
            if (string.IsNullOrEmpty(referrerUrl))
            {
                return RedirectToAction("Signin");
            }
            if (Session["UN"] != null)
            {
                return View();
            }
            else
            {
                return RedirectToAction("Signin");
            }
        }

        public ActionResult Delete()
        {
            if (Session["UN"] == null)
            {
                return RedirectToAction("Signin");
            }
            // Deletes the product last picked through getItem. This request carries no id.
            int res = store.Delete(updateId);

            if (res == 0)
            {
                return RedirectToAction("Delete_Product");

            }
            return RedirectToAction("Admin_Panel");
        }
        public ActionResult Logout()
        {
            // Clearing this one key signs the user out, since every guard checks only
            // Session["UN"].
            Session["UN"] = null;
            return RedirectToAction("Signin");
        }
    }
}
