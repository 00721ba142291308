/*
 * Keeps pending RTC call requests in memory, keyed by serial number, so one request can register a
 * call and a later one can fetch it. The table is a synchronized Hashtable, but both methods also
 * lock its SyncRoot because their check-then-act steps must not interleave. Adding a call first
 * purges stale entries and any earlier call from the same device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public static class RTCManager
    {

        static Hashtable rtcCallSet;

        static RTCManager()
        {
            rtcCallSet = Hashtable.Synchronized(new Hashtable());
        }

        /// <summary>
        /// 获取对于流水号的请求
        /// </summary>
        /// <param name="serialNo"></param>
        /// <param name="isRemoved">是否请求完成，省的我再发一次请求</param>
        /// <returns></returns>
        public static RtcCallModel GetRtcCall(string serialNo, bool isRemoved)
        {
            RtcCallModel retValue = null;
            // Returns null when the serial number is unknown. With isRemoved true the entry is
            // removed inside the same lock, so a second caller then gets null.
            lock (rtcCallSet.SyncRoot)
            {
                if (rtcCallSet.ContainsKey(serialNo))
                {
                    retValue = rtcCallSet[serialNo] as RtcCallModel;
                    if (isRemoved)
                    {
                        rtcCallSet.Remove(serialNo);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// 添加一个请求到缓存。固定测试设备情况下，如果已经有了设备的话，就移除以前的。
        /// </summary>
        /// <param name="rtcCall"></param>
        /// <returns></returns>
        public static bool AddRtcCall(RtcCallModel rtcCall)
        {
            lock (rtcCallSet.SyncRoot)
            {
                // Keys are gathered first because removing from a Hashtable while enumerating its
                // keys throws InvalidOperationException.
                List<string> removeList = new List<string>();
                //每次请求前要检测一下当前缓存里面是否有客户端应用在连接60分钟的，有则去除，
                //还要移除之前的请求，保证固定测试机不能反复请求，已有请求，没返回结果的，移除。
                foreach (string key in rtcCallSet.Keys)
                {
                    RtcCallModel temCall = rtcCallSet[key] as RtcCallModel;
                    if (isOut60Minute(temCall.CallTime, DateTime.Now) ||
                        String.Compare(rtcCall.FromDevice, temCall.FromDevice) == 0)
                    {
                        removeList.Add(key);
                    }
                }
                //移除失效的
                foreach (string key in removeList)
                {
                    rtcCallSet.Remove(key);
                }
                // Add throws ArgumentException if the SerialNo is still held by a call from
                // another device that is under an hour old. Otherwise the method always returns
                // true.
                rtcCallSet.Add(rtcCall.SerialNo, rtcCall);
            }
            return true;
        }


        private static bool isOut60Minute(DateTime t0, DateTime t1)
        {
            // A call made 59 minutes ago is kept; one made 3600 seconds or more ago is expired. A
            // CallTime in the future gives a negative span and is kept.
            if ((t1 - t0).TotalSeconds < (double)60 * 60)//60分钟
            {
                return false;
            }
            return true;
        }
       
      
    }

}
