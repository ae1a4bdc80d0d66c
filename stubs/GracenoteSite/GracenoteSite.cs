// Stand-in for the Gracenote web site (www.gracenote.com), which can't be reached here. It listens on 127.0.0.1 as
// an HTTP proxy (clients reach it through http_proxy) and answers album searches and album pages, built from
// albums.txt (number|album|artist|year|label|tracks separated by ;) in the markup the Gracenote library reads.
// Usage: GracenoteSite.exe [PORT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace GracenoteSite
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8081);
            listener.Start();
            Serve(listener);
        }

        public static void Serve(TcpListener listener)
        {
            var albums = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "albums.txt"))
                .Where(line => line.Trim() != "").Select(line => line.Split('|')).ToList();
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    Answer(client.GetStream(), albums);
                }
            }
        }

        private static void Answer(Stream stream, List<string[]> albums)
        {
            var reader = new StreamReader(stream);
            // a proxy is sent the absolute URL; a direct request only its path
            var url = new Uri(new Uri("http://www.gracenote.com"), reader.ReadLine().Split(' ')[1]);
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            var query = HttpUtility.ParseQueryString(url.Query);
            string page = null;
            if (url.AbsolutePath == "/search/" && query["search_type"] == "album")
            {
                page = Page(string.Concat(albums.Where(a => a[1].IndexOf(query["query"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(a => "<div class=\"result\"><strong>Album:</strong> <a href=\"" + AlbumPath(a) + "\">" + Html(a[1]) + "</a>\n"
                        + "<strong>Artist:</strong> <a href=\"" + ArtistPath(a) + "\">" + Html(a[2]) + "</a></div>\n")));
            }
            else if (url.AbsolutePath == "/search/album_details.php")
            {
                page = albums.Where(a => a[0] == query["tui_id"]).Select(a => Page("<div class=\"album detail\">\n"
                    + "<div class=\"album-image\"><img src=\"/images/albums/" + a[0] + ".jpg\" alt=\"\"></div>\n"
                    + "<div class=\"album-name\"><strong>Album:</strong> " + Html(a[1]) + "</div>\n"
                    + " <div class=\"artist-name\"><span><a href=\"" + ArtistPath(a) + "\">" + Html(a[2]) + "</a></span></div>\n"
                    + "<div class=\"year\"><strong>Year:</strong> " + Html(a[3]) + "</div>\n"
                    + "<div class=\"label\"><strong>Label:</strong> " + Html(a[4]) + "</div>\n"
                    + "</div>\n<div class=\"track-list\">\n"
                    + string.Concat(a[5].Split(';').Select(track => " <div class=\"track_name\">" + Html(track) + "</div>\n"))
                    + "</div>\n<div class=\"footer3\"></div>\n")).FirstOrDefault();
            }
            // Any path other than the two above gets 404 Not Found here, including the artist
            // searches these pages link to, while the real site serves further pages.
            var body = Encoding.UTF8.GetBytes(page ?? "Not found");
            var head = Encoding.ASCII.GetBytes("HTTP/1.0 " + (page == null ? "404 Not Found" : "200 OK")
                + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string Page(string main)
        {
            return "<html><body>\n<div id=\"main-container\">\n" + main + "</div>\n<div class=\"column-right\"></div>\n</body></html>\n";
        }

        private static string AlbumPath(string[] album)
        {
            return "/search/album_details.php?tui_id=" + album[0] + "&amp;tui_tag=";
        }

        private static string ArtistPath(string[] album)
        {
            return "/search/?query=" + HttpUtility.UrlEncode(album[2]) + "&amp;search_type=artist";
        }

        private static string Html(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }
    }
}
