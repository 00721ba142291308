/*
 * A serializable row with the string fields bk1, bk2, count1 to count5 and double1; every value is
 * kept as a string, counts included.
 */
using System;


namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// [Serializable] lets the row be written out by binary serialization.
    /// </summary>
    [Serializable]
    public class ExportStatisticModel
    {
        public string bk1 { get; set; }
        public string bk2 { get; set; }
        public string count1 { get; set; }
        public string count2 { get; set; }
        public string count3 { get; set; }
        public string count4 { get; set; }
        public string count5 { get; set; }
        public string double1 { get; set; }
    }
}
