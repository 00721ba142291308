/*
 * Wraps a list of Background entries, each holding one image address; the list starts null.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfaceBackground
    {
        private List<Background> backgroundList;
        public List<Background> BackgroundList
        {
            get { return backgroundList; }
            set { backgroundList = value; }
        }
    }
}
