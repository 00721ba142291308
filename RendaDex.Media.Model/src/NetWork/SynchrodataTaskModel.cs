/*
 * Describes one task that names a class, a method and an argument array twice, once for the server
 * side and once for the local side. It also holds a device id, a direction flag, a failure counter
 * and a creation time. The class only carries these names and never invokes them. Defaults are
 * ToServer true, HasParameter true, TransitType int.MinValue rather than 0, FailedCount 0, strings
 * empty and CreateTime the local time at construction.
 */
using System;

namespace RendaDex.Media.Model.NetWork
{
    public class SynchrodataTaskModel
    {
        // FIELD: id
        private string id = string.Empty;
        // PROPERTY: id
        public string Id { get { return id; } set { id = value; } }

        // FIELD: deviceId
        private string deviceId = string.Empty;
        // PROPERTY: deviceId
        public string DeviceId { get { return deviceId; } set { deviceId = value; } }

        // FIELD: toServer
        private bool toServer = true;
        // PROPERTY: toServer
        public bool ToServer { get { return toServer; } set { toServer = value; } }

        // FIELD: transitType
        private int transitType = int.MinValue;
        // PROPERTY: transitType
        public int TransitType { get { return transitType; } set { transitType = value; } }

        // FIELD: hasParameter
        private bool hasParameter = true;
        // PROPERTY: hasParameter
        public bool HasParameter { get { return hasParameter; } set { hasParameter = value; } }

        // FIELD: failedCount
        private int failedCount = 0;
        // PROPERTY: failedCount
        public int FailedCount { get { return failedCount; } set { failedCount = value; } }

        // FIELD: createTime
        private DateTime createTime = DateTime.Now;
        // PROPERTY: createTime
        public DateTime CreateTime { get { return createTime; } set { createTime = value; } }


        // FIELD: serverClass
        private string serverClass = string.Empty;
        // PROPERTY: serverClass
        public string ServerClass
        {
            get { return serverClass; }
            set { serverClass = value; }
        }

        // FIELD: serverMethod
        private string serverMethod = string.Empty;
        // PROPERTY: serverMethod
        public string ServerMethod
        {
            get { return serverMethod; }
            set { serverMethod = value; }
        }

        // FIELD: ServerParametors
        private object[] serverParametors;
        // PROPERTY: ServerParametors
        public object[] ServerParametors
        {
            // Has no initializer, so it is null until assigned, unlike the names, which start
            // empty. HasParameter defaults to true on its own and is not kept in step with this
            // array here.
            get { return this.serverParametors; }
            set { this.serverParametors = value; }
        }


        // FIELD: localServerClass
        private string localServerClass = string.Empty;
        // PROPERTY: localServerClass
        public string LocalServerClass
        {
            get { return localServerClass; }
            set { localServerClass = value; }
        }
        // FIELD: localServerMethod
        private string localServerMethod = string.Empty;
        // PROPERTY: localServerMethod
        public string LocalServerMethod
        {
            get { return localServerMethod; }
            set { localServerMethod = value; }
        }

        // FIELD: localServerParametors
        private object[] localServerParametors;
        // PROPERTY: localServerParametors
        public object[] LocalServerParametors
        {
            // Null until assigned, like ServerParametors.
            get { return this.localServerParametors; }
            set { this.localServerParametors = value; }
        }

        public override string ToString()
        {
            // Joins both class.method pairs and the direction. With A, B, C, D and ToServer true
            // it gives "A.B  C.D to server", with two spaces in the middle; empty names leave bare
            // dots.
            return string.Format("{0}.{1}  {2}.{3} {4}", this.serverClass, this.serverMethod, this.localServerClass, this.localServerMethod, this.toServer ? "to server" : "to local");
        }
    }
}
