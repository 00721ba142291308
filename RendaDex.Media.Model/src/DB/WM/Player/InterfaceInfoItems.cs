/*
 * Wraps a list of InfoItem entries; the list is null until assigned and is returned by reference.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceInfoItems
    {
        private List<InfoItem> infoItemList;
        public List<InfoItem> InfoItemList
        {
            get { return infoItemList; }
            set { infoItemList = value; }
        }
    }
}
