/*
 * Runs the Gracenote library against a local HTTP server started once for the class and reached as
 * the process-wide default web proxy. The tests check the search results, exact-match filtering,
 * the album details read from a page, and the empty results for a missing page or one without its
 * main container. Because the static constructor runs before the first test, every test shares
 * that one server and proxy setting.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gracenote;
using Xunit;

namespace Tests
{
    public class GracenoteTests
    {
        /// <summary>
        /// Album page of the entry numbered 3; the server writes this link relative and with
        /// &amp;amp;, so the absolute, decoded form here is what the library is expected to
        /// produce.
        /// </summary>
        private const string KindOfBlue = "http://www.gracenote.com/search/album_details.php?tui_id=3&tui_tag=";

        static GracenoteTests()
        {
            // the stand-in of the site, in this process; the library's requests go to it as to a proxy
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread, so the endless Serve loop does not keep the test process alive.
            new Thread(() => GracenoteSite.Program.Serve(listener)) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        [Fact]
        public void Search_lists_the_albums_whose_names_match()
        {
            var graceNote = new GraceNote();

            Assert.True(graceNote.getFindPageAdv("Blue"));
            var found = graceNote.getAlbumPage();

            // Matching is a case-insensitive substring of the album name, and the order follows
            // the lines of albums.txt, which the server filters in order.
            Assert.Equal(new[] { "Kind of Blue", "Blue Train" }, found.ConvertAll(f => f.album));
            Assert.Equal("Miles Davis", found[0].artist);
            Assert.Equal(KindOfBlue, found[0].URL);
        }

        [Fact]
        public void Exact_matches_keep_the_album_by_that_artist_only()
        {
            var graceNote = new GraceNote();
            graceNote.getFindPageAdv("Blue");
            var found = graceNote.getAlbumPage();

            Assert.Equal(KindOfBlue, Assert.Single(graceNote.geteExectAlbum("Miles Davis", "Kind of Blue", found)).URL);
            // The same album title paired with a different artist yields nothing, so an exact
            // match needs both names.
            Assert.Empty(graceNote.geteExectAlbum("John Coltrane", "Kind of Blue", found));
        }

        [Fact]
        public void Album_details_are_read_from_its_page()
        {
            var graceNote = new GraceNote();

            Assert.True(graceNote.getPage(KindOfBlue));
            var album = graceNote.getAlbumDetails(KindOfBlue);

            Assert.Equal("3", album.NumGraceNote);
            Assert.Equal("Kind of Blue", album.AlbumName);
            Assert.Equal("Miles Davis", album.ArtistName);
            // The server encodes the space as + and writes the link relative with &amp;; the
            // library is expected to return it absolute with & decoded.
            Assert.Equal("http://www.gracenote.com/search/?query=Miles+Davis&search_type=artist", album.ArtistURL);
            Assert.Equal("1959", album.AlbumYear);
            Assert.Equal("Columbia", album.AlbumLabel);
            Assert.Equal("http://www.gracenote.com/images/albums/3.jpg", album.AlbumPic);
            Assert.Equal(new List<string> { "So What", "Freddie Freeloader", "Blue in Green" }, album.TrackList);
        }

        [Fact]
        public void Pages_that_are_missing_or_lack_the_main_container_give_nothing()
        {
            var graceNote = new GraceNote();

            // No album has number 99, so the server answers 404 and getPage gives false.
            Assert.False(graceNote.getPage("http://www.gracenote.com/search/album_details.php?tui_id=99&tui_tag="));
            // Setting currPage directly tests parsing of a page that has no main-container
            // element.
            graceNote.currPage = "<html><body>Service unavailable</body></html>";
            Assert.Null(graceNote.getAlbumPage());
            Assert.Null(graceNote.getAlbumDetails(KindOfBlue));
        }
    }
}
