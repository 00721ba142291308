using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A business type as the evaluation statistics and the queue sync know it (the queue engine's
    /// queueservertype).
    /// </summary>
    [Serializable]
    public class BusinessTypeModel
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
