/*
 * Wraps a list of selected option ids; the list is null until assigned.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceAnswer
    {
        private List<string> optionIdList;
        public List<string> OptionIdList
        {
            get { return optionIdList; }
            set { optionIdList = value; }
        }
    }
}
