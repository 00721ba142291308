using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Ratings of one business type, like StaffStatisticModel for one member of staff: E_n counts
    /// the ratings of score n, E_all all of them; the times are average seconds.
    /// </summary>
    [Serializable]
    public class BusinessStatisticModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int E_0 { get; set; }
        public int E_1 { get; set; }
        public int E_2 { get; set; }
        public int E_3 { get; set; }
        public int E_4 { get; set; }
        public int E_5 { get; set; }
        public int E_6 { get; set; }
        public int E_7 { get; set; }
        public int E_all { get; set; }
        public string WaitTime { get; set; }
        public string HandleTime { get; set; }
    }
}
