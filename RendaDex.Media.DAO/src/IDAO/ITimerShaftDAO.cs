/*
 * Declares the data access for users linked to time slots: linking a user, changing or deleting a
 * link by id, finding links by time slot or by user and slot, and reading grid rows by time part.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.IDAO
{
    public interface ITimerShaftDAO
    {
        void AssociatedUsers(TimeSlotUserModel tsu, DbConnection conn);
        void DeleteAssociatedUsersById(string id, DbConnection conn);
        List<TimeSlotUserModel> FindAssociatedUsersByTimeSlotId(string timeSlotId, DbConnection conn);
        TimeSlotUserModel FindTimeSlotModelByUserId(string userId, string timeSlotId, DbConnection conn);
        List<TimeSlotUserGridModel> FindUsersByTimePartId(string timePartId, DbConnection conn);
        void ModifyAssociatedUsersById(TimeSlotUserModel tsu, DbConnection conn);
        /// <summary>
        /// Takes a dictionary of string pairs, so several orders can be changed in one call.
        /// </summary>
        void ModifyOrderById(Dictionary<string, string> dic, DbConnection conn);
    }
}
