/*
 * Wraps a list of InfoCate nodes, each of which may carry its own nested child list.
 */
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceInfoCates
    {
        private List<InfoCate> infoCateList;
        public List<InfoCate> InfoCateList
        {
            get { return infoCateList; }
            set { infoCateList = value; }
        }
    }
}
