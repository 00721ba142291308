/*
 * Declares list, add, modify and bulk delete for hospital info rich text. GetAll filters by name,
 * and the writes report their outcome as a bool.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IHospitalInfoRichTextDAO
    {
        List<HospitalInfoRichTextModel> GetAll(string name, DbConnection conn);
        bool Add(HospitalInfoRichTextModel model, DbConnection conn);
        bool Modify(HospitalInfoRichTextModel model, DbConnection conn);
        bool Delete(List<string> ids, DbConnection conn);
    }
}
