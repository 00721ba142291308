/*
 * Links a film to one of its video resources by FilmId and FilmResourceId, with the resource's
 * name, its position among the film's resources and audit data. Properties only read and write
 * their fields.
 */
using System;

namespace RendaDex.Media.Model.DB.WM
{
    public partial class WmFilmVideoRefModel
    {
        private string id;
        private string filmId;
        private string filmResourceId;
        /// <summary>
        /// A copy of the resource name travels with the link; nothing in this class updates it when
        /// the resource changes.
        /// </summary>
        private string resourceName;
        /// <summary>
        /// Position is text, so as a string "10" sorts before "2".
        /// </summary>
        private string orderNo;
        private string createId;
        private DateTime createTime;
        private string modifyId;
        private DateTime modifyTime;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string FilmId
        {
            get { return filmId; }
            set { filmId = value; }
        }

        public string FilmResourceId
        {
            get { return filmResourceId; }
            set { filmResourceId = value; }
        }

        public string ResourceName
        {
            get { return resourceName; }
            set { resourceName = value; }
        }

        public string OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
        }

        public string CreateId
        {
            get { return createId; }
            set { createId = value; }
        }

        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public string ModifyId
        {
            get { return modifyId; }
            set { modifyId = value; }
        }

        public DateTime ModifyTime
        {
            get { return modifyTime; }
            set { modifyTime = value; }
        }
    }
}
