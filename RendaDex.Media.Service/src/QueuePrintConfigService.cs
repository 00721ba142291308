/*
 * Manages print configuration records through the queue engine: listing, fetching by ID, deleting,
 * enabling, and inserting or updating. The enabled configuration is found by searching N1 between
 * 1 and 1 and taking the first match. Save stamps T1 with the current time and inserts when the ID
 * is empty, otherwise it updates.
 */
using System;
using System.Collections.Generic;
using Queue.Helper;
using Queue.Engine.API;

namespace RendaDex.Media.Service
{
    public class QueuePrintConfigService : BaseService
    {
        public List<queueprintconfig> FindAll()
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.Getqueueprintconfigs();

            }
        }
        public List<queueprintconfig> FindAllSimple()
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.QueuePrintConfigService_FindAllSimple();

            }
        }

        public queueprintconfig GetByID(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.GetqueueprintconfigByID(id);

            }
        }
        public queueprintconfig GetEnabled()
        {
            // Setting both N1From and N1To to this value matches only records whose N1 equals 1.
            int flag=1;
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                Search_queueprintconfig sq= new Search_queueprintconfig();
                sq.N1From = flag;
                sq.N1To = flag;
                var model= queueEngine.Searchqueueprintconfig(sq);
                // If several records match, only the first one returned is used. If none match,
                // the method returns null.
                if (model.Objs.Count > 0)
                {
                    return model.Objs[0];
                }
                return null;
            }
        }
        public bool DeleteByID(List<string>ids)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                // Deletes each ID with its own call and ignores the result, so true comes back
                // even if no ID existed. A null list throws.
                foreach (var id in ids) {
                    queueEngine.DeletequeueprintconfigByID(id);
                }
                return true;
            }
        }
        public bool Enabled(string id)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                return queueEngine.QueuePrintConfigService_Enable(id);
            }
        }
        public bool Save(queueprintconfig model, out string id)
        {
            // id stays "" on update. Only an insert sets it to the new ID, so on update the caller
            // must read model.ID.
            id = "";
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                if (string.IsNullOrEmpty(model.ID))
                {
                    // The new ID is assigned before the insert so the same value can be returned
                    // through id.
                    model.ID = IDHelper.NewID().ToString();
                    model.T1 = DateTime.Now;
                    queueEngine.Insertqueueprintconfig(model);
                    id = model.ID;
                   
                }
                else
                {
                    model.T1 = DateTime.Now;
                    queueEngine.SavequeueprintconfigByID(model);
                }
                return true;
            }
        }
    }
}
