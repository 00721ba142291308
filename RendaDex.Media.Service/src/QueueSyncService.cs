/*
 * Reconciles the queue engine's service types and users with caller-supplied lists of business
 * types and staff, treating those lists as the source of truth. Both methods open one engine from
 * the base service and handle service types first and staff second. In each half they first clear
 * C1 on engine rows whose code is no longer in the list, then walk the list. Sync keeps existing
 * rows and only relinks them or inserts missing ones, while ForceSync deletes and re-creates a row
 * for every list entry. Both return true on completion, and failures surface as exceptions from
 * the engine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.Common;
using Dal = RendaDex.Media.DBDAO;
using IDal = RendaDex.Media.IDAO;
using EngineHelper = Queue.Helper;
using Engine = Queue.Engine.API;

namespace RendaDex.Media.Service
{
    using Model = RendaDex.Media.Model.DB;

    public class QueueSyncService : BaseService
    {
        /// <summary>
        /// 同步业务类型和工作人员
        /// </summary>
        /// <param name="bList"></param>
        /// <param name="sList"></param>
        /// <returns></returns>
        public bool Sync(List<Model.BusinessTypeModel> bList, List<RendaDex.Media.Model.DB.StaffModel> sList)
        {
            // The engine is disposed when the using block ends, so every engine call below has to
            // happen inside it.
            using (var engine = QueueEngine)
            {
                //*****************************************************
                // 业务类型 同步
                //*****************************************************
                //取所有目标类型
                var stList = engine.Getqueueservertypes().Where(s => !string.IsNullOrEmpty(s.C1)).ToList();
                //先以目标数据为基准
                foreach (var st in stList)
                {
                    // Codes are compared with string.Equals, which is ordinal and case-sensitive,
                    // and a list entry with a null Code throws here.
                    var ftItem = bList.FirstOrDefault(b => b.Code.Equals(st.C1));
                    if (ftItem == null) //目标已经不存在，则应清除本地
                    {
                        // The row is kept and only unlinked by blanking C1, so its TypeID and any
                        // window assignments survive; for example, an engine row with C1 "B02" and
                        // no list entry with Code "B02" ends with an empty C1.
                        st.C1 = string.Empty;
                        engine.UpdatequeueservertypeByTypeID(st);
                    }
                }

                //以基准类型为基准
                foreach (var ft in bList)
                {
                    //查找是否已经存在
                    bool isTypeExist = false;
                    // Existing types are matched by TypeName, not by code, so a type renamed in
                    // the list is not found here.
                    var idata = engine.GetqueueservertypeByTypeName(ft.Name);
                    if (idata != null)
                    {
                        // C1 is rewritten only when it differs, so an unchanged row causes no
                        // update call.
                        if (idata.C1 == null || !ft.Code.Equals(idata.C1))
                        {
                            idata.C1 = ft.Code;
                            engine.UpdatequeueservertypeByTypeID(idata);
                        }
                        isTypeExist = true;
                    }

                    if (!isTypeExist)
                    {
                        // Before inserting, the code is counted across C1 so a renamed type is not
                        // duplicated: with list entry {Code "A", Name "New"} and an engine row
                        // {Name "Old", C1 "A"}, the name lookup returns null, the count is 1, and
                        // nothing is inserted, so the old name stays.
                        var iCount = engine.CountqueueservertypesByC1(ft.Code);
                        if (iCount < 1)
                        {
                            var st = new EngineHelper.queueservertype();
                            // New rows get a fresh ID from IDHelper, stored as a string.
                            st.TypeID = EngineHelper.IDHelper.NewID().ToString();
                            st.TypeName = ft.Name;
                            st.C1 = ft.Code;
                            engine.Insertqueueservertype(st);
                        }
                    }
                }

                //*****************************************************
                // 工作人员 同步
                //*****************************************************
                //取所有目标类型
                var usList = engine.Getqueueusers().Where(s => !string.IsNullOrEmpty(s.C1)).ToList();
                //先以目标数据为基准
                foreach (var us in usList)
                {
                    // Same clearing rule as for types: an engine user whose C1 matches no staff
                    // Code is unlinked, not deleted.
                    var stafftItem = sList.FirstOrDefault(s => s.Code.Equals(us.C1));
                    if (stafftItem == null) //目标已经不存在，则应清除本地
                    {
                        us.C1 = string.Empty;
                        engine.UpdatequeueuserByUserID(us);
                    }
                }

                //以基准类型为基准
                foreach (var staff in sList)
                {
                    //查找是否已经存在
                    bool isStaffExist = false;
                    // Users are matched by Account against the staff Code, so after this block the
                    // user's Account and C1 both hold that code.
                    var item = engine.GetqueueuserByAccount(staff.Code);
                    if (item != null)
                    {
                        if (item.C1 == null || !staff.Code.Equals(item.C1))
                        {
                            item.C1 = staff.Code;
                            engine.UpdatequeueuserByUserID(item);
                        }
                        isStaffExist = true;
                    }

                    if (!isStaffExist)
                    {
                        // If another user already carries the code in C1 under a different
                        // account, no user is inserted.
                        var iCount = engine.CountqueueusersByC1(staff.Code);
                        if (iCount < 1)
                        {
                            var user = new EngineHelper.queueuser();
                            user.UserID = EngineHelper.IDHelper.NewID().ToString();
                            user.Account = staff.Code;
                            // The password is copied exactly as it comes in the staff model.
                            user.Password = staff.Password;
                            user.UserName = staff.Name;
                            user.C1 = staff.Code;
                            // A photo is stored only when the string has non-whitespace content,
                            // converted to bytes with Encoding.Default; otherwise Photo stays
                            // unset.
                            if (!string.IsNullOrWhiteSpace(staff.Photo))
                            {
                                byte[] b = new byte[staff.Photo.Length];
                                b = System.Text.Encoding.Default.GetBytes(staff.Photo);
                                user.Photo = b;
                            }
                            engine.Insertqueueuser(user);
                        }
                    }
                }

                // Always true once the loops finish; problems show up only as exceptions.
                return true;
            }
        }

        /// <summary>
        /// 强制同步业务类型和工作人员
        /// </summary>
        /// <param name="bList"></param>
        /// <param name="sList"></param>
        /// <returns></returns>
        public bool ForceSync(List<Model.BusinessTypeModel> bList, List<RendaDex.Media.Model.DB.StaffModel> sList)
        {
            using (var engine = QueueEngine)
            {
                // Both lists are replaced by copies sorted by Code, so rows are re-created in code
                // order and the caller's lists keep their order.
                bList = bList.OrderBy(o => o.Code).ToList();
                sList = sList.OrderBy(o => o.Code).ToList();

                //*****************************************************
                // 业务类型 同步
                //*****************************************************
                //取所有目标类型
                var stList = engine.Getqueueservertypes().Where(s => !string.IsNullOrEmpty(s.C1)).ToList();
                //先以目标数据为基准
                foreach (var st in stList)
                {
                    // The clearing pass works as in Sync and uses the snapshot taken just above,
                    // before any row is deleted or inserted.
                    var ftItem = bList.FirstOrDefault(b => b.Code.Equals(st.C1));
                    if (ftItem == null) //目标已经不存在，则应清除本地
                    {
                        st.C1 = string.Empty;
                        engine.UpdatequeueservertypeByTypeID(st);
                    }
                }

                //以基准类型为基准
                foreach (var ft in bList)
                {
                    //根据名称清
                    var stByName = engine.TryGetqueueservertypeByTypeName(ft.Name);
                    // A type with the entry's name is removed together with its window links, and
                    // the links go first so no window mapping is left pointing at a deleted
                    // TypeID.
                    if (stByName != null)
                    {
                        engine.Deletequeuewin2servertypesByTypeID(stByName.TypeID);
                        engine.DeletequeueservertypeByTypeName(ft.Name);
                    }

                    //根据覆盖字段清
                    var stListByC1 = engine.GetqueueservertypesByC1(ft.Code);
                    // Rows still carrying this code in C1 under another name are deleted too, so
                    // one row per code remains after the insert; if bList holds Code "A" twice,
                    // the second pass deletes the first pass's row and the last entry's name wins.
                    foreach (var st in stListByC1)
                    {
                        engine.DeletequeueservertypeByTypeID(st.TypeID);
                    }

                    // A new row is always inserted, so every listed type gets a new TypeID on each
                    // ForceSync and its earlier window assignments do not carry over.
                    var st1 = new EngineHelper.queueservertype();
                    st1.TypeID = EngineHelper.IDHelper.NewID().ToString();
                    st1.TypeName = ft.Name;
                    st1.C1 = ft.Code;
                    engine.Insertqueueservertype(st1);
                }

                //*****************************************************
                // 工作人员 同步
                //*****************************************************
                //取所有目标类型
                var usList = engine.Getqueueusers().Where(s => !string.IsNullOrEmpty(s.C1)).ToList();
                //先以目标数据为基准
                foreach (var us in usList)
                {
                    var stafftItem = sList.FirstOrDefault(s => s.Code.Equals(us.C1));
                    if (stafftItem == null) //目标已经不存在，则应清除本地
                    {
                        us.C1 = string.Empty;
                        engine.UpdatequeueuserByUserID(us);
                    }
                }

                //以基准类型为基准
                foreach (var staff in sList)
                {
                    //根据名称清
                    var stByAccount = engine.TryGetqueueuserByAccount(staff.Code);
                    // As with types, an account-matched user's window links are deleted before the
                    // user row.
                    if (stByAccount != null)
                    {
                        engine.Deletequeuewin2usersByUserID(stByAccount.UserID);
                        engine.DeletequeueuserByAccount(staff.Code);
                    }

                    //根据覆盖字段清
                    var usListByC1 = engine.GetqueueusersByC1(staff.Code);
                    // Users still carrying the code in C1 under another account are deleted by
                    // UserID.
                    foreach (var st in usListByC1)
                    {
                        engine.DeletequeueuserByUserID(st.UserID);
                    }

                    // The user is rebuilt from the staff entry alone, so fields not set here are
                    // not kept from any deleted row.
                    var user = new EngineHelper.queueuser();
                    user.UserID = EngineHelper.IDHelper.NewID().ToString();
                    user.Account = staff.Code;
                    user.Password = staff.Password;
                    user.UserName = staff.Name;
                    user.C1 = staff.Code;
                    if (!string.IsNullOrWhiteSpace(staff.Photo))
                    {
                        byte[] b = new byte[staff.Photo.Length];
                        b = System.Text.Encoding.Default.GetBytes(staff.Photo);
                        user.Photo = b;
                    }
                    engine.Insertqueueuser(user);
                }

                // Returns true once both lists are processed.
                return true;
            }
        }
    }
}
