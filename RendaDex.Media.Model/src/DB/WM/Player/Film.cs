/*
 * Describes one film as handed to a player: identifiers, display text, an icon, its category id
 * and name, lists of resource paths and video ids, a play count and a duration. The two lists are
 * null until assigned and are handed out by reference, so a caller that adds to ResourcePaths or
 * VideoIds changes this object's list. No member relates the two lists to each other or checks
 * their lengths.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player
{
    public class Film
    {
        private string filmId;
        public string FilmId
        {
            get { return filmId; }
            set { filmId = value; }
        }

        /// <summary>
        /// Stored independently of VodCateName; nothing here keeps the id and name consistent.
        /// </summary>
        private string vodCateId;
        public string VodCateId
        {
            get { return vodCateId; }
            set { vodCateId = value; }
        }

        private string filmName;
        public string FilmName
        {
            get { return filmName; }
            set { filmName = value; }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        private string vodCateName;
        public string VodCateName
        {
            get { return vodCateName; }
            set { vodCateName = value; }
        }

        private List<string> resourcePaths;
        public List<string> ResourcePaths
        {
            get { return resourcePaths; }
            set { resourcePaths = value; }
        }

        private List<string> videoIds;
        public List<string> VideoIds
        {
            get { return videoIds; }
            set { videoIds = value; }
        }

        private string star;
        public string Star
        {
            get { return star; }
            set { star = value; }
        }

        private string director;
        public string Director
        {
            get { return director; }
            set { director = value; }
        }

        private string year;
        public string Year
        {
            get { return year; }
            set { year = value; }
        }

        private string introduction;
        public string Introduction
        {
            get { return introduction; }
            set { introduction = value; }
        }

        /// <summary>
        /// Kept as a string rather than a number, so no arithmetic or numeric ordering applies
        /// without parsing.
        /// </summary>
        private string playCount;
        public string PlayCount
        {
            get { return playCount; }
            set { playCount = value; }
        }

        /// <summary>
        /// A long that starts at 0; no unit is fixed by this class.
        /// </summary>
        private long duration;
        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }
    }
}
