using System.Collections.Generic;

namespace RendaDex.Media.Model.DB.WM.Player.avc.UserCard
{
    /// <summary>
    /// A staff card (table wmusercard): its number and the doctor (staff member) it belongs to.
    /// </summary>
    public class UserCard
    {
        public string id { get; set; }
        public string cardNo { get; set; }
        public string doctorId { get; set; }
        public string doctorCode { get; set; }
        public string doctorName { get; set; }
        public string deptName { get; set; }
        public string wardName { get; set; }
        public string remark { get; set; }
    }

    public class interfaceUserCards
    {
        public List<UserCard> userCards { get; set; }
    }
}
