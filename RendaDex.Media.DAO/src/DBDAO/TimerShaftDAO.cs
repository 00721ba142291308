/*
 * Links users to time slots in a set order and reads the links back, either alone or with names
 * and recipe state for a grid. The insert and the full edit stamp times from the application
 * clock, while ModifyOrderById uses the database's now().
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Users linked to time slots (table timeslotuser), in their order.
    /// </summary>
    public class TimerShaftDAO : BaseDAO, ITimerShaftDAO
    {
        public void AssociatedUsers(TimeSlotUserModel tsu, DbConnection conn)
        {
            tsu.CreateTime = tsu.ModifyTime = DateTime.Now;
            // Id is not generated here, so the caller must set it. Order is quoted because ORDER
            // is an SQL keyword.
            Insert(conn, "timeslotuser", tsu, "Id", "UserId", "ManagerUserId", "TimeSlotId", "Order", "CreateTime", "ModifyTime");
        }

        public void DeleteAssociatedUsersById(string id, DbConnection conn)
        {
            Execute(conn, "delete from `timeslotuser` where `Id` = @id", P("@id", id));
        }

        public List<TimeSlotUserModel> FindAssociatedUsersByTimeSlotId(string timeSlotId, DbConnection conn)
        {
            return Query<TimeSlotUserModel>(conn, "select * from `timeslotuser` where `TimeSlotId` = @id order by `Order`", P("@id", timeSlotId));
        }

        public TimeSlotUserModel FindTimeSlotModelByUserId(string userId, string timeSlotId, DbConnection conn)
        {
            return QueryOne<TimeSlotUserModel>(conn, "select * from `timeslotuser` where `UserId` = @userId and `TimeSlotId` = @id", P("@userId", userId), P("@id", timeSlotId));
        }

        /// <summary>
        /// The users of the time part with their names, the part's and program's names and the
        /// state of their resource recipe for it.
        /// </summary>
        public List<TimeSlotUserGridModel> FindUsersByTimePartId(string timePartId, DbConnection conn)
        {
            // Every join is a left join, so a link still appears when its user, slot, line,
            // program line or recipe is missing, with those fields null. The chain runs from the
            // slot to timeline by LineId and on to programline by PlineId; a user with several
            // recipes for the slot gives one row per recipe.
            return Query<TimeSlotUserGridModel>(conn, "select u.*, us.`Name` as `UserName`, t.`Name` as `TimePartName`, pl.`ProgramName`, r.`State` from `timeslotuser` u " +
                "left join `user` us on us.`Id` = u.`UserId` left join `timepart` t on t.`ID` = u.`TimeSlotId` left join `timeline` l on l.`ID` = t.`LineId` " +
                "left join `programline` pl on pl.`ID` = l.`PlineId` left join `resourcerecipe` r on r.`CreateUserId` = u.`UserId` and r.`TimePartId` = u.`TimeSlotId` " +
                "where u.`TimeSlotId` = @id order by u.`Order`", P("@id", timePartId));
        }

        public void ModifyAssociatedUsersById(TimeSlotUserModel tsu, DbConnection conn)
        {
            tsu.ModifyTime = DateTime.Now;
            // ManagerUserId, TimeSlotId and CreateTime are not in the list, so they keep their
            // stored values.
            Update(conn, "timeslotuser", tsu, "Id", "UserId", "Order", "ModifyTime");
        }

        /// <summary>
        /// dic: "id" of the link and its new "order".
        /// </summary>
        public void ModifyOrderById(Dictionary<string, string> dic, DbConnection conn)
        {
            // A missing "order" or "id" key throws KeyNotFoundException before anything runs; the
            // order is passed on as the string given.
            Execute(conn, "update `timeslotuser` set `Order` = @order, `ModifyTime` = now() where `Id` = @id", P("@order", dic["order"]), P("@id", dic["id"]));
        }
    }
}
