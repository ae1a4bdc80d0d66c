/*
 * Downloads album search results and album detail pages from the Gracenote website over HTTP and
 * scrapes them with regular expressions. getPage and getFindPageAdv store the downloaded HTML in
 * the shared currPage field. getAlbumPage and getAlbumDetails parse whatever currPage holds at
 * that moment, so a fetch must run before each parse. getAlbumPage yields GraceNoteFndRes hits,
 * geteExectAlbum keeps the hits whose normalized album and artist text match, and getAlbumDetails
 * fills a GraceNoteAlbum with names, year, label, cover image, Gracenote id and track names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace Gracenote
{
    /// <summary>
    /// One search hit: album title, artist and the absolute URL of its detail page, as built by
    /// getAlbumPage.
    /// </summary>
    public class GraceNoteFndRes
    {
        public String album;
        public String artist;
        public String URL;
    }

    public class GraceNote
    {
        /// <summary>
        /// HTML of the last fetch, read by both parsers; each fetch clears it first, so a failed
        /// fetch leaves it empty and the parsers then return null.
        /// </summary>
        public String currPage = "";

        /// <summary>
        /// get a requested web page
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public Boolean getPage(String url)
        {
            // Cleared before the request so that a failure below leaves an empty page rather than
            // the previous one.
            currPage = "";

            try
            {
                //get web access
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(url);

                //allows redirect if needed
                httpReq.AllowAutoRedirect = true;

                //set type of requet
                httpReq.Method = "GET";
                // 10000 ms is 10 seconds; a timeout raises an exception that the catch turns into
                // false.
                httpReq.Timeout = 10000;

                //get response
                WebResponse httpRes = httpReq.GetResponse();
                StreamReader httpResStream = new StreamReader(httpRes.GetResponseStream());

                //save to currPage
                currPage = httpResStream.ReadToEnd();

                //close reader
                httpResStream.Close();
                httpRes.Close();

                return true;
            }
            catch (Exception)
            {
                // Any exception, such as a malformed URL, a network error or an error status
                // raised by GetResponse, ends here with currPage still empty.
                return false;
            }
        }

        /// <summary>
        /// this is the search engine 
        /// </summary>
        /// <param name="album"></param>
        /// <returns></returns>
        public Boolean getFindPageAdv(String album)
        {
            currPage = "";

            // The album text is appended as given, and search_type=album asks for album results.
            String url = "http://www.gracenote.com/search/?query=" + album + "&search_type=album";

            try
            {

                //get web access
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(url);

                //allows redirect if needed
                httpReq.AllowAutoRedirect = true;

                //set type of requet
                httpReq.Method = "GET";
                // Same 10-second limit as getPage.
                httpReq.Timeout = 10000;

                //get response
                WebResponse httpRes = httpReq.GetResponse();
                StreamReader httpResStream = new StreamReader(httpRes.GetResponseStream());

                //save to currPage
                currPage = httpResStream.ReadToEnd();

                //close reader
                httpResStream.Close();
                httpRes.Close();

                return true;
            }
            catch (Exception)
            {
                // Failure behaves as in getPage: false, with currPage left empty.
                return false;
            }
        }

        /// <summary>
        /// gets a list of possible matches
        /// </summary>
        /// <returns></returns>
        public List<GraceNoteFndRes> getAlbumPage()
        {
            // Null means the main-container block was not found, which includes an empty currPage;
            // an empty list means the block was found but held no hits.
            List<GraceNoteFndRes> retRes = null;

            // Singleline lets . cross newlines, and the lazy group stops at the first right-column
            // div.
            String pattern = "<div id=\"main-container\">(.*?)<div class=\"column-right\">";
            Regex regex = new Regex(pattern, RegexOptions.Singleline);
            Match match = regex.Match(this.currPage);
            String tmp = null;

            if(match.Success)
            {
                retRes = new List<GraceNoteFndRes>();

                tmp = HttpUtility.HtmlDecode(match.Groups[1].Value);

                // Group 1 is the album href, group 2 the album text and group 3 the artist link
                // text; an Album label must be followed by an Artist label for a hit to count.
                pattern = "<strong>Album:</strong>.*?<a href=\"(.*?)\">(.*?)</a>.*?<strong>Artist:</strong>.*?<a href=\".*?>(.*?)</a>";
                regex = new Regex(pattern, RegexOptions.Singleline);

                MatchCollection m1 = regex.Matches(tmp);

                foreach (Match m2 in m1)
                {
                    GraceNoteFndRes tmpRes = new GraceNoteFndRes();
                    // The href is site-relative, so the host is prefixed; for example
                    // "/search/album_details.php?tui_id=123&tui_tag=" becomes the full URL whose
                    // tui_id getAlbumDetails later extracts.
                    tmpRes.URL = "http://www.gracenote.com" + HttpUtility.HtmlDecode(m2.Groups[1].Value);
                    tmpRes.album = HttpUtility.HtmlDecode(m2.Groups[2].Value);
                    // Artist text gets only the block-level decode, while URL and album text are
                    // decoded a second time.
                    tmpRes.artist = m2.Groups[3].Value;
                    retRes.Add(tmpRes);
                }
            }

            return retRes;
        }

        /// <summary>
        /// gets a list of exact matches
        /// </summary>
        /// <param name="atrist"></param>
        /// <param name="album"></param>
        /// <param name="getAlbumList"></param>
        /// <returns></returns>
        public List<GraceNoteFndRes> geteExectAlbum(String atrist, String album, List<GraceNoteFndRes> getAlbumList)
        {
            // Always returns a list, empty when nothing matches; a null getAlbumList throws at the
            // foreach.
            List<GraceNoteFndRes> retList = new List<GraceNoteFndRes>();

            foreach (GraceNoteFndRes tmp in getAlbumList)
            {
                // Album dots are removed but artist dots become spaces, and underscores become
                // spaces in both. Then an exact, case-sensitive compare is made against the
                // unmodified arguments. For example, "R.E.M." becomes "R E M " and then "R E M",
                // while "Vol._2" becomes "Vol_2" and then "Vol 2".
                if(tmp.album.Trim().Replace(".", "").Replace("_", " ").Trim().Equals(album) && tmp.artist.Trim().Replace(".", " ").Replace("_", " ").Trim().Equals(atrist))
                {
                    retList.Add(tmp);
                }
            }

            return retList;
        }

        /// <summary>
        /// reads the albums detail page
        /// </summary>
        /// <param name="albumURL"></param>
        /// <returns></returns>
        public GraceNoteAlbum getAlbumDetails(String albumURL)
        {
            // Stays null when currPage lacks the main-container block.
            GraceNoteAlbum album = null;

            String pattern = "<div id=\"main-container\">(.*?)<div class=\"column-right\">";
            Regex regex = new Regex(pattern, RegexOptions.Singleline);
            Match match = regex.Match(this.currPage);
            String tmp = null;

            if(match.Success)
            {
                album = new GraceNoteAlbum();

                album.AlbumURL = albumURL;

                tmp = HttpUtility.HtmlDecode(match.Groups[1].Value);

                pattern = "<div class=\"album detail\">(.*?)<div class=\"track-list\">";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp);
                // If the detail block is absent, the group value is "". The field patterns below
                // then fail, leaving their fields "", or just the host prefix for the URL fields.
                String tmp2 = match.Groups[1].Value;
                
                // The id comes from the albumURL argument, not the page; the ? is escaped so it
                // matches literally. "...tui_id=123&tui_tag=" gives "123", and a URL without this
                // shape gives "".
                pattern = "http://www.gracenote.com/search/album_details.php\\?tui_id=(.*?)&tui_tag=";
                regex = new Regex(pattern);
                match = regex.Match(albumURL);
                album.NumGraceNote = match.Groups[1].Value;

                pattern = "<div class=\"album-image\"><img src=\"(.*?)\".*?</div>";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp2);
                // The image src is site-relative, so the host is prefixed.
                album.AlbumPic = "http://www.gracenote.com" + match.Groups[1].Value;

                pattern = "<div class=\"album-name\">.*?</strong>(.*?)</div>";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp2);
                // Any '>' characters in the captured text are removed before trimming; the same
                // clean-up is applied to year and label below.
                album.AlbumName = match.Groups[1].Value.Replace(">","").Trim();

                // The pattern's leading space must appear before the div. Group 1 is the artist
                // href and group 2 the name, and the link must be closed by exactly
                // </a></span></div>.
                pattern = " <div class=\"artist-name\">.*?<a href=\"(.*?)\">(.*?)</a></span></div>";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp2);
                album.ArtistURL = "http://www.gracenote.com" + match.Groups[1].Value;
                album.ArtistName = match.Groups[2].Value;

                pattern = "<div class=\"year\">.*?</strong>(.*?)</div>";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp2);
                album.AlbumYear = match.Groups[1].Value.Replace(">","").Trim();

                pattern = "<div class=\"label\">.*?</strong>(.*?)</div>";
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp2);
                album.AlbumLabel = match.Groups[1].Value.Replace(">", "").Trim();

                //track list
                pattern = "<div class=\"track-list\">(.*?)<div class=\"footer3\">";
                // Searched in the whole container tmp rather than tmp2, because the detail block
                // ends where the track list begins.
                regex = new Regex(pattern, RegexOptions.Singleline);
                match = regex.Match(tmp);
                tmp2 = match.Groups[1].Value;

                // Each match adds one name in page order, as raw untrimmed inner HTML that has
                // only had the container-level entity decode.
                pattern = " <div class=\"track_name\">(.*?)</div>";
                album.TrackList = new List<string>();

                regex = new Regex(pattern, RegexOptions.Singleline);
                MatchCollection m1 = regex.Matches(tmp2);

                foreach(Match m2 in m1)
                {
                    album.TrackList.Add(m2.Groups[1].Value);
                }

            }

            return album;
        }
    }

    /// <summary>
    /// Data holder filled by getAlbumDetails; every value is a string, including year and Gracenote
    /// id.
    /// </summary>
    public class GraceNoteAlbum
    {
        private String numGraceNote;

        public String NumGraceNote
        {
            get { return numGraceNote; }
            set { numGraceNote = value; }
        }

        private String artistName;

        public String ArtistName
        {
            get { return artistName; }
            set { artistName = value; }
        }

        private String albumYear;

        public String AlbumYear
        {
            get { return albumYear; }
            set { albumYear = value; }
        }

        private String albumLabel;

        public String AlbumLabel
        {
            get { return albumLabel; }
            set { albumLabel = value; }
        }

        private String artistURL;

        public String ArtistURL
        {
            get { return artistURL; }
            set { artistURL = value; }
        }

        private String albumPic;

        public String AlbumPic
        {
            get { return albumPic; }
            set { albumPic = value; }
        }

        private String albumName;

        public String AlbumName
        {
            get { return albumName; }
            set { albumName = value; }
        }

        private String albumURL;

        public String AlbumURL
        {
            get { return albumURL; }
            set { albumURL = value; }
        }

        /// <summary>
        /// Null on a new instance; getAlbumDetails sets a fresh list, which is left empty when no
        /// track names match.
        /// </summary>
        private List<String> trackList;

        public List<String> TrackList
        {
            get { return trackList; }
            set { trackList = value; }
        }

    }
}
