using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Areas (cities) for the weather (table area): a tree by ParentId; ShouldCollect marks the
    /// areas whose weather is collected.
    /// </summary>
    public class AreaDAO : BaseDAO, IAreaDAO
    {
        private static readonly string[] Columns = { "Id", "ParentId", "Name", "DisplayName", "Url", "Level", "CityX", "CityY", "ShouldCollect" };

        /// <summary>
        /// Inserts the area and, below it, its children (an area without id gets a new one).
        /// </summary>
        public void Build(AreaModel model, DbConnection con)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(con, "area", model, Columns);
            foreach (AreaModel child in model.Children)
            {
                child.ParentId = model.Id;
                Build(child, con);
            }
        }

        public int Count(DbConnection con)
        {
            return Count(con, "select count(1) from `area`");
        }

        public void Clear(DbConnection con)
        {
            Execute(con, "delete from `area`");
        }

        public List<AreaModel> FindById(List<string> ids, DbConnection con)
        {
            var parms = new List<DbParameter>();
            return Query<AreaModel>(con, "select * from `area` where `Id` in (" + InList(ids, parms) + ") order by `Level`, `Name`", parms.ToArray());
        }

        public List<AreaModel> FindByShouldCollect(bool shouldCollect, DbConnection con)
        {
            return Query<AreaModel>(con, "select * from `area` where `ShouldCollect` = @value order by `Level`, `Name`", P("@value", shouldCollect));
        }

        /// <summary>
        /// True when an area of the ids was found.
        /// </summary>
        public bool SetCollect(List<string> ids, bool value, DbConnection con)
        {
            var parms = new List<DbParameter> { P("@value", value) };
            return Execute(con, "update `area` set `ShouldCollect` = @value where `Id` in (" + InList(ids, parms) + ")", parms.ToArray()) > 0;
        }

        /// <summary>
        /// The collected areas become exactly those of collectedIds.
        /// </summary>
        public void SaveCollect(List<string> collectedIds, DbConnection con)
        {
            var parms = new List<DbParameter>();
            Execute(con, "update `area` set `ShouldCollect` = ifnull(`Id` in (" + InList(collectedIds, parms) + "), 0)", parms.ToArray());
        }

        public List<AreaModel> BuildTree(DbConnection con)
        {
            return Tree(Query<AreaModel>(con, "select * from `area` order by `Level`, `Name`"));
        }

        /// <summary>
        /// The collected areas under their ancestors.
        /// </summary>
        public List<AreaModel> BuildCollectTree(DbConnection con)
        {
            List<AreaModel> all = Query<AreaModel>(con, "select * from `area` order by `Level`, `Name`");
            Dictionary<string, AreaModel> byId = all.ToDictionary(a => a.Id);
            HashSet<string> keep = new HashSet<string>();
            foreach (AreaModel area in all.Where(a => a.ShouldCollect))
            {
                for (AreaModel a = area; a != null && keep.Add(a.Id); a = byId.ContainsKey(a.ParentId ?? "") ? byId[a.ParentId] : null) { }
            }
            return Tree(all.Where(a => keep.Contains(a.Id)).ToList());
        }

        /// <summary>
        /// The areas as a tree: those whose parent is not among them are the roots.
        /// </summary>
        private static List<AreaModel> Tree(List<AreaModel> areas)
        {
            Dictionary<string, AreaModel> byId = areas.ToDictionary(a => a.Id);
            List<AreaModel> roots = new List<AreaModel>();
            foreach (AreaModel area in areas)
            {
                AreaModel parent;
                if (byId.TryGetValue(area.ParentId ?? "", out parent)) parent.Children.Add(area);
                else roots.Add(area);
            }
            return roots;
        }
    }
}
