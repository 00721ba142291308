using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// A member of staff as the evaluation pads and the queue sync know them (the queue engine's
    /// queueuser): Code is the account.
    /// </summary>
    [Serializable]
    public class StaffModel
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string GroupId { get; set; }
        public string Job { get; set; }
        public string Photo { get; set; }
        public string Sex { get; set; }
        public int Star { get; set; }
    }
}
