/*
 * A thin service over the hospital-information rich-text DAO. Each call opens its own connection
 * with GetConnection, passes it to one DAO method and disposes it when that method returns, so no
 * connection is held between calls. The DAO is looked up by name once, in the constructor.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Rich-text hospital information pages.
    /// </summary>
    public class HospitalInfoRichTextService : BaseService
    {
        private IHospitalInfoRichTextDAO DAO;

        public HospitalInfoRichTextService()
        {
            // The explicit cast throws if the object registered under that name doesn't implement
            // IHospitalInfoRichTextDAO, so a mismatch fails when the service is constructed.
            DAO = (IHospitalInfoRichTextDAO)GetDAO("HospitalInfoRichTextDAO");
        }

        /// <summary>
        /// The pages whose name holds name (all when it is empty).
        /// </summary>
        public List<HospitalInfoRichTextModel> GetAllHospitalInfoRichText(string name)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.GetAll(name, conn);
            }
        }

        public bool AddHospitalInfoRichText(HospitalInfoRichTextModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.Add(model, conn);
            }
        }

        public bool ModifyHospitalInfoRichText(HospitalInfoRichTextModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.Modify(model, conn);
            }
        }

        public bool DeleteHospitalInfoRichText(string id)
        {
            // A single delete goes through the list form; e.g. id "7" becomes the list ["7"].
            return DeleteHospitalInfoRichTextlst(new List<string> { id });
        }

        public bool DeleteHospitalInfoRichTextlst(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                return DAO.Delete(ids, conn);
            }
        }
    }
}
