/*
 * Reads and writes staff cards, each tied to a doctor row, and lists doctors to choose from. Both
 * lists take an optional search text matched as a substring, and join ward and department names in
 * by code. The writes stamp the acting user and the database's now().
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player.avc.UserCard;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Staff cards (table wmusercard), each naming a doctor of wmdoctorinfo.
    /// </summary>
    public class UserCardDAO : BaseDAO, IUserCardDAO
    {
        /// <summary>
        /// The cards whose number or doctor's name holds name (all when it is empty).
        /// </summary>
        public List<UserCard> GetAllUserCard(string name, DbConnection conn)
        {
            // A null or empty name makes the first two tests true, so every card comes back; with
            // "12" a card numbered A120 or a doctor whose name holds 12 would match. Left joins
            // keep a card whose doctor, department or ward row is missing, with those names null.
            return Query<UserCard>(conn, "select c.`Id` as id, c.`cardNo`, c.`doctorId`, c.`remark`, d.`DoctorCode` as doctorCode, d.`DoctorName` as doctorName, p.`DeptName` as deptName, w.`WardName` as wardName "
                + "from `wmusercard` c left join `wmdoctorinfo` d on d.`Id` = c.`doctorId` left join `wmdept` p on p.`DeptCode` = d.`DeptCode` left join `wmward` w on w.`WardCode` = d.`WardCode` "
                + "where @name is null or @name = '' or c.`cardNo` like concat('%', @name, '%') or d.`DoctorName` like concat('%', @name, '%') order by c.`cardNo`", P("@name", name));
        }

        public bool AddUserCard(UserCard card, string userId, DbConnection conn)
        {
            // The new id is written back onto card, so the caller holds it after the insert; true
            // means a row went in.
            card.id = NewID();
            return Execute(conn, "insert into `wmusercard` (`Id`, `cardNo`, `doctorId`, `remark`, `CreateId`, `CreateTime`) values (@id, @cardNo, @doctorId, @remark, @user, now())",
                P("@id", card.id), P("@cardNo", card.cardNo), P("@doctorId", card.doctorId), P("@remark", card.remark), P("@user", userId)) > 0;
        }

        public bool UpdateUserCard(UserCard card, string userId, DbConnection conn)
        {
            return Execute(conn, "update `wmusercard` set `cardNo` = @cardNo, `doctorId` = @doctorId, `remark` = @remark, `ModifyId` = @user, `ModifyTime` = now() where `Id` = @id",
                P("@id", card.id), P("@cardNo", card.cardNo), P("@doctorId", card.doctorId), P("@remark", card.remark), P("@user", userId)) > 0;
        }

        public List<WmDoctorInfoModel> GetAllDoctor(string name, DbConnection conn)
        {
            // Matches the search text against the doctor's name or code, and orders by name.
            return Query<WmDoctorInfoModel>(conn, "select d.*, w.`WardName`, p.`DeptName` from `wmdoctorinfo` d left join `wmward` w on w.`WardCode` = d.`WardCode` left join `wmdept` p on p.`DeptCode` = d.`DeptCode` "
                + "where @name is null or @name = '' or d.`DoctorName` like concat('%', @name, '%') or d.`DoctorCode` like concat('%', @name, '%') order by d.`DoctorName`", P("@name", name));
        }
    }
}
