/*
 * Serves on-demand film data for a device: film details, a paged film list, the category list, and
 * play-count and access-time submissions. Each call runs through a DAO on an open connection that
 * is disposed afterwards. The constructor looks up both DAOs by name. GetFilmInfo also reads the
 * server record fetched with the key "2" and puts its protocol, IP and port in front of each
 * resource path.
 */
using System;

using System.Data;
using System.Data.Common;

using RendaDex.Media.IDAO;

using RendaDex.Media.DBDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.Service
{
    public class WmPlayerVodService : BaseService
    {
        private IWmPlayerVodDAO WmPlayerVodDAO;
        private IWmServerDAO WmServerDAO;

        public WmPlayerVodService()
            : base()
        {
            // Both DAOs are looked up by name, and a registered object of the wrong type makes the
            // cast throw during construction.
            WmPlayerVodDAO = (IWmPlayerVodDAO)GetDAO("WmPlayerVodDAO");
            WmServerDAO = (IWmServerDAO)GetDAO("WmServerDAO");
        }

        public Film GetFilmInfo(string FilmId,string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    Film film = WmPlayerVodDAO.GetFilmInfo(FilmId, DeviceId, conn);
                    
                    // Uses the same open connection as the film query.
                    WmServerModel serverInfo = WmServerDAO.GetWmServerInfo("2", conn);
                    // 上面Dao已经取出Ip和端口号，这里需要将中的服务器Ip和端口号拼接在回放地址前
                    if (film.ResourcePaths != null && film.ResourcePaths.Count > 0)
                    {
                        for (int i = 0; i < film.ResourcePaths.Count; i++)
                        {
                            film.ResourcePaths[i] = serverInfo.Protocol + "://" + serverInfo.Ip + ":" + serverInfo.Port.ToString() + film.ResourcePaths[i];
                        }
                    }
                    return film;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// curPage and pageSize arrive as strings, and Adress and WebPort are passed on with them.
        /// The DAO does all the paging.
        /// </summary>
        public InterfaceFilms GetFilmList(string VodCateId,string DeviceId, string curPage, string pageSize,string Adress,int WebPort)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return WmPlayerVodDAO.GetFilmList(VodCateId,DeviceId, curPage, pageSize, Adress,WebPort, conn);


            }
        }


        public InterfaceVodCates GetVodCateList(string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Only the device ID is needed, and the DAO result is returned as it is.
                return WmPlayerVodDAO.GetVodCateList(DeviceId, conn);
            }
        }

        /// <summary>
        /// <para>用户提交回放播放次数统计</para>
        /// </summary>
        public bool SubmitPlayCount(string FilmId, string VideoId, string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Returns whatever success flag the DAO reports for recording the play.
                return WmPlayerVodDAO.SubmitPlayCount(FilmId, VideoId, DeviceId, conn);
            }
        }


        /// <summary>
        /// <para>用户提交回放播放时长统计</para>
        /// </summary>
        public bool SubmitAccessTime(string FilmId,string VideoId,string DeviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Takes the same three IDs as SubmitPlayCount and returns the DAO's flag
                // unchanged.
                return WmPlayerVodDAO.SubmitAccessTime(FilmId, VideoId, DeviceId, conn);
            }
        }


    }
}
