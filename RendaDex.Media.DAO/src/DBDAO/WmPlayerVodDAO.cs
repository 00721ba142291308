/*
 * Serves video on demand to a terminal: the categories of the group chosen for it, a page of one
 * category's films, one film with its videos, and play statistics. Films are read through one
 * shared select that shows only enabled films with CheckState '2'. List icons become web addresses
 * through Url, and paging numbers go through Number.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Video on demand for a terminal: the categories of its ward's group (else the default group),
    /// their reviewed films (wmfilm, CheckState 2) with icons and videos (wmfilmvideoref, files of wmresource), play counts.
    /// </summary>
    public class WmPlayerVodDAO : WmPlayerDAO, IWmPlayerVodDAO
    {
        /// <summary>
        /// A null Enable counts as enabled, and a null PlayCount reads as '0'.
        /// </summary>
        private const string Select = "select f.`Id` as FilmId, f.`VodCateId`, f.`FilmName`, i.`Path` as Icon, c.`Name` as VodCateName, f.`Star`, f.`Director`, f.`Year`, f.`Introduction`, ifnull(f.`PlayCount`, '0') as PlayCount "
            + "from `wmfilm` f left join `wmvodcate` c on c.`Id` = f.`VodCateId` left join `wmresource` i on i.`RescourceId` = f.`IconRescourceId` where ifnull(f.`Enable`, '1') <> '0' and f.`CheckState` = '2'";

        public Film GetFilmInfo(string FilmId, string DeviceId, DbConnection conn)
        {
            Film film = QueryOne<Film>(conn, Select + " and f.`Id` = @id", P("@id", FilmId));
            // An unknown, disabled or unreviewed film returns null before its videos are read.
            if (film == null) return null;
            // Videos follow OrderNo numerically; a video ref whose file row is missing drops out
            // through the inner join.
            List<WmResourceModel> videos = Query<WmResourceModel>(conn, "select r.`RescourceId`, r.`Path`, r.`Duration` from `wmfilmvideoref` v join `wmresource` r on r.`RescourceId` = v.`FilmResourceId` where v.`FilmId` = @id order by v.`OrderNo` + 0", P("@id", FilmId));
            // VideoIds and ResourcePaths are built from the same list, so position i of each names
            // the same video.
            film.VideoIds = videos.Select(v => v.RescourceId).ToList();
            film.ResourcePaths = videos.Select(v => v.Path).ToList();
            // Duration is the sum over the film's videos: videos of 120 and 95 give 215.
            film.Duration = (long)videos.Sum(v => v.Duration);
            return film;
        }

        public InterfaceFilms GetFilmList(string VodCateId, string DeviceId, string curPage, string pageSize, string Adress, int WebPort, DbConnection conn)
        {
            int page = Number(curPage, 1), size = Number(pageSize, 10);
            InterfaceFilms result = new InterfaceFilms { CurPage = page, PageSize = size };
            // Counts with the same filters as the select, whose joins are all left joins, so Total
            // matches the rows paged through.
            result.Total = Count(conn, "select count(1) from `wmfilm` f where ifnull(f.`Enable`, '1') <> '0' and f.`CheckState` = '2' and f.`VodCateId` = @cate", P("@cate", VodCateId));
            // Page 2 of size 10 skips (2 - 1) * 10 = 10 films. OrderNo + 0 sorts numerically, and
            // the film name breaks ties.
            result.FilmList = Query<Film>(conn, Select + " and f.`VodCateId` = @cate order by f.`OrderNo` + 0, f.`FilmName` limit @start, @limit", P("@cate", VodCateId), P("@start", (page - 1) * size), P("@limit", size));
            result.FilmList.ForEach(f => f.Icon = Url(Adress, WebPort, f.Icon));
            return result;
        }

        public InterfaceVodCates GetVodCateList(string DeviceId, DbConnection conn)
        {
            // The terminal's ward group is preferred over the default group; only enabled
            // categories are listed, in the group's order.
            return new InterfaceVodCates
            {
                VodCateList = Query<VodCate>(conn, "select c.`Id` as VodCateId, c.`Name` as VodCateName from `wmvodcate` c join `wmvodgroupref` r on r.`VodCateId` = c.`Id` where ifnull(c.`Enable`, '1') <> '0' and r.`GroupId` = "
                    + "(select g.`Id` from `wmvodgroup` g where g.`WardCode` in " + DeviceWards + " or g.`IsDefault` = '1' order by g.`WardCode` in " + DeviceWards + " desc limit 1) order by r.`OrderNo`", P("@device", DeviceId))
            };
        }

        public bool SubmitPlayCount(string FilmId, string VideoId, string DeviceId, DbConnection conn)
        {
            // A null PlayCount starts from 0; returns true when Execute reports more than zero
            // rows.
            return Execute(conn, "update `wmfilm` set `PlayCount` = ifnull(`PlayCount`, 0) + 1, `PlayTime` = now() where `Id` = @id", P("@id", FilmId)) > 0;
        }

        public bool SubmitAccessTime(string FilmId, string VideoId, string DeviceId, DbConnection conn)
        {
            // Stamps the access time of the file named by VideoId.
            return Execute(conn, "update `wmresource` set `AccessTime` = now() where `RescourceId` = @id", P("@id", VideoId)) > 0;
        }
    }

    /// <summary>
    /// A media server of the given type (wmchannelserver), the enabled first.
    /// </summary>
    public class WmServerDAO : BaseDAO, IWmServerDAO
    {
        /// <summary>
        /// Returns an enabled server of the type first, with the lowest numeric OrderNo among them.
        /// A disabled one is returned only when none is enabled, and nothing when the type has no
        /// server.
        /// </summary>
        public WmServerModel GetWmServerInfo(string type, DbConnection conn)
        {
            return QueryOne<WmServerModel>(conn, "select `Id`, `Name`, `Ip`, `Port` + 0 as Port, `Protocol`, `PublishPath` from `wmchannelserver` where `Type` = @type order by `Enable` = '1' desc, `OrderNo` + 0 limit 1", P("@type", type));
        }
    }
}
