/*
 * A serializable row of per-staff figures: an id and a name, integer counters E_0 to E_7 and
 * E_all, and WaitTime and HandleTime held as strings.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class StaffStatisticModel
    {
        /// <summary>
        /// No field has an initializer, so strings start null and counters start at 0. E_all holds
        /// whatever is assigned and is never summed from the other counters here.
        /// </summary>
        private string id;
        private string name;
        private int e_1;
        private int e_2;
        private int e_3;
        private int e_4;
        private int e_5;
        private int e_6;
        private int e_7;
        private int e_0;

        private int e_all;
        /// <summary>
        /// These times are strings, so any formatting has to happen before they are assigned.
        /// </summary>
        private string waitTime;
        private string handleTime;

        public string Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public int E_1 { get => e_1; set => e_1 = value; }
        public int E_2 { get => e_2; set => e_2 = value; }
        public int E_3 { get => e_3; set => e_3 = value; }
        public int E_4 { get => e_4; set => e_4 = value; }
        public int E_5 { get => e_5; set => e_5 = value; }
        public int E_6 { get => e_6; set => e_6 = value; }
        public int E_7 { get => e_7; set => e_7 = value; }
        public int E_all { get => e_all; set => e_all = value; }
        public int E_0 { get => e_0; set => e_0 = value; }
        public string WaitTime { get => waitTime; set => waitTime = value; }
        public string HandleTime { get => handleTime; set => handleTime = value; }
    }
}
