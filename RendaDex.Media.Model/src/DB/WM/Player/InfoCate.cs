/*
 * Represents a category node that can hold child categories of its own type, forming a tree
 * through InfoCateList while ParentId separately names the parent by id.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InfoCate
    {
        private string cateId;
        public string CateId
        {
            get { return cateId; }
            set { cateId = value; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string parentId;
        public string ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        private int category;
        public int Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Null until assigned; a leaf may hold either null or an empty list, so code walking the
        /// tree should handle both.
        /// </summary>
        private List<InfoCate> infoCateList;
        public List<InfoCate> InfoCateList
        {
            get { return infoCateList; }
            set { infoCateList = value; }
        }
    }
}
