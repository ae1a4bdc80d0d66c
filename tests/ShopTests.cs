/*
 * Runs end-to-end tests of the shop over HTTP against its PostgreSQL database. Each instance is
 * one browser session with its own cookies and a fresh GUID that makes emails, titles and file
 * names unique, so tests do not collide in the shared database. Admin sign-in first inserts the
 * admin row straight into the database. Products are added through a multipart form and found back
 * through the search endpoint, whose JSON gives the new Id. Several tests create further instances
 * to act as separate sessions, for example to show that carts and item selections belong to one
 * session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Npgsql;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the shop served at 127.0.0.1:8080 as a browser would: a cookie jar, redirects not followed,
    /// and the Referer header that the shop's pages ask for.
    /// </summary>
    public class ShopTests
    {
        private const string Admin = "admin@shop.test", AdminPassword = "admin-secret";
        /// <summary>
        /// UseProxy is off so shop requests never go through the default web proxy that
        /// GracenoteTests points at its own local server; redirects stay unfollowed so their
        /// Location can be asserted.
        /// </summary>
        private readonly HttpClient browser = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080/")
        };
        /// <summary>
        /// Format N gives 32 hex digits without hyphens; its first 8 serve as a search prefix in
        /// the product test.
        /// </summary>
        private readonly string unique = Guid.NewGuid().ToString("N");

        private HttpResponseMessage Get(string path, bool referer = true)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            // Pass false to request a page without a Referer; some pages answer differently then,
            // for example Update_Product at 732.
            if (referer)
            {
                request.Headers.Referrer = browser.BaseAddress;
            }
            // Blocks on the response, since the tests are synchronous.
            return browser.SendAsync(request).Result;
        }

        private string Page(string path, bool referer = true)
        {
            var response = Get(path, referer);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private string RedirectOf(string path, bool referer = true)
        {
            var response = Get(path, referer);
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // OriginalString keeps the relative Location as sent, so it compares with plain paths
            // like "/Account/Signin".
            return response.Headers.Location.OriginalString;
        }

        private void SignInAsAdmin()
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=shop;Username=shop;Password=shop"))
            {
                connection.Open();
                // ON CONFLICT DO NOTHING keeps a repeat call, from any test or instance, from
                // failing when the admin row is already there.
                new NpgsqlCommand("INSERT INTO \"Admins\" VALUES ('" + Admin + "', '" + AdminPassword + "') ON CONFLICT DO NOTHING", connection).ExecuteNonQuery();
            }
            // Besides answering "true", this signs the session in as admin, as the admin pages
            // used afterwards show.
            Assert.Equal("true", Page("Account/Check_For_Admin?mail=" + Admin + "&pass=" + AdminPassword));
        }

        private string PostProduct(string file, string category, string title, string price)
        {
            // The short field names carry category, title, description and price; the three file
            // bytes are read back from images/ at 744.
            var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", file },
                { new StringContent(category), "c" }, { new StringContent(title), "t" },
                { new StringContent("made for a test"), "d" }, { new StringContent(price), "p" }
            };
            var request = new HttpRequestMessage(HttpMethod.Post, "Account/Save_Product") { Content = form };
            // Only the redirect target is returned, and it tells the outcome: Admin_Panel on
            // success, Add_Product for a rejected .txt file, Signin when not signed in as admin.
            return browser.SendAsync(request).Result.Headers.Location.OriginalString;
        }

        private string AddProduct(string category, string title, string price)
        {
            Assert.Equal("/Account/Admin_Panel", PostProduct(unique + ".png", category, title, price));
            var found = Page("Account/getSearchData?id=" + Uri.EscapeDataString(title));
            // The search JSON starts with {"Id": (6 characters), so the Id runs from index 6 to
            // the first comma; {"Id":42,"title":... gives "42".
            return found.Substring(6, found.IndexOf(',') - 6);
        }

        [Fact]
        public void Plain_pages_and_partials_render_through_the_controller()
        {
            Assert.Contains("<h1>About us</h1>", Page("Home/About", false));
            Assert.Contains("<h1>Contact</h1>", Page("Home/Contact", false));
            Assert.Contains("<h1>Privacy</h1>", Page("Home/Privacy", false));
            Assert.Contains("<h1>Terms</h1>", Page("Home/Term", false));
            Assert.Contains("<h1>Specials</h1>", Page("Home/Special", false));
            Assert.Contains("href=\"/Home/About\"", Page("Home/footer", false));
            Assert.Contains("Tell a friend", Page("Home/share2", false));
            Assert.Contains("/Home/Checkout", Page("Home/Items", false));
            Assert.Contains("name=\"pass\"", Page("Home/For_Sigin", false));
            Assert.Contains("/Home/Software", Page("Home/shared", false));
        }

        [Fact]
        public void A_customer_registers_and_signs_in()
        {
            var email = unique + "@shop.test";
            // Check2 reports whether an email is registered: "false" before signing up, "true"
            // after.
            Assert.Equal("false", Page("Account/Check2?id=" + email));

            var signup = browser.PostAsync("Account/Signup", new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("email", email),
                new KeyValuePair<string, string>("password", "pw")
            })).Result;

            Assert.Equal("/", signup.Headers.Location.OriginalString);
            Assert.Equal("true", Page("Account/Check2?id=" + email));
            Assert.Equal("false", Page("Home/Check?mail=" + email + "&pass=wrong"));
            // A wrong password leaves the session signed out, so Home/Laptop redirects to "/"; the
            // right one signs it in and the page then greets the user.
            Assert.Equal("/", RedirectOf("Home/Laptop"));
            Assert.Equal("true", Page("Home/Check?mail=" + email + "&pass=pw"));
            Assert.Contains("Hello " + email + "!", Page("Home/Laptop"));
        }

        [Fact]
        public void An_admin_signs_in_and_out()
        {
            Assert.Equal("false", Page("Account/Check_For_Admin?mail=" + Admin + "&pass=wrong"));
            Assert.Equal("/Account/Signin", RedirectOf("Account/Add_Product"));
            // The upload by a session not signed in as admin must create nothing, which 731
            // confirms together with the rejected .txt upload.
            Assert.Equal("/Account/Signin", PostProduct(unique + ".png", "Mobile", "Phone " + unique, "1"));

            SignInAsAdmin();

            Assert.Contains("Hello " + Admin + "!", Page("Account/Admin_Panel"));
            Assert.Contains("action=\"/Account/Save_Product\"", Page("Account/Add_Product"));
            Assert.Equal("/Account/Add_Product", PostProduct(unique + ".txt", "Mobile", "Phone " + unique, "1"));
            // The rejected .txt upload left no file under images/.
            Assert.Equal(HttpStatusCode.NotFound, Get("images/" + unique + ".txt").StatusCode);
            Assert.Equal("false", Page("Account/getSearchData?id=Phone%20" + unique));
            // Without a Referer, Update_Product sends even a signed-in admin to Signin.
            Assert.Equal("/Account/Signin", RedirectOf("Account/Update_Product", false));
            // Logout ends the admin session, so Delete_Product then redirects to Signin too.
            Assert.Equal("/Account/Signin", RedirectOf("Account/Logout"));
            Assert.Equal("/Account/Signin", RedirectOf("Account/Delete_Product"));
        }

        [Fact]
        public void An_admin_adds_finds_updates_and_deletes_a_product()
        {
            SignInAsAdmin();
            var title = "Phone " + unique;
            var id = AddProduct("Mobile", title, "120");

            Assert.Equal(new byte[] { 1, 2, 3 }, Get("images/" + unique + ".png").Content.ReadAsByteArrayAsync().Result);
            Assert.Contains("\"title\":\"" + title + "\"", Page("Account/get_products?category=Mobile"));
            // get_list takes a title prefix and returns a JSON array of matching titles; the GUID
            // prefix makes this product the only match.
            Assert.Equal("[\"" + title + "\"]", Page("Account/get_list?id=Phone%20" + unique.Substring(0, 8)));
            Assert.Equal("false", Page("Account/getSearchData?id=nothing" + unique));
            // show renders the title given in the query string, whatever the database holds.
            Assert.Contains("<h1>" + title + "</h1>", Page("Account/show?link=x.png&title=" + title + "&description=d&price=1&cat=Mobile"));

            // A second instance is a separate session: not signed in, it is sent to Signin by
            // Delete.
            var other = new ShopTests();
            Assert.Equal("/Account/Signin", other.RedirectOf("Account/Delete"));
            other.SignInAsAdmin();
            other.AddProduct("Laptop", "Laptop " + unique, "10");
            // getItem picks the product that Update and Delete later act on, per session: this
            // session picks the phone while the other picks its laptop.
            Assert.Contains("\"Id\":" + id + ",", Page("Account/getItem?id=" + Uri.EscapeDataString(title)));
            other.Page("Account/getItem?id=Laptop%20" + unique);
            // A fresh session that never signed in cannot update.
            Assert.Equal("/Account/Signin", new ShopTests().RedirectOf("Account/Update?update_title=x&update_desc=x&update_price=1&update_category=Tab"));
            // Update changes the item this session picked: the phone leaves Mobile, takes the new
            // title, price 99 and category Tab, and keeps its image link, as 759 to 762 check.
            Assert.Equal("/Account/Admin_Panel", RedirectOf("Account/Update?update_title=Tablet%20" + unique
                + "&update_desc=changed&update_price=99&update_category=Tab"));
            Assert.DoesNotContain(title, Page("Account/get_products?category=Mobile"));
            var updated = Page("Account/getSearchData?id=Tablet%20" + unique);
            Assert.Contains("\"price\":\"99\",\"link\":\"" + unique + ".png\",\"Category\":\"Tab\"", updated);
            Assert.Contains("Tablet " + unique, Page("Home/Tab"));

            // Delete removes this session's picked product, the updated tablet, while the laptop
            // picked by the other session stays, as 766 checks.
            Assert.Equal("/Account/Admin_Panel", RedirectOf("Account/Delete"));
            Assert.Equal("false", Page("Account/getSearchData?id=Tablet%20" + unique));
            Assert.Contains("Laptop " + unique, Page("Account/get_products?category=Laptop"));
        }

        [Fact]
        public void A_customer_browses_fills_the_cart_buys_and_logs_out()
        {
            SignInAsAdmin();
            var camera = AddProduct("Camera", "Camera " + unique, "300");
            var desktop = AddProduct("Desktop", "Desktop " + unique, "45.50");
            // Both logouts run so the session is neither admin nor customer before the signed-out
            // checks.
            RedirectOf("Account/Logout");
            RedirectOf("Home/Logout");
            // Signed out and without a Referer, Desktop is expected to go to Signin while Camera
            // goes to "/".
            Assert.Equal("/Account/Signin", RedirectOf("Home/Desktop", false));
            Assert.Equal("/", RedirectOf("Home/Camera", false));

            // Signup also works as a GET with query parameters; its redirect target is not checked
            // here.
            RedirectOf("Account/Signup?email=" + unique + "@shop.test&password=pw", false);
            Assert.Equal("true", Page("Home/Check?mail=" + unique + "@shop.test&pass=pw"));
            var page = Page("Home/Camera");
            Assert.Contains("Camera " + unique, page);
            // Links carry the product Id as the route's id segment, as in /Home/Add_To_Cart/{id}.
            Assert.Contains("href=\"/Home/Add_To_Cart/" + camera + "\"", page);
            Assert.Contains("href=\"/Home/Show_Image/" + camera + "\"", page);
            Assert.DoesNotContain("Desktop " + unique, page);
            Assert.Contains("<h1>Camera " + unique + "</h1>", Page("Home/Show_Image/" + camera));

            // Adding to the cart redirects back to the product's category page.
            Assert.Equal("/Home/Camera", RedirectOf("Home/Add_To_Cart/" + camera));
            Assert.Equal("/Home/Desktop", RedirectOf("Home/Add_To_Cart/" + desktop));
            Assert.Contains("Items 2", Page("Home/Desktop"));
            Assert.Contains("Desktop " + unique, Page("Home/Checkout"));
            // The cart total is the sum of the two text prices: 300 + 45.50 = 345.50.
            Assert.Contains("Total: 345.50", Page("Home/Buy"));
            // A new session starts with an empty cart, so the cart belongs to the session.
            Assert.Contains("Total: 0", new ShopTests().Page("Home/Buy"));

            Assert.Equal("/", RedirectOf("Home/Logout"));
            // Logging out empties the cart and signs the customer out, so Desktop then redirects
            // to "/".
            Assert.Contains("Total: 0", Page("Home/Buy"));
            Assert.Equal("/", RedirectOf("Home/Desktop"));
        }
    }
}
