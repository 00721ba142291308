/*
 * Wraps one PowerOnAdGroup, which holds the ad items and timing values; null until assigned.
 */
namespace RendaDex.Media.Model.DB.WM.Player
{
    public class InterfacePowerOnAd
    {
        private PowerOnAdGroup powerOnAdGroup;
        public PowerOnAdGroup PowerOnAdGroup
        {
            get { return powerOnAdGroup; }
            set { powerOnAdGroup = value; }
        }
    }
}
