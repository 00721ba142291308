/*
 * Declares reading user cards and doctors by a name string, and adding or updating a card for a
 * user id with a bool result.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player.avc.UserCard;

namespace RendaDex.Media.IDAO
{
    public interface IUserCardDAO
    {
        List<UserCard> GetAllUserCard(string name, DbConnection conn);
        bool AddUserCard(UserCard card, string userId, DbConnection conn);
        bool UpdateUserCard(UserCard card, string userId, DbConnection conn);
        List<WmDoctorInfoModel> GetAllDoctor(string name, DbConnection conn);
    }
}
