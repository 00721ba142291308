/*
 * Manages queue windows through the engine: paged listing, lookup by ID or device, conflict checks
 * for window number and attached devices, saving with service-type and user assignments, deletion
 * and login. Each method opens its own engine from the base service and disposes it before
 * returning. Save keeps the two link tables in step with the window by rebuilding them from the
 * given ID lists. DeleteByWinIDs clears both link tables along with each window. Save itself does
 * no uniqueness checks, so conflicts are caught only through CheckExists.
 */
using System.Collections.Generic;
using System.Data.Common;
using Dal = RendaDex.Media.DBDAO;
using IDal = RendaDex.Media.IDAO;
using Model = RendaDex.Media.Model.DB;
using EngineHelper = Queue.Helper;
using Engine = Queue.Engine.API;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 窗口服务
    /// </summary>
    public class QueueWinService : BaseService
    {
        /// <summary>
        /// 根据条件获取分页数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="winName"></param>
        /// <param name="winNumber"></param>
        /// <returns></returns>
        public EngineHelper.SearchModel<EngineHelper.queuewin> FindPage(int pageIndex, int pageSize, string winName, string winNumber)
        {
            using (var engine = QueueEngine)
            {
                var data = new EngineHelper.Search_queuewin();
                // Results are ordered by WinNumber, named to the engine as a column string.
                data.Info = new EngineHelper.SearchPageInfo(pageIndex, pageSize) { OrderBy = "WinNumber" };
                // Empty filters are passed as null rather than as empty strings.
                data.WinName = string.IsNullOrEmpty(winName) ? null : winName;
                data.WinNumber = string.IsNullOrEmpty(winNumber) ? null : winNumber;
                return engine.Searchqueuewin(data);
            }
        }

        public List<EngineHelper.queuewin> GetWinByDeviceId(string deviceId)
        {
            using (var engine = QueueEngine)
            {
                return engine.QueueWinService_TryGetWinByDeviceId(deviceId);
            }
        }

        /// <summary>
        /// 根据窗口id获取窗口信息
        /// </summary>
        /// <param name="winID"></param>
        /// <returns></returns>
        public EngineHelper.queuewin GetByWinID(string winID)
        {
            using (var engine = QueueEngine)
            {
                return engine.TryGetqueuewinByWinID(winID);
            }
        }

        /// <summary>
        /// 判断窗口号/呼叫器/窗口屏/评价器是否被占用
        /// </summary>
        /// <param name="win"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CheckExists(EngineHelper.queuewin win, out string msg)
        {
            // msg is empty whenever the method returns false, and otherwise holds the user-facing
            // message for the first conflict found.
            msg = string.Empty;

            using (var engine = QueueEngine)
            {
                // An empty WinID means a new window, so any existing match is a conflict; the else
                // branch handles an edit and ignores matches that are the window itself.
                if (string.IsNullOrEmpty(win.WinID)) //新增窗口
                {
                    //指定窗口号是否已经存在
                    var item = engine.TryGetqueuewinByWinNumber(win.WinNumber);
                    if (item != null)
                    {
                        msg = string.Format("窗口号“{0}”已经被其它窗口占用", win.WinNumber);
                        return true;
                    }

                    //指定呼叫器地址是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.CallID))
                    {
                        // Device IDs are checked only when non-blank, so any number of windows may
                        // leave a device unset.
                        var exsitWinList = engine.GetqueuewinsByCallID(win.CallID);
                        if (exsitWinList.Count > 0)
                        {
                            // Only the first occupying window is named in the message, even when
                            // several share the device.
                            item = exsitWinList[0];
                            msg = string.Format("呼叫器地址已经被窗口号为“{0}”的窗口占用", item.WinNumber);
                            return true;
                        }
                    }

                    //指定窗口屏是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.LEDID))
                    {
                        var exsitWinList = engine.GetqueuewinsByLEDID(win.LEDID);
                        if (exsitWinList.Count > 0)
                        {
                            item = exsitWinList[0];
                            msg = string.Format("窗口屏已经被窗口号为“{0}”的窗口占用", item.WinNumber);
                            return true;
                        }
                    }

                    //指定评价器地址是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.EvaluatingID))
                    {
                        var exsitWinList = engine.GetqueuewinsByEvaluatingID(win.EvaluatingID);
                        if (exsitWinList.Count > 0)
                        {
                            item = exsitWinList[0];
                            msg = string.Format("评价器已经被窗口号为“{0}”的窗口占用", item.WinNumber);
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    //指定窗口号是否已经存在
                    var item = engine.TryGetqueuewinByWinNumber(win.WinNumber);
                    // A number counts as taken only when the found row has a different WinID; for
                    // example, window W1 saved again with its unchanged number "03" finds W1
                    // itself and passes.
                    if (item != null && win.WinID != item.WinID)
                    {
                        msg = string.Format("窗口号“{0}”已经被其它窗口占用", win.WinNumber);
                        return true;
                    }

                    //指定呼叫器地址是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.CallID))
                    {
                        var exsitWinList = engine.GetqueuewinsByCallID(win.CallID);
                        // Every window using the call device is scanned, and the first one other
                        // than this window is reported; this window appearing in the list is not a
                        // conflict.
                        foreach (var item1 in exsitWinList)
                        {
                            if (item1.WinID != win.WinID)
                            {
                                msg = string.Format("呼叫器地址已经被窗口号为“{0}”的窗口占用", item1.WinNumber);
                                return true;
                            }
                        }
                    }

                    //指定窗口屏是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.LEDID))
                    {
                        var exsitWinList = engine.GetqueuewinsByLEDID(win.LEDID);
                        foreach (var item1 in exsitWinList)
                        {
                            if (item1.WinID != win.WinID)
                            {
                                msg = string.Format("窗口屏已经被窗口号为“{0}”的窗口占用", item1.WinNumber);
                                return true;
                            }
                        }
                    }

                    //指定评价器地址是否已经被占用
                    if (!string.IsNullOrWhiteSpace(win.EvaluatingID))
                    {
                        var exsitWinList = engine.GetqueuewinsByEvaluatingID(win.EvaluatingID);
                        foreach (var item1 in exsitWinList)
                        {
                            if (item1.WinID != win.WinID)
                            {
                                msg = string.Format("评价器已经被窗口号为“{0}”的窗口占用", item1.WinNumber);
                                return true;
                            }
                        }
                    }
                    // No conflict was found, so msg stays empty.
                    return false;
                }
            }
        }

        /// <summary>
        /// 判断窗口号是否重复
        /// </summary>
        /// <param name="winNumber"></param>
        /// <returns></returns>
        public bool ExistWinNumber(string winNumber)
        {
            using (var engine = QueueEngine)
            {
                // True when any window has this number, without excluding the window being edited
                // as CheckExists does.
                var data = engine.TryGetqueuewinByWinNumber(winNumber);
                if (data != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 保存窗口信息
        /// </summary>
        /// <param name="win"></param>
        /// <param name="servreTypeIDs"></param>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public bool Save(EngineHelper.queuewin win, List<string> servreTypeIDs, List<string> userIDs)
        {
            using (var engine = QueueEngine)
            {
                // The new WinID is assigned before the link rows below are built, since they take
                // their WinID from win.
                if (string.IsNullOrEmpty(win.WinID))
                {
                    //添加
                    win.WinID = EngineHelper.IDHelper.NewID().ToString();
                    engine.Insertqueuewin(win);
                }
                else
                {
                    //修改
                    engine.SavequeuewinByWinID(win);

                    // On edit, all existing service-type and user links of the window are deleted
                    // and then re-created from the lists, so the lists must hold the full desired
                    // set; an empty list removes every link of that kind.
                    engine.Deletequeuewin2servertypesByWinID(win.WinID);
                    engine.Deletequeuewin2usersByWinID(win.WinID);
                }

                // Each entry, including a repeated one, causes one insert call, and a null list
                // throws.
                foreach (string typeID in servreTypeIDs)
                {
                    var item = new EngineHelper.queuewin2servertype
                    {
                        WinID = win.WinID,
                        TypeID = typeID
                    };
                    engine.Insertqueuewin2servertype(item);
                }

                foreach (string userid in userIDs)
                {
                    var item = new EngineHelper.queuewin2user
                    {
                        WinID = win.WinID,
                        UserID = userid
                    };
                    engine.Insertqueuewin2user(item);
                }

                return true;
            }
        }

        /// <summary>
        /// 根据窗口id删除该窗口
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteByWinID(string id)
        {
            using (var engine = QueueEngine)
            {
                // True only when the engine reports at least one deleted window row.
                return engine.DeletequeuewinByWinID(id) > 0;
            }
        }

        /// <summary>
        /// 根据窗口id集合删除该窗口
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        public bool DeleteByWinIDs(List<string> idList)
        {
            using (var engine = QueueEngine)
            {
                // For each ID the window row and then both link tables are cleared; the method
                // returns true however many rows existed.
                for (int i = 0; i < idList.Count; i++)
                {
                    engine.DeletequeuewinByWinID(idList[i]);
                    engine.Deletequeuewin2servertypesByWinID(idList[i]);
                    engine.Deletequeuewin2usersByWinID(idList[i]);
                }
                return true;
            }
        }

        /// <summary>
        /// 获取等待窗口
        /// </summary>
        /// <param name="servreTypeID"></param>
        /// <returns></returns>
        public List<string> GetWaitWinNumberByTypeID(string servreTypeID)
        {
            using (var engine = QueueEngine)
            {
                return engine.QueueWinService_GetWaitWinNumberByTypeID(servreTypeID);
            }
        }

        /// <summary>
        /// 登录窗口
        /// </summary>
        /// <param name="winNumber"></param>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Login(string winNumber, string account, string password)
        {
            using (var engine = QueueEngine)
            {
                var win = engine.TryGetqueuewinByWinNumber(winNumber);
                // An unknown window number fails the login without checking the account.
                if (win == null)
                {
                    return false;
                }
                // The engine checks the account and password together with the window's WinID, not
                // its number.
                return engine.QueueUserService_CheckUserLogin(win.WinID, account, password);
            }
        }

        /// <summary>
        /// 获取窗口服务类型
        /// </summary>
        /// <returns></returns>
        public List<EngineHelper.queuewin2servertype> GetQueueWin2ServerTypes()
        {
            using (var engine = QueueEngine)
            {
                // Returns every window-to-service-type link with no filter.
                return engine.Getqueuewin2servertypes();
            }
        }

        /// <summary>
        /// 获取窗口工作人员
        /// </summary>
        /// <returns></returns>
        public List<EngineHelper.queuewin2user> GetQueueWin2Users()
        {
            using (var engine = QueueEngine)
            {
                // Returns every window-to-user link with no filter.
                return engine.Getqueuewin2users();
            }
        }

    }
}
