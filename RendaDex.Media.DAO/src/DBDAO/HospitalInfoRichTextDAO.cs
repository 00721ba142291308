/*
 * Lists, adds, changes and deletes rich-text hospital information pages, stamping the creation and
 * change times in code with DateTime.Now rather than in SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Rich-text hospital information pages (table wmhospitalinforichtext).
    /// </summary>
    public class HospitalInfoRichTextDAO : BaseDAO, IHospitalInfoRichTextDAO
    {
        public List<HospitalInfoRichTextModel> GetAll(string name, DbConnection conn)
        {
            // A null or empty name matches every row; otherwise any Name containing it matches.
            // OrderNo + 0 sorts as a number, so "10" comes after "9", and CreateTime breaks ties.
            return Query<HospitalInfoRichTextModel>(conn, "select * from `wmhospitalinforichtext` where @name is null or @name = '' or `Name` like concat('%', @name, '%') order by `OrderNo` + 0, `CreateTime`", P("@name", name));
        }

        public bool Add(HospitalInfoRichTextModel model, DbConnection conn)
        {
            // Any Id already on the model is replaced, and both times get the same moment.
            model.Id = NewID();
            model.CreateTime = model.ModifyTime = DateTime.Now;
            return Insert(conn, "wmhospitalinforichtext", model, "Id", "Name", "Content", "CategoryId", "OrderNo", "Enable", "CreateTime", "ModifyTime") > 0;
        }

        public bool Modify(HospitalInfoRichTextModel model, DbConnection conn)
        {
            model.ModifyTime = DateTime.Now;
            // CreateTime is not among the columns, so only ModifyTime moves.
            return Update(conn, "wmhospitalinforichtext", model, "Id", "Name", "Content", "CategoryId", "OrderNo", "Enable", "ModifyTime") > 0;
        }

        public bool Delete(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // True when at least one row was deleted.
            return Execute(conn, "delete from `wmhospitalinforichtext` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray()) > 0;
        }
    }
}
