// Searches Gracenote for an album, keeps the exact matches by the artist and prints the first one's details.
// Usage: example.exe ALBUM ARTIST
using System;
using System.Collections.Generic;
using Gracenote;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var graceNote = new GraceNote();
            // args[0] is the album searched for and args[1] the artist; a failed fetch exits with
            // 1, while a search with no exact match exits with 0.
            if (!graceNote.getFindPageAdv(args[0]))
            {
                Console.WriteLine("The search page could not be fetched.");
                return 1;
            }
            // getAlbumPage can give null when the page lacks its main container, so an empty list
            // stands in and the run ends with no match instead of throwing; note the artist comes
            // before the album here.
            var exact = graceNote.geteExectAlbum(args[1], args[0], graceNote.getAlbumPage() ?? new List<GraceNoteFndRes>());
            if (exact.Count == 0)
            {
                Console.WriteLine("No album matched \"" + args[0] + "\" by " + args[1] + ".");
                return 0;
            }
            // getAlbumDetails works on the page this call loads, so the fetch has to come first.
            if (!graceNote.getPage(exact[0].URL))
            {
                Console.WriteLine("The album page could not be fetched.");
                return 1;
            }
            var album = graceNote.getAlbumDetails(exact[0].URL);
            Console.WriteLine("Number: " + album.NumGraceNote);
            Console.WriteLine("Album: " + album.AlbumName);
            Console.WriteLine("Artist: " + album.ArtistName + " (" + album.ArtistURL + ")");
            Console.WriteLine("Year: " + album.AlbumYear);
            Console.WriteLine("Label: " + album.AlbumLabel);
            Console.WriteLine("Picture: " + album.AlbumPic);
            // Tracks are printed numbered from 1.
            for (int i = 0; i < album.TrackList.Count; i++)
            {
                Console.WriteLine((i + 1) + ". " + album.TrackList[i]);
            }
            return 0;
        }
    }
}
