/*
 * Reads a media file's duration in whole seconds through the Windows Shell COM interface, by
 * splitting the path into its folder and file name and asking the folder for that item's detail
 * column. Any failure is logged and yields 0 instead of propagating. A path with no backslash is
 * one such failure.
 */
using System;
using NLog;
using System.Runtime.InteropServices;

namespace RendaDex.Media.Service
{
    public static class FileService
    {
        static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        public static long Duration(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0;
            string time = "";
            long seconds = 0;
            try
            {
                // The Shell object is created by late binding from its CLSID, so this works only
                // where that COM class is registered.
                Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
                Shell32.Folder folder = shell.NameSpace(path.Substring(0, path.LastIndexOf("\\")));
                Shell32.FolderItem item = folder.ParseName(path.Substring(path.LastIndexOf("\\") + 1));
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    time = folder.GetDetailsOf(item, 27); // Win7, the duration is 27 in the detailsof array.  
                }
                else
                {
                    time = folder.GetDetailsOf(item, 21); // WinXP, the duration is 21 in the detailsof array. 
                }

                if (string.IsNullOrEmpty(time))
                    return 0;
                // Only a text with exactly three colon-separated parts is converted. For
                // "01:02:03" the result is 1*3600 + 2*60 + 3 = 3723, while "2:03" or any other
                // shape leaves seconds at 0.
                string[] spt = time.Split(":".ToCharArray());
                int hour, minute, second;
                if (spt.Length == 3)
                {
                    hour = 0;
                    minute = 0;
                    second = 0;
                    // A part that fails to parse stays 0 instead of aborting the whole value.
                    int.TryParse(spt[0], out hour);
                    int.TryParse(spt[1], out minute);
                    int.TryParse(spt[2], out second);

                    seconds = hour * 3600 + minute * 60 + second;
                }
            }
            catch (Exception ex)
            {
                seconds = 0;
                nlog.Error(ex);
            }
            return seconds;
        }
    }
}
