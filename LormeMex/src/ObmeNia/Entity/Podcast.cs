/*
 * Extends Track with a podcast title and URL, both starting empty, and an ordered author list.
 * addPodcastAuthor appends to whichever list PodcastAuthors currently holds, so replacing the list
 * through the setter redirects later additions, and setting it to null makes addPodcastAuthor
 * throw.
 */
using System.Collections.Generic;

namespace ObmeNia.Entity
{
    public class Podcast : Track
    {
        private string _podcasttitle = "";
        private string _podcasturl = "";
        private List<string> podcastAuthors = new List<string>();

        public void addPodcastAuthor(string author)
        {
            this.podcastAuthors.Add(author);
        }

        public List<string> PodcastAuthors
        {
            get
            {
                return this.podcastAuthors;
            }
            set
            {
                this.podcastAuthors = value;
            }
        }

        public string Podcasttitle
        {
            get
            {
                return this._podcasttitle;
            }
            set
            {
                this._podcasttitle = value;
            }
        }

        public string Podcasturl
        {
            get
            {
                return this._podcasturl;
            }
            set
            {
                this._podcasturl = value;
            }
        }
    }
}
