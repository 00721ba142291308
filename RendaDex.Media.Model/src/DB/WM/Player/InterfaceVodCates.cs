/*
 * Wraps a list of VodCate entries, each pairing a category id with its name.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceVodCates
    {
        private List<VodCate> vodCateList;
        public List<VodCate> VodCateList
        {
            get { return vodCateList; }
            set { vodCateList = value; }
        }
    }
}
