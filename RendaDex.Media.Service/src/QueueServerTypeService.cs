/*
 * Manages service types through the queue engine: paged and unpaged searches, lookup, deletion,
 * save and a name uniqueness check. The search methods turn an empty type name or group filter
 * into null, so "" is never sent as a value to match. There are three FindPage overloads: one
 * filters by a single group, one by a list of groups, and one by name only. The last two order the
 * results by GroupName and then TypeName. Save inserts when TypeID is empty, otherwise it updates.
 */
using System;
using System.Collections.Generic;
using Queue.Helper;
using Queue.Engine.API;

namespace RendaDex.Media.Service
{
    public class QueueServerTypeService : BaseService
    {
        /// <summary>
        /// Sets no OrderBy, so ordering is left to SearchPageInfo and the engine.
        /// </summary>
        public SearchModel<queueservertype> FindPage(int pageIndex, int pageSize, string typeName, string groupID)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                Search_queueservertype searchModel = new Search_queueservertype();
                searchModel.Info = new SearchPageInfo(pageIndex, pageSize);
                // Both null and "" become null here.
                searchModel.TypeName = string.IsNullOrEmpty(typeName) ? null : typeName;
                searchModel.GroupID = string.IsNullOrEmpty(groupID) ? null : groupID;
                return queueEngine.Searchqueueservertype(searchModel);
            }
        }

        public SearchModel<queueservertype> FindCombo(string typeName)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                Search_queueservertype searchModel = new Search_queueservertype();
                // Asks for one page of Int32.MaxValue rows, so the combo list is not cut short by
                // paging.
                searchModel.Info = new SearchPageInfo(0, Int32.MaxValue);
                searchModel.TypeName = string.IsNullOrEmpty(typeName) ? null : typeName;
                return queueEngine.QueueServerTypeService_SearchCombo(searchModel);
            }
        }

        public List<queueservertype> FindAll()
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.Getqueueservertypes();
            }
        }

        public queueservertype GetByTypeID(string typeID)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.GetqueueservertypeByTypeID(typeID);
            }
        }

        public bool DeleteBytypeID(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // Returns true only when the engine reports at least one row removed.
                return queueEngine.DeletequeueservertypeByTypeID(id) > 0;
            }
        }

        /// <summary>
        /// Deletes each ID with its own call and ignores the row counts. It returns true even if
        /// none matched, and a null list throws.
        /// </summary>
        public bool DeleteBytypeIDs(List<string> idList)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                for (int i = 0; i < idList.Count; i++)
                {
                    queueEngine.DeletequeueservertypeByTypeID(idList[i]);
                }
                return true;
            }
        }

        /// <summary>
        /// The group IDs go to the engine as a separate argument, not through the search model,
        /// which carries only the name and paging.
        /// </summary>
        public SearchModel<queueservertype> FindPage(int pageIndex, int pageSize, string typeName,List<string> groupIDs)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                SearchPageInfo info = new SearchPageInfo(pageIndex, pageSize);
                // The ordering is a comma-separated list of column names: GroupName first, then
                // TypeName.
                info.OrderBy = "GroupName,TypeName";
                Search_queueservertype searchModel = new Search_queueservertype();
                searchModel.Info = info;
                searchModel.TypeName = string.IsNullOrEmpty(typeName) ? null : typeName;
                return queueEngine.QueueServerTypeService_SearchByGroupIDs(searchModel,groupIDs);
            }
        }
        /// <summary>
        /// This overload is the same as the group-list one but with no group filter, and it uses
        /// the general Searchqueueservertype call.
        /// </summary>
        public SearchModel<queueservertype> FindPage(int pageIndex, int pageSize, string typeName)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                SearchPageInfo info = new SearchPageInfo(pageIndex, pageSize);
                info.OrderBy = "GroupName,TypeName";
                Search_queueservertype searchModel = new Search_queueservertype();
                searchModel.Info = info;
                searchModel.TypeName = string.IsNullOrEmpty(typeName) ? null : typeName;
                return queueEngine.Searchqueueservertype( searchModel);
            }
        }

        public List<queueservertype> GetByWinID(string winID)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.QueueServerTypeService_GetByWinID(winID);
            }
        }
        /// <summary>
        /// An empty TypeID gets a new ID from IDHelper and is inserted, otherwise the record is
        /// saved by TypeID. No timestamp is set, and the method returns true once the engine call
        /// has run.
        /// </summary>
        public bool Save(queueservertype servertype)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                if (string.IsNullOrEmpty(servertype.TypeID))
                {
                    servertype.TypeID = IDHelper.NewID().ToString();
                    queueEngine.Insertqueueservertype(servertype);

                }
                else
                {
                    queueEngine.SavequeueservertypeByTypeID(servertype);
                }
                return true;
            }
        }


        /// <summary>
        /// Returns true only when a type is found for the name and the model's TypeID is empty or
        /// differs from the found type's TypeID. In every other case it returns false.
        /// </summary>
        public bool ExistTypeName(queueservertype model)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                bool flag = false;
                queueservertype type = queueEngine.TryGetqueueservertypeByTypeName(model.TypeName);
                if (type != null)
                {
                    // For example, a new model named "X" with an empty TypeID, when "X" already
                    // exists, gives true. Editing that same type under its own TypeID gives false.
                    if (string.IsNullOrEmpty(model.TypeID) || type.TypeID != model.TypeID)
                    {
                        return true;
                    }
                }
                return flag;
            }
        }

    }
}
