/*
 * Serves staff cards and doctor lookups. Every method opens a connection, hands it to one
 * IUserCardDAO call and disposes it afterwards. Adding and updating pass only the acting user's
 * Account to the DAO, not the whole user.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player.avc.UserCard;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Staff cards and the doctors they may name.
    /// </summary>
    public class UserCardService : BaseService
    {
        private IUserCardDAO DAO;

        public UserCardService()
        {
            // Resolved once per service instance by the registered name UserCardDAO.
            DAO = (IUserCardDAO)GetDAO("UserCardDAO");
        }

        public List<UserCard> GetAllUserCard(string name)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetAllUserCard(name, conn);
            }
        }

        public bool AddUserCard(UserCard card, UserModel user)
        {
            using (DbConnection conn = GetConnection())
            {
                // user must not be null, since its Account is read before the DAO is called; the
                // same holds in UpdateUserCard.
                return DAO.AddUserCard(card, user.Account, conn);
            }
        }

        public bool UpdateUserCard(UserCard card, UserModel user)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.UpdateUserCard(card, user.Account, conn);
            }
        }

        public List<WmDoctorInfoModel> GetALLDoctor(string name)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetAllDoctor(name, conn);
            }
        }
    }
}
