/*
 * Builds a registry of service singletons on first use: every concrete class in BaseService's
 * assembly whose direct base is BaseService is created once and stored by its Type and by its
 * simple class name. BaseService.QueueEngineURL is set before any service is constructed. Lookups
 * return null for unknown keys.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public static class ServiceManager
    {
        static Hashtable typeServiceSet;
        static Hashtable nameServiceSet;

        static ServiceManager()
        {
            typeServiceSet = Hashtable.Synchronized(new Hashtable());
            nameServiceSet = Hashtable.Synchronized(new Hashtable());

            BaseService.QueueEngineURL = WebConfiguration.QueueEngineURL;

            //反射出所有继承于BaseService的类的集合，然后为之实例化，缓存到services里面。
            Assembly assembly = typeof(BaseService).Assembly;
            // Only direct subclasses qualify; a class that derives from another BaseService
            // subclass is not registered.
            Type[] types = Array.FindAll(assembly.GetTypes(),
                                         (t) => t.IsClass && !t.IsAbstract && t.BaseType == typeof (BaseService));
            foreach (Type t in types)
            {
                object service = Activator.CreateInstance(t);

                typeServiceSet[t] = service;
                // Names have no namespace, so when two services share a class name only the later
                // one stays in this table.
                nameServiceSet[t.Name] = service;
            }
        }

        public static object GetByName(string name)
        {
            object retObj = nameServiceSet[name];
            return retObj;
        }

        public static object GetByType(Type type)
        {
            object retObj = typeServiceSet[type];
            return retObj;
        }
    }
}
