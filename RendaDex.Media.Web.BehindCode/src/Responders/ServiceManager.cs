/*
 * Builds one shared instance of every concrete class in BaseService's assembly whose direct base
 * type is BaseService, and serves them by Type or by simple class name. The queue engine URL is
 * assigned before any instance is created. Lookups for unregistered keys return null from the
 * Hashtable indexer.
 */
using RendaDex.Media.Service;
using System;
using System.Collections;
using System.Reflection;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public static class ServiceManager
    {
        static ServiceManager()
        {
            BaseService.QueueEngineURL = WebConfiguration.QueueEngineURL;

            var serviceType = typeof(BaseService);
            var assembly = serviceType.Assembly;

            // Only direct subclasses match, so a class deriving from another BaseService subclass
            // is skipped.
            var serviceTypes = Array.FindAll(assembly.GetTypes(),
                (t) => t.IsClass && (!t.IsAbstract) &&
                    t.BaseType == (typeof(BaseService)));

            foreach (var t in serviceTypes)
            {
                var service = Activator.CreateInstance(t);
                typeServiceSet[t] = service;
                // Names omit the namespace, so when two services share a class name only the one
                // registered last is kept.
                nameServiceSet[t.Name] = service;
            }
        }

        private static Hashtable typeServiceSet = Hashtable.Synchronized(new Hashtable());
        private static Hashtable nameServiceSet = Hashtable.Synchronized(new Hashtable());
        public static object GetByName(string name)
        {
            var service = nameServiceSet[name];
            return service;
        }

        public static object GetByType(Type type)
        {
            var service = typeServiceSet[type];
            return service;
        }
    }
}
