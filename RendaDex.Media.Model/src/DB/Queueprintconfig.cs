using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A ticket print template of the hospital guidance queues (table hwg_queueprintconfig): C1 its
    /// name, Content its layout (XML), N1 1 for the template in use, T1 when it was saved.
    /// </summary>
    public class Queueprintconfig
    {
        public string ID { get; set; }
        public string C1 { get; set; }
        public string Content { get; set; }
        public int N1 { get; set; }
        public DateTime T1 { get; set; }
    }
}
