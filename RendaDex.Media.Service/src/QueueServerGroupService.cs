/*
 * Manages a tree of server groups linked by ParentID through the queue engine. Beyond the basic
 * calls, it suggests the next child number, checks that a name is unique among its siblings, and
 * collects every descendant ID. That collection is a depth-first recursion that reuses one
 * connection. Save stamps ModifiedTime and ModifiedBy, then inserts when the ID is empty,
 * otherwise it updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Queue.Helper;

namespace RendaDex.Media.Service
{
    using Queue.Engine.API;

    public class QueueServerGroupService : BaseService
    {
        public List<queueservergroup> FindAll()
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.Getqueueservergroups();
            }
        }

        public queueservergroup GetByID(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.GetqueueservergroupByID(id);
            }
        }

        public bool DeleteByID(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // Returns true only when the engine reports at least one row deleted. Child groups
                // are not touched here.
                return queueEngine.DeletequeueservergroupByID(id) > 0;
            }
        }

        /// <summary>
        /// Takes the part after the last '-' of each child ID, parses each as an integer, picks the
        /// greatest and adds 1. Children "G-1" and "G-2" give "3", and no children gives "1". A
        /// non-numeric last part makes int.Parse throw.
        /// </summary>
        public string GetMaxIDbyParentID(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                int iresult = 1;
                List<queueservergroup> models = queueEngine.GetqueueservergroupsByParentID(id);
                // A null or empty child list leaves the result at 1.
                if (models != null && models.Count > 0)
                {
                    int maxID = models.Max(a => int.Parse(a.ID.Split('-').Last()));
                    iresult = maxID + 1;
                }
                return iresult.ToString();
            }
        }

        public bool Save(queueservergroup model, string userid)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // An empty ID means a new group. It gets a fresh ID from IDHelper before the
                // insert, and any other ID is updated in place.
                if (string.IsNullOrEmpty(model.ID))
                {
                    model.ID = IDHelper.NewID().ToString();
                    model.ModifiedTime = DateTime.Now;
                    model.ModifiedBy = userid;
                    queueEngine.Insertqueueservergroup(model);

                }
                else
                {
                    model.ModifiedTime = DateTime.Now;
                    model.ModifiedBy = userid;
                    queueEngine.SavequeueservergroupByID(model);
                }
                return true;
            }
        }

        public bool ExistGroupName(queueservergroup model)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                bool flag = false;
                // Checks only groups under the same ParentID, so the same name may appear under a
                // different parent.
                foreach (queueservergroup group in queueEngine.GetqueueservergroupsByParentID(model.ParentID))
                {
                    // The ID test skips the group being edited. For a new model with an empty ID,
                    // any sibling with the same name counts as a clash.
                    if (group.GroupName == model.GroupName && group.ID != model.ID)
                    {
                        return true;
                    }
                }
                // Reaching this point means no sibling shares the name, so the result is false.
                return flag;
            }
        }

        /// <summary>
        /// Returns every descendant ID in depth-first order, not including id itself. If A has
        /// children B (whose child is D) and C, the result is B, D, C.
        /// </summary>
        public List<string> FindAllChildren(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                List<string> list = new List<string>();
                List<queueservergroup> children = queueEngine.GetqueueservergroupsByParentID(id);
                foreach (var child in children)
                {
                    list.Add(child.ID);
                    // Passes the open connection down so the recursion does not open one per
                    // level.
                    FindChildren(queueEngine, child.ID, ref list);
                }
                return list;
            }
        }


        /// <summary>
        /// Appends each child and then that child's descendants. Nothing records which IDs were
        /// visited, so ParentID links must not form a cycle or the recursion never ends.
        /// </summary>
        private void FindChildren(AppEngineWCF api, string id, ref List<string> ids)
        {
            List<queueservergroup> children = api.GetqueueservergroupsByParentID(id);
            foreach (var child in children)
            {
                ids.Add(child.ID);
                FindChildren(api, child.ID, ref ids);
            }
        }


    }
}
