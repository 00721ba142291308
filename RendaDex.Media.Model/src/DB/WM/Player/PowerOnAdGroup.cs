/*
 * Groups a list of PowerOnAdItem entries under one group id with a numeric category, a speed and a
 * total time.
 */
using System.Collections.Generic;
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class PowerOnAdGroup
    {
        private List<PowerOnAdItem> adItemList;
        public List<PowerOnAdItem> AdItemList
        {
            get { return adItemList; }
            set { adItemList = value; }
        }

        private string adGroupId;
        public string AdGroupId
        {
            get { return adGroupId; }
            set { adGroupId = value; }
        }

        private int category;
        public int Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Speed and TotalTime are plain integers starting at 0; no unit is fixed here, and neither
        /// is derived from the item list.
        /// </summary>
        private int speed;
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        private int totalTime;
        public int TotalTime
        {
            get { return totalTime; }
            set { totalTime = value; }
        }
    }
}
