/*
 * Tracks how many seconds the software has been used and compares that against either a trial
 * allowance or a registered duration, refusing use once the time runs out. The usage counter lives
 * in a masked file beside the assembly and is mirrored in an HKLM registry value, and the
 * registered duration is stored the same way. Every masked file holds three parts, each passed
 * separately through Encode: the BEGIN marker, 32 ASCII digits and the END marker. A marker
 * mismatch while reading the usage file throws one of two tagged messages; callers catch these,
 * delete the usage and machine-code files and recreate a zeroed usage file. Activation goes
 * through GetSignature, which produces or reads the machine code, then SetSignature, which checks
 * a register code against it and stores the granted seconds. Public checks take the instance lock,
 * and the single instance is created under a static semaphore.
 */
using System;
using System.Text;
using RendaDex.Media.Constant;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using NLog;
using System.Threading;

namespace RendaDex.Media.Validate
{
    /// <summary>
    /// The constructor is private, so instances come only from Instance; the public validation and
    /// signature methods lock on this instance.
    /// </summary>
    public class ServerValidate
    {
        /// <summary>
        /// A binary semaphore with one slot that guards singleton creation in Instance; being
        /// static, it is shared by all callers.
        /// </summary>
        private static Semaphore sigletonSemaphore = new Semaphore(1, 1);
        private static readonly string Business_DEFAULT_FILE_NAME = "Media.Business.dll";
        /// <summary>
        /// This path is resolved once, at type initialization, from the directory of the executing
        /// assembly; it holds the masked usage counter.
        /// </summary>
        private static readonly string Business_DEFAULT_FILE = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Business_DEFAULT_FILE_NAME);
        private static readonly string Server_Duration_FILE_NAME = "Msrdv0.dll";
        /// <summary>
        /// Holds the masked registered duration in seconds; SaveRegisterDuration writes it and
        /// GetRegisterDuration reads it.
        /// </summary>
        private static readonly string Server_Duration_FILE = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Server_Duration_FILE_NAME);
        /// <summary>
        /// Registry reads try SwConfigSubKey first and fall back to SwSubKey32, while SetDWORD
        /// writes only to SwConfigSubKey.
        /// </summary>
        private static readonly string SwConfigSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig";
        private static readonly string SwSubKey32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Swconfig";
        /// <summary>
        /// INSTALL_COUNT is kept under HKCU by the record-try-count helpers; the other three value
        /// names below are used under HKLM.
        /// </summary>
        private static readonly string INSTALL_COUNT = "32101BB3-9447-4CBA-9034-9893C4711EF3";
        /// <summary>
        /// ValidateTime sets this to 1 when a trial starts and SetSignature sets it to 0; once it
        /// reads 0, the unregistered path is refused whenever the usage file is missing.
        /// </summary>
        private static readonly string PROBATION_COUNT = "32101BB3-9447-4CBA-9034-9894C4721EF7";
        /// <summary>
        /// Registry copy of the registered duration, used whenever the duration file yields zero or
        /// less.
        /// </summary>
        private static readonly string REGISTER_DURATION = "42108BB3-9447-4DBA-9034-9894C5721EF4";
        /// <summary>
        /// Registry copy of the usage counter, used whenever the usage file yields zero or less,
        /// for example when it was just recreated.
        /// </summary>
        private static readonly string USED_SECONDS = "62108CB3-6543-4DBA-9034-7274C5741FF5";
        private static readonly string System_MACHINE_CODE_FILE_NAME = "Media.System.dll";
        /// <summary>
        /// Holds the machine code after Encrypt and then Encode; GetSignature creates it and
        /// SetSignature deletes it.
        /// </summary>
        private static readonly string System_MACHINE_CODE_FILE = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), System_MACHINE_CODE_FILE_NAME);

        /// <summary>
        /// The key passed to Encrypt and Decrypt for both the machine code and incoming register
        /// codes.
        /// </summary>
        public static readonly string ECY_KEY = "ECY_KEY_PLACEHOLDER";

        /// <summary>
        /// The markers that frame every masked file and are compared after unmasking. A valid file
        /// is exactly BEGIN.Length + 32 + END.Length bytes, here 32 + 32 + 28 = 92, and readers
        /// return -1 for any other length.
        /// </summary>
        private static readonly byte[] BEGIN = Encoding.UTF8.GetBytes("00112233445566789101283899288309");
        private static readonly byte[] END = Encoding.UTF8.GetBytes("1038130841038138883892387737");
        /// <summary>
        /// QIHANGMEDIA and AUTHORS are the two repeating masks that Encode XORs with; Encrypt and
        /// Decrypt reuse AUTHORS.
        /// </summary>
        private static readonly byte[] QIHANGMEDIA = Encoding.UTF8.GetBytes("ENCODE_KEY_PLACEHOLDER");
        private static readonly byte[] AUTHORS = Encoding.UTF8.GetBytes("SECOND_KEY_PLACEHOLDER");

        /// <summary>
        /// The throw sites and the catch sites compare against these same constants, which is how a
        /// catch tells a marker mismatch apart from any other failure.
        /// </summary>
        private const string error_msg_1 = "!SameBytes(end, END)";
        private const string error_msg_2 = "!SameBytes(begin, BEGIN)";
        private static ServerValidate instance;
        /// <summary>
        /// 取得单件实例
        /// </summary>
        /// <returns>单件实例</returns>
        public static ServerValidate Instance()
        {
            // This first check runs without synchronization to skip the semaphore once the
            // instance exists; the check inside repeats it.
            if (instance == null)
            {
                // Release runs only when WaitOne succeeded; releasing a count-1 semaphore that was
                // not taken would throw SemaphoreFullException.
                bool own = false;
                try
                {
                    sigletonSemaphore.WaitOne();
                    own = true;
                    // Another thread may have created the instance while this one was waiting on
                    // the semaphore.
                    if (instance == null)
                    {
                        instance = new ServerValidate();
                    }
                }
                catch
                {

                }
                finally
                {
                    if (own)
                    {
                        sigletonSemaphore.Release();
                    }
                }
            }
            // This returns null if construction threw, because the empty catch swallows the
            // exception.
            return instance;
        }

        private NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The trial allowance in days, always converted as days * 24 * 60 * 60, so 7 days gives
        /// 604800 seconds.
        /// </summary>
        private int canTryDays = 7;
        /// <summary>
        /// The default of 1 is replaced at construction by the HKCU INSTALL_COUNT value, which
        /// reads as 0 when it is absent.
        /// </summary>
        private int canInstallCount = 1;
        private ServerValidate()
        {
            canInstallCount = getRecordTryCount();
        }

        /// <summary>
        /// Reports whether a positive registered duration exists. The file is tried first;
        /// GetRegisterDuration gives -1 for a wrong length and 0 for a missing or mismatched file,
        /// and both cases fall back to the registry copy.
        /// </summary>
        public bool ValidateRegister()
        {
            lock (this)
            {
                int regSeconds = GetRegisterDuration(Server_Duration_FILE);
                if (regSeconds <= 0)
                {
                    regSeconds = GetDWORD(REGISTER_DURATION);
                }
                return regSeconds > 0;
            }
        }

        /// <summary>
        /// Adds timeSpan seconds to the usage counter and reports whether any time remains.
        /// Example: registered for 86400 seconds with 86000 stored, a timeSpan of 300 gives used
        /// 86300, remaining 100 and true; a timeSpan of 500 gives remaining -100 and false.
        /// </summary>
        public bool ValidateTime(bool isRegistered, int timeSpan, out int remainingTime, out string message)
        {
            lock (this)
            {
                remainingTime = 0;
                message = "";

                string filePath = Business_DEFAULT_FILE;

                int regSeconds = 0;
                try
                {
                    // The trial branch applies only when the usage file is missing and the caller
                    // is unregistered. On the first run, with no PROBATION_COUNT, it starts the
                    // trial with the full allowance; after registration the value is 0, so the
                    // trial is refused; any other value falls through to normal counting.
                    if (!File.Exists(filePath) && !isRegistered)//试用
                    {
                        if (!IsExistDWORD(PROBATION_COUNT))
                        {
                            SetDWORD(PROBATION_COUNT, 1);
                            // Called only for its side effect: with the file missing,
                            // GetUsedSeconds creates it holding a zero counter.
                            GetUsedSeconds(filePath);//立即写入
                            remainingTime = canTryDays * 24 * 60 * 60;
                            return true;
                        }
                        else if (GetDWORD(PROBATION_COUNT) == 0)
                        {
                            return false;
                        }
                    }

                    if (isRegistered)
                    {
                        regSeconds = GetRegisterDuration(Server_Duration_FILE);
                        if (regSeconds <= 0)
                        {
                            regSeconds = GetDWORD(REGISTER_DURATION);
                        }
                    }
                    else
                    {
                        regSeconds = canTryDays * 24 * 60 * 60;
                    }

                    // A wrong-length file (-1) or a just-created one (0) falls back to the
                    // registry copy, so a deleted or truncated file does not reset the count while
                    // the registry value exists.
                    int usedSeconds = GetUsedSeconds(filePath);
                    if (usedSeconds <= 0)
                    {
                        usedSeconds = GetDWORD(USED_SECONDS);
                    }

                    usedSeconds = usedSeconds + timeSpan;

                    // The new total is written to both stores so that either one can serve as the
                    // fallback on the next call.
                    SetUsedSeconds(filePath, usedSeconds);
                    SetDWORD(USED_SECONDS, usedSeconds);

                    remainingTime = regSeconds - usedSeconds;
                    nlog.Debug(string.Format("u={0},r={1},t={2}", usedSeconds, remainingTime, regSeconds));
                    if (remainingTime <= 0)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception error)
                {
                    // Only the tagged marker-mismatch messages lead here. The call then returns
                    // true with remainingTime left at 0; any other exception returns false.
                    if (error.Message == error_msg_1 || error.Message == error_msg_2)
                    {
                        //进到这块表示不是正常安装，备份恢复进来，视为文件被恶意删除，需要跳过时间
                        TryDeleteFile(Business_DEFAULT_FILE);
                        TryDeleteFile(System_MACHINE_CODE_FILE);

                        GetUsedSeconds(Business_DEFAULT_FILE);

                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Computes the same result as ValidateTime but charges no time and writes neither store;
        /// the only side effect is that GetUsedSeconds recreates a missing usage file. Every
        /// exception, including a marker mismatch, yields false.
        /// </summary>
        public bool ValidateAvailable(bool isRegistered, out int remainingTime)
        {
            lock (this)
            {
                remainingTime = 0;

                string filePath = Business_DEFAULT_FILE;

                int regSeconds = 0;
                try
                {
                    if (!File.Exists(filePath) && !isRegistered)//试用
                    {
                        // A trial that has not yet started reports the full allowance without
                        // recording PROBATION_COUNT, so only ValidateTime begins a trial.
                        if (!IsExistDWORD(PROBATION_COUNT))
                        {
                            remainingTime = canTryDays * 24 * 60 * 60;
                            return true;
                        }
                        else if (GetDWORD(PROBATION_COUNT) == 0)
                        {
                            return false;
                        }
                    }

                    if (isRegistered)
                    {
                        regSeconds = GetRegisterDuration(Server_Duration_FILE);
                        if (regSeconds <= 0)
                        {
                            regSeconds = GetDWORD(REGISTER_DURATION);
                        }
                    }
                    else
                    {
                        regSeconds = canTryDays * 24 * 60 * 60;
                    }

                    int usedSeconds = GetUsedSeconds(filePath);
                    if (usedSeconds <= 0)
                    {
                        usedSeconds = GetDWORD(USED_SECONDS);
                    }


                    remainingTime = regSeconds - usedSeconds;
                    if (remainingTime <= 0)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool IsCanRegister()
        {
            return true;
        }

        /// <summary>
        /// Ignores whether the caller is registered: it uses a positive duration from the file or
        /// registry and otherwise falls back to the trial allowance. It takes no lock, and
        /// exceptions from the file readers propagate.
        /// </summary>
        private int GetRemainingTime()
        {
            int remainingTime = 0;

            // The empty-string default parameters make both readers use the default duration and
            // usage files.
            int regSeconds = GetRegisterDuration();
            if (regSeconds <= 0)
            {
                regSeconds = GetDWORD(REGISTER_DURATION);
            }
            if (regSeconds <= 0)
            {
                regSeconds = canTryDays * 24 * 60 * 60;
            }

            int usedSeconds = GetUsedSeconds();
            if (usedSeconds <= 0)
            {
                usedSeconds = GetDWORD(USED_SECONDS);
            }


            remainingTime = regSeconds - usedSeconds;
            return remainingTime;
        }

        /// <summary>
        /// Takes the instance lock and delegates to the private overload, always with the default
        /// usage file.
        /// </summary>
        public bool Validate(int timeSpan)
        {
            lock (this)
            {
                return Validate(Business_DEFAULT_FILE, timeSpan);
            }
        }
        /// <summary>
        /// Applies a reinstall allowance kept in HKCU INSTALL_COUNT: when the counter passes the
        /// trial allowance and the allowance is still above zero, the counter resets to 0 and the
        /// allowance drops by one. Example: INSTALL_COUNT 1, stored 604700, timeSpan 200 gives
        /// total 604900 &gt; 604800, so the file is zeroed, the count becomes 0 and the call
        /// returns true; the next overrun returns false.
        /// </summary>
        private bool Validate(string fileName, int timeSpan)
        {
            int total;
            try
            {
                if (File.Exists(fileName))
                {
                    // On the first run with an existing file, the allowance is set to 1, the
                    // counter is zeroed, and setRecordTryCount() then decrements the allowance to
                    // 0, so no reset is left afterwards.
                    if (!isExistRecordTryCount())
                    {
                        if (setRecordTryCount(1) && SetUsedSeconds(fileName, 0))
                        {
                            setRecordTryCount();
                        }
                    }
                    else
                    {
                        total = GetUsedSeconds(fileName);
                        total = total + timeSpan;

                        nlog.Debug(string.Format("u={0},r={1}", total, canTryDays * 24 * 60 * 60 - total));

                        // The allowance is reread on every call, so changes to the registry value
                        // take effect without restarting.
                        canInstallCount = getRecordTryCount();

                        if (total > canTryDays * 24 * 60 * 60)
                        {
                            if (canInstallCount < 1)
                            {
                                return false;
                            }

                            // If zeroing the file fails, control falls through and the over-limit
                            // total is written instead.
                            if (canInstallCount > 0 && SetUsedSeconds(fileName, 0))
                            {
                                setRecordTryCount();
                                return true;
                            }
                        }
                        // The total within the allowance is stored back; the registry mirror is
                        // not touched on this path.
                        SetUsedSeconds(fileName, total);
                    }
                }
                else
                {
                    // With the usage file missing, the allowance is reset to 1 and a zeroed file
                    // is created; GetUsedSeconds creates it and SetUsedSeconds then rewrites the
                    // same zero.
                    if (setRecordTryCount(1))
                    {
                        GetUsedSeconds(fileName);
                        SetUsedSeconds(fileName, 0);
                    }
                }
                return true;
            }
            catch (Exception error_1)
            {
                // Handles a marker mismatch the same way ValidateTime does and returns true; any
                // other failure returns false.
                if (error_1.Message == error_msg_1 || error_1.Message == error_msg_2)
                {
                    //进到这块表示不是正常安装，备份恢复进来，视为文件被恶意删除，需要跳过时间
                    string file = Business_DEFAULT_FILE;
                    TryDeleteFile(file);
                    string file1 = System_MACHINE_CODE_FILE;
                    TryDeleteFile(file1);

                    GetUsedSeconds(Business_DEFAULT_FILE);

                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// A missing file is a no-op; any other error from File.Delete propagates to the caller.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            File.Delete(filePath);
        }
        /// <summary>
        /// Swallows every exception, so callers cannot tell whether the file was removed.
        /// </summary>
        public static void TryDeleteFile(string filePath)
        {
            try
            {
                DeleteFile(filePath);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 试图读取当前系统的机器码 why 之所以设计成try系列那是因为，该方法一定不会出现异常
        /// </summary>
        /// <returns>本机机器码或空</returns>
        public string TryGetSystemMachineCode()
        {
            // Prefers the registry value, which TrySaveSystem_MACHINE_CODE stores unencrypted, and
            // otherwise unmasks the file and runs Decrypt on it. Both paths return the plain
            // machine code, and the method returns an empty string when neither source exists or
            // on any exception.
            try
            {
                string mcCode = TryGetSystem_MACHINE_CODE();
                if (!string.IsNullOrEmpty(mcCode))
                {
                    return mcCode;
                }
                string filePath = System_MACHINE_CODE_FILE;
                string sCode = string.Empty;
                if (File.Exists(filePath))
                {
                    sCode = Encoding.UTF8.GetString(Encode(File.ReadAllBytes(filePath)));
                    sCode = Decrypt(ECY_KEY, sCode);
                }
                return sCode;
            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns true if the value exists under either subkey. CreateSubKey opens the subkey for
        /// writing and creates it when it is missing, so an access failure under HKLM lands in the
        /// catch and reads as absent.
        /// </summary>
        private bool IsExistDWORD(string name)
        {
            try
            {
                using (RegistryKey root = Registry.LocalMachine)
                {
                    using (RegistryKey regsub = root.CreateSubKey(SwConfigSubKey))
                    {
                        if (regsub.GetValue(name) == null)
                        {
                            using (RegistryKey regsub1 = root.CreateSubKey(SwSubKey32))
                            {
                                if (regsub1.GetValue(name) == null)
                                {
                                    return false;
                                }

                                return true;
                            }
                        }

                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the value's text with int.TryParse, so a missing value, an unparsable value or an
        /// exception all give 0; callers treat 0 as having no value.
        /// </summary>
        private int GetDWORD(string name)
        {
            int count = 0;
            try
            {
                RegistryKey reg = Registry.LocalMachine;
                RegistryKey regsub = reg.CreateSubKey(SwConfigSubKey);
                if (regsub.GetValue(name) != null)
                {
                    string str = regsub.GetValue(name).ToString();
                    int.TryParse(str, out count);
                }
                else
                {
                    regsub = reg.CreateSubKey(SwSubKey32);
                    if (regsub.GetValue(name) != null)
                    {
                        string str = regsub.GetValue(name).ToString();
                        int.TryParse(str, out count);
                    }
                }
                regsub.Close();
                reg.Close();
            }
            catch
            {

            }
            return count;
        }
        /// <summary>
        /// An int passed to SetValue is stored as a DWORD; the value is written only under
        /// SwConfigSubKey, never under the fallback key.
        /// </summary>
        private bool SetDWORD(string name, int count = 0)
        {
            try
            {
                RegistryKey reg = Registry.LocalMachine;
                RegistryKey regsub = reg.CreateSubKey(SwConfigSubKey);
                regsub.SetValue(name, count);
                regsub.Close();
                reg.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads INSTALL_COUNT from HKCU and returns 0 when it is absent, unparsable or unreadable.
        /// </summary>
        private int getRecordTryCount()
        {
            int count = 0;
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                RegistryKey regsub = reg.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig");
                if (regsub.GetValue(INSTALL_COUNT) != null)
                {
                    string str = regsub.GetValue(INSTALL_COUNT).ToString();
                    int.TryParse(str, out count);
                }
                regsub.Close();
                reg.Close();
                return count;
            }
            catch
            {
                return count;
            }
        }
        /// <summary>
        /// Writes the current value minus one, so a value of 0 becomes -1; failures are swallowed.
        /// </summary>
        private void setRecordTryCount()
        {
            int count = getRecordTryCount();
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                RegistryKey regsub = reg.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig");
                regsub.SetValue(INSTALL_COUNT, count - 1);
                regsub.Close();
                reg.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Overwrites INSTALL_COUNT with the given value and returns false only if the registry
        /// write throws.
        /// </summary>
        private bool setRecordTryCount(int count)
        {
            try
            {
                RegistryKey reg = Registry.CurrentUser;
                RegistryKey regsub = reg.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig");
                regsub.SetValue(INSTALL_COUNT, count);
                regsub.Close();
                reg.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Distinguishes a stored 0 from an absent value, which getRecordTryCount cannot do.
        /// </summary>
        private bool isExistRecordTryCount()
        {
            try
            {
                using (RegistryKey reg = Registry.CurrentUser)
                {
                    using (RegistryKey regsub = reg.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig"))
                    {
                        return regsub.GetValue(INSTALL_COUNT) != null;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the counter from a masked usage file, and creates the file with a zero counter
        /// when it is missing. An empty or whitespace name selects the default file. A wrong length
        /// returns -1, a marker mismatch throws the tagged exceptions, and digits that cannot be
        /// parsed throw from Convert.
        /// </summary>
        private int GetUsedSeconds(string fileName = "")
        {
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                fileName = Business_DEFAULT_FILE;
            }
            string filePath = fileName;
            if (!File.Exists(filePath))
            {
                int usedSeconds = 0;
                using (FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] begin = Encode(BEGIN);
                    byte[] usedSecondsBytes = new byte[32];
                    byte[] end = Encode(END);

                    // usedSeconds is always 0 at this point, so only the d32 branch runs here.
                    if (usedSeconds < 0)
                    {
                        usedSecondsBytes = Encoding.ASCII.GetBytes(string.Format("{0:d31}", usedSeconds));
                    }
                    else
                    {
                        usedSecondsBytes = Encoding.ASCII.GetBytes(string.Format("{0:d32}", usedSeconds));
                    }
                    // Each part is masked separately, starting from offset 0 of both masks, and
                    // readers unmask each part on its own the same way; masking the whole record
                    // in one call would not match.
                    usedSecondsBytes = Encode(usedSecondsBytes);

                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Write(begin, 0, begin.Length);
                    stream.Flush();
                    stream.Write(usedSecondsBytes, 0, usedSecondsBytes.Length);
                    stream.Flush();
                    stream.Write(end, 0, end.Length);
                    stream.Flush();
                }
                nlog.Debug("register not exists,use seconds=" + usedSeconds);
                return usedSeconds;
            }
            else
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    if (stream.Length != END.Length + BEGIN.Length + 32)
                    {
                        return -1;
                    }

                    byte[] begin = new byte[BEGIN.Length];
                    byte[] usedSecondsBytes = new byte[32];
                    byte[] end = new byte[END.Length];

                    stream.Read(begin, 0, BEGIN.Length);
                    stream.Read(usedSecondsBytes, 0, 32);
                    stream.Read(end, 0, END.Length);

                    // Encode is a pure XOR, so applying it again to the stored bytes restores the
                    // plain markers and digits.
                    begin = Encode(begin);
                    usedSecondsBytes = Encode(usedSecondsBytes);
                    end = Encode(end);

                    // A mismatch throws instead of returning, so ValidateTime and Validate can run
                    // their tamper-recovery paths.
                    if (!SameBytes(end, END))
                    {
                        throw new Exception(error_msg_1);
                    }
                    if (!SameBytes(begin, BEGIN))
                    {
                        throw new Exception(error_msg_2);
                    }

                    // Leading zeros parse normally, so "000…0125" gives 125; a value beyond the
                    // int range throws OverflowException.
                    int usedSeconds = Convert.ToInt32(Encoding.ASCII.GetString(usedSecondsBytes));
                    nlog.Debug("register exists,use seconds=" + usedSeconds);
                    return usedSeconds;
                }
            }
        }
        /// <summary>
        /// A read-only variant: an empty or missing path returns 0 instead of creating a file, and
        /// it writes no log. The length check and the marker checks match GetUsedSeconds.
        /// </summary>
        private int GetUsedSeconds_filepath(string path)
        {
            if (string.IsNullOrEmpty(path.Trim()))
            {
                return 0;
            }
            string filePath = path;
            if (!File.Exists(filePath))
            {
                return 0;
            }
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
            {
                stream.Seek(0, SeekOrigin.Begin);
                if (stream.Length != END.Length + BEGIN.Length + 32)
                {
                    return -1;
                }

                byte[] begin = new byte[BEGIN.Length];
                byte[] usedSecondsBytes = new byte[32];
                byte[] end = new byte[END.Length];

                stream.Read(begin, 0, BEGIN.Length);
                stream.Read(usedSecondsBytes, 0, 32);
                stream.Read(end, 0, END.Length);

                begin = Encode(begin);
                usedSecondsBytes = Encode(usedSecondsBytes);
                end = Encode(end);

                if (!SameBytes(end, END))
                {
                    throw new Exception(error_msg_1);
                }
                if (!SameBytes(begin, BEGIN))
                {
                    throw new Exception(error_msg_2);
                }

                int usedSeconds = Convert.ToInt32(Encoding.ASCII.GetString(usedSecondsBytes));

                return usedSeconds;
            }
        }
        /// <summary>
        /// Writes a full 92-byte record from the start of the file, creating the file when needed,
        /// and returns false on an I/O failure. An empty name selects the default usage file.
        /// </summary>
        private bool SetUsedSeconds(string fileName, int seconds)
        {
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                fileName = Business_DEFAULT_FILE;
            }
            string filePath = fileName;
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] begin = Encode(BEGIN);
                    byte[] usedSecondsBytes = new byte[32];
                    byte[] end = Encode(END);

                    // The field must stay exactly 32 characters: d32 pads 125 to 29 zeros followed
                    // by "125", and for a negative value d31 adds the minus sign, so -5 becomes
                    // "-" plus 31 digits.
                    if (seconds < 0)
                    {
                        usedSecondsBytes = Encoding.ASCII.GetBytes(string.Format("{0:d31}", seconds));
                    }
                    else
                    {
                        usedSecondsBytes = Encoding.ASCII.GetBytes(string.Format("{0:d32}", seconds));
                    }
                    usedSecondsBytes = Encode(usedSecondsBytes);

                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Write(begin, 0, begin.Length);
                    stream.Write(usedSecondsBytes, 0, usedSecondsBytes.Length);
                    stream.Write(end, 0, end.Length);

                    return true;
                }
            }
            catch (Exception error)
            {
                if (error.Message == error_msg_1 || error.Message == error_msg_2)
                {
                    //进到这块表示不是正常安装，备份恢复进来，视为文件被恶意删除，需要跳过时间
                    string file = Business_DEFAULT_FILE;
                    TryDeleteFile(file);
                    string file1 = System_MACHINE_CODE_FILE;
                    TryDeleteFile(file1);

                    GetUsedSeconds(Business_DEFAULT_FILE);

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the registered seconds. A wrong length gives -1, and a missing file or a marker
        /// mismatch gives 0 without throwing, unlike GetUsedSeconds. An empty or whitespace path
        /// selects Server_Duration_FILE.
        /// </summary>
        private int GetRegisterDuration(string filePath="")
        {
            int regeditKeyCount = 0;

            string finalFilePath = Server_Duration_FILE;
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                finalFilePath = filePath;
            }

            if (File.Exists(finalFilePath))
            {
                using (FileStream stream = new FileStream(finalFilePath, FileMode.Open, FileAccess.Read))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    if (stream.Length != END.Length + BEGIN.Length + 32)
                    {
                        return -1;
                    }

                    byte[] begin = new byte[BEGIN.Length];
                    byte[] usedSecondsBytes = new byte[32];
                    byte[] end = new byte[END.Length];

                    stream.Read(begin, 0, BEGIN.Length);
                    stream.Read(usedSecondsBytes, 0, 32);
                    stream.Read(end, 0, END.Length);

                    begin = Encode(begin);
                    usedSecondsBytes = Encode(usedSecondsBytes);
                    end = Encode(end);

                    if (!SameBytes(end, END))
                    {
                        return regeditKeyCount;
                    }
                    if (!SameBytes(begin, BEGIN))
                    {
                        return regeditKeyCount;
                    }

                    regeditKeyCount = Convert.ToInt32(Encoding.ASCII.GetString(usedSecondsBytes));

                    return regeditKeyCount;

                }
            }
            return regeditKeyCount;
        }
        /// <summary>
        /// Uses the same three-part layout as SetUsedSeconds, but always formats with d32; it
        /// returns false on any exception.
        /// </summary>
        private bool SaveRegisterDuration(int seconds)
        {
            try
            {
                using (FileStream stream = new FileStream(Server_Duration_FILE, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] begin = Encode(BEGIN);
                    byte[] usedSecondsBytes = new byte[32];
                    byte[] end = Encode(END);

                    usedSecondsBytes = Encoding.ASCII.GetBytes(string.Format("{0:d32}", seconds));
                    usedSecondsBytes = Encode(usedSecondsBytes);

                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Write(begin, 0, begin.Length);
                    stream.Write(usedSecondsBytes, 0, usedSecondsBytes.Length);
                    stream.Write(end, 0, end.Length);

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Compares the lengths first and then each byte, returning at the first difference.
        /// </summary>
        private bool SameBytes(byte[] lhs, byte[] rhs)
        {
            if (lhs.Length != rhs.Length)
            {
                return false;
            }

            for (int i = 0; i < lhs.Length; ++i)
            {
                if (lhs[i] != rhs[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// XORs each byte with two repeating masks whose indices wrap independently, so the output
        /// length equals the input length and applying the method twice restores the input. If the
        /// masks were 4 and 3 bytes long, byte 5 would use QIHANGMEDIA[1] and AUTHORS[2].
        /// </summary>
        private byte[] Encode(byte[] data)
        {
            int j = 0;
            int i1 = 0;
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ QIHANGMEDIA[j] ^ AUTHORS[i1]);
                j++;
                i1++;
                j %= QIHANGMEDIA.Length;
                i1 %= AUTHORS.Length;
            }
            return result;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool SetInstallCount()
        {
            return true;
        }

        //##########################################################密钥认证部分
        /// <summary>
        /// 获取机器碼
        /// </summary>
        /// <returns>成功返回机器码,失敗返回""</returns>
        public string GetSignature()
        {
            // Returns the encrypted machine code. An existing file is unmasked and its text
            // returned as it is. Otherwise the code comes from the registry or, failing that, a
            // new GUID; it is stored plain in the registry, then encrypted, masked and written to
            // the file. Any exception yields an empty string.
            lock (this)
            {
                try
                {
                    string filePath = System_MACHINE_CODE_FILE;
                    string sCode = string.Empty;
                    if (File.Exists(filePath))
                    {
                        sCode = Encoding.UTF8.GetString(Encode(File.ReadAllBytes(filePath)));
                    }
                    else
                    {
                        NTrace.LogAppMessage("Server", "BBBB");
                        string mcCode = TryGetSystem_MACHINE_CODE();
                        if (string.IsNullOrEmpty(mcCode))
                        {
                            // Removing the dashes from the default GUID format leaves 32
                            // hexadecimal characters.
                            mcCode = Guid.NewGuid().ToString().Replace("-", "");
                        }
                        // The result of the registry write is ignored, so the code is still
                        // encrypted and written to the file if saving fails.
                        TrySaveSystem_MACHINE_CODE(mcCode);
                        NTrace.LogAppMessage("Server", "BBBB===>{0}", mcCode);
                        sCode = mcCode;
                        sCode = Encrypt(ECY_KEY, sCode);//加密机器码

                        File.WriteAllBytes(filePath, Encode(Encoding.UTF8.GetBytes(sCode)));
                    }
                    return sCode;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// 激活系统
        /// </summary>
        /// <param name="registerCode"></param>
        /// <returns></returns>
        public bool SetSignature(string registerCode)
        {
            // A register code is accepted only when its decrypted text is the decrypted machine
            // code followed by a decimal count of seconds. Example: machine code "ab12" and
            // decrypted register code "ab12864000" grant 864000 seconds, which is 10 days. Both
            // usage stores are then zeroed, the duration is written to its file and to the
            // registry, and the trial flag is set to 0.
            lock (this)
            {
                try
                {
                    //获取机器码
                    string code = GetSignature();
                    // The registry copy is removed right after it is read, before the check, so it
                    // is gone even when the code is rejected. Once the file is also deleted below,
                    // the next GetSignature call generates a fresh code.
                    DeleteSystem_MACHINE_CODE();
                    //解密使用系统码
                    code = Decrypt(ECY_KEY, code);
                    //解密注册码
                    registerCode = Decrypt(ECY_KEY, registerCode);
                    if (!registerCode.StartsWith(code))
                    {
                        return false;
                    }
                    // A suffix that is not numeric or is empty makes int.Parse throw, and the
                    // catch turns that into false before anything has been written.
                    int.Parse(registerCode.Substring(code.Length));
                    var registerContext = registerCode.Substring(code.Length);
                    int count = int.Parse(registerContext);

                    //重置使用时间文件
                    SetUsedSeconds(Business_DEFAULT_FILE, 0);
                    //重置注册表中的使用时间
                    SetDWORD(USED_SECONDS, 0);

                    //写文件写入注册时长
                    SaveRegisterDuration(count);
                    //写注册表也写入注册时长
                    SetDWORD(REGISTER_DURATION, count);

                    // Setting this to 0 closes the trial path in ValidateTime and
                    // ValidateAvailable.
                    SetDWORD(PROBATION_COUNT, 0);

                    string file1 = System_MACHINE_CODE_FILE;
                    if (File.Exists(file1))
                    {
                        File.Delete(file1);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Formats the usage counter as "days hh:mm:ss"; for example, 90061 seconds gives "1
        /// 01:01:01". Math.Abs turns the -1 length result into 1 second. A missing default file is
        /// created, and a marker mismatch yields an empty string.
        /// </summary>
        public string GetTime()
        {
            try
            {
                int seconds = Math.Abs(GetUsedSeconds(Business_DEFAULT_FILE));
                TimeSpan time = TimeSpan.FromSeconds(seconds);
                return string.Format("{0} {1:00}:{2:00}:{3:00}", time.Days, time.Hours, time.Minutes, time.Seconds);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Returns the remaining registered or trial time, not the used time, in the same format;
        /// it returns "0" when no time is available and an empty string for an empty path or on any
        /// exception.
        /// </summary>
        public string GetTime_webtime(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return "";
                }
                var isRegistered = this.ValidateRegister();

                int currentUsed = 0;
                var available = this.ValidateAvailable(isRegistered, out currentUsed);
                if (!available)
                {
                    return "0";
                }
                TimeSpan time = TimeSpan.FromSeconds(currentUsed);
                return string.Format("{0} {1:00}:{2:00}:{3:00}", time.Days, time.Hours, time.Minutes, time.Seconds);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Writes the raw record bytes to a temporary file from FileHelper so the file-based parser
        /// can read them, and removes that file in the finally block. It returns an empty string
        /// for a wrong record, a marker mismatch or any other failure.
        /// </summary>
        public string GetTime_Apptime(byte[] pathBytes)
        {
            try
            {
                string file = FileHelper.GetTempFile();
                try
                {
                    File.WriteAllBytes(file, pathBytes);
                    int seconds = Math.Abs(GetUsedSeconds_filepath(file));
                    TimeSpan time = TimeSpan.FromSeconds(seconds);
                    return string.Format("{0} {1:00}:{2:00}:{3:00}", time.Days, time.Hours, time.Minutes, time.Seconds);
                }
                finally
                {
                    FileHelper.DeleteFile(file);
                }
            }
            catch
            {
                return "";
            }
        }
        #region 加解密

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="key">密匙</param>
        /// <param name="enString">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string Encrypt(string key, string enString)
        {
            // XORs each UTF-8 byte with the low byte of key[j] and with AUTHORS[i1]; both indices
            // wrap independently. Decrypt runs exactly the same loop.
            int j = 0;
            int i1 = 0;
            byte[] input = Encoding.UTF8.GetBytes(enString);
            byte[] output = new byte[input.Length];
            for (int i = 0; i < input.Length; ++i)
            {
                output[i] = (byte)(input[i] ^ key[j] ^ AUTHORS[i1]);
                ++j;
                ++i1;
                j %= key.Length;
                i1 %= AUTHORS.Length;
            }

            return Encoding.UTF8.GetString(output);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="key">密匙</param>
        /// <param name="deString">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public string Decrypt(string key, string deString)
        {
            // This is the same operation as Encrypt, byte for byte, applied to the UTF-8 bytes of
            // deString.
            int j = 0;
            int i1 = 0;
            byte[] input = Encoding.UTF8.GetBytes(deString);
            byte[] output = new byte[input.Length];
            for (int i = 0; i < input.Length; ++i)
            {
                output[i] = (byte)(input[i] ^ key[j] ^ AUTHORS[i1]);
                ++j;
                ++i1;
                j %= key.Length;
                i1 %= AUTHORS.Length;
            }

            return Encoding.UTF8.GetString(output);
        }
        #endregion
        #region 增加的机器码


        /// <summary>
        /// Looks up, through Register, a value named after the machine-code file name, first under
        /// SwConfigSubKey and then under SwSubKey32. It returns the first value that is not null as
        /// text, or an empty string when neither has one.
        /// </summary>
        private static string TryGetSystem_MACHINE_CODE()
        {
            string systemMachineStringName = System_MACHINE_CODE_FILE_NAME;
            Register lmKey = new Register(SwConfigSubKey, RegDomain.LocalMachine);
            lmKey.RegeditKey = systemMachineStringName;
            object lmObj = lmKey.ReadRegeditKey(systemMachineStringName);
            if (lmObj != null)
            {
                return lmObj.ToString();
            }
            Register usKey = new Register(SwSubKey32, RegDomain.LocalMachine);
            usKey.RegeditKey = systemMachineStringName;
            object usObj = usKey.ReadRegeditKey(systemMachineStringName);
            if (usObj != null)
            {
                return usObj.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the plain machine code as a string value under the Swconfig subkey and passes on
        /// the result of WriteRegeditKey.
        /// </summary>
        private static bool TrySaveSystem_MACHINE_CODE(string mcCode)
        {
            string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig";
            string systemMachineStringName = System_MACHINE_CODE_FILE_NAME;
            Register us = new Register(subKey, RegDomain.LocalMachine);
            us.RegeditKey = systemMachineStringName;
            bool retI = us.WriteRegeditKey(systemMachineStringName, mcCode, RegValueKind.String);
            return retI;
        }

        /// <summary>
        /// Removes the plain machine-code value that TrySaveSystem_MACHINE_CODE wrote; only the
        /// first subkey is targeted.
        /// </summary>
        private static bool DeleteSystem_MACHINE_CODE()
        {
            string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig";
            Register us = new Register(subKey, RegDomain.LocalMachine);
            return us.DeleteRegeditKey(System_MACHINE_CODE_FILE_NAME);
        }
        #endregion

    }
}
