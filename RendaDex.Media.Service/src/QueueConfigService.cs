/*
 * Reads and replaces the queue configuration entries flagged "Global", opening and disposing an
 * engine connection on each call. Loading can also filter by system name. Saving clears every
 * global entry and then inserts the given list.
 */
using System.Collections.Generic;

using Queue.Engine.API;
using Queue.Helper;

namespace RendaDex.Media.Service
{
    public class QueueConfigService : BaseService
    {
        public List<queueconfig> LoadGlobal()
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                Search_queueconfig searchModel = new Search_queueconfig();
                searchModel.Flag = "Global";

                var queueConfigs = queueEngine.Searchqueueconfig(searchModel);
                return queueConfigs.Objs;
            }
        }

        public List<queueconfig> LoadGlobalByName(string name)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                Search_queueconfig searchModel = new Search_queueconfig();
                searchModel.Flag = "Global";
                searchModel.SysName = name;

                var queueConfigs = queueEngine.Searchqueueconfig(searchModel);
                return queueConfigs.Objs;
            }
        }


        public bool SaveGlobal(List<queueconfig> list)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // The delete runs before any insert. If an insert throws partway through, the old
                // global entries are already gone and only the items before it are stored.
                queueEngine.QueueConfigService_DeleteGlobal();

                // An empty list leaves no global entries. A null list throws here, after the
                // delete has already run.
                foreach (var item in list)
                {
                    queueEngine.Insertqueueconfig(item);
                }

                // Returns true once every insert has run, because the engine calls return nothing
                // to check.
                return true;
            }
        }

    }
}
