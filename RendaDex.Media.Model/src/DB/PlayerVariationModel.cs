/*
 * Holds one serializable record of a device's numeric Variation value at LogDate, with its name.
 */
using System;
namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class PlayerVariationModel
    {
        public string DeviceID { get; set; }
        public string Name { get; set; }

        public DateTime LogDate { get; set; }

        public int Variation { get; set; }
    }
}
