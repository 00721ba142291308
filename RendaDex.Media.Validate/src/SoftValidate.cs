/*
 * Tracks trial usage and registration with two small files beside the executing assembly and with
 * registry values. The counter file is an XOR-masked record of the BEGIN marker, a 32-character
 * ASCII decimal count of used seconds, and the END marker. Validate unmasks it, checks both
 * markers, adds the caller's seconds, writes it back and compares the total with the trial limit.
 * IsExpired first creates or rebuilds that record from an install timestamp in the registry. The
 * signature file holds a masked machine signature: GetSignature creates it on first use,
 * IsRegistered checks it by RSA against machine codes with the public key the static constructor
 * loads, and SetSignature turns a register code into a counter adjustment.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Validate
{
    public static class SoftValidate
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Trial length in days; 15 * 24 * 60 * 60 = 1,296,000 seconds is the limit Validate
        /// compares against and SetSignature adds back.
        /// </summary>
        private static int days = 15;

        /// <summary>
        /// Set once by the static constructor from the PublicKey file; if that file is absent it
        /// stays empty, and VerifyHash then fails inside its try and returns false.
        /// </summary>
        private static string PUBLIC_KEY = "";
        /// <summary>
        /// Counter file name, resolved against the assembly folder; used whenever a caller passes
        /// an empty or blank name.
        /// </summary>
        private static readonly string BUSINESS_DEFAULT_FILE = "Media.Business.dll";//静态文件名
        /// <summary>
        /// Name of the registry value under HKCU Swconfig whose integer divides the trial length in
        /// ValidateByReg.
        /// </summary>
        private static readonly string INSTALL_COUNT = "8D9E71BD-347F-414A-854A-311F77DF0E97";
        /// <summary>
        /// Signature file name, read and written only in masked form through Encode.
        /// </summary>
        private static readonly string SYSTEM_MACHINE_CODE = "Media.System.dll";
        /// <summary>
        /// Key string that Encrypt and Decrypt cycle through, together with AUTHORS.
        /// </summary>
        private static readonly string ECY_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Runs before any member is first used, so PUBLIC_KEY is loaded before IsRegistered needs
        /// it.
        /// </summary>
        static SoftValidate()
        {
            PUBLIC_KEY = GetPublicKey();
        }

        /// <summary>
        /// The counter file must be exactly BEGIN, then 32 count bytes, then END, all masked; with
        /// these marker lengths that is 32 + 32 + 28 = 92 bytes.
        /// </summary>
        private static readonly byte[] BEGIN = Encoding.UTF8.GetBytes("00112233445566789101283899288309");
        private static readonly byte[] END = Encoding.UTF8.GetBytes("1038130841038138883892387737");
        /// <summary>
        /// The two repeating XOR keys used by Encode; AUTHORS is also used by Encrypt and Decrypt.
        /// </summary>
        private static readonly byte[] QIHANGMEDIA = Encoding.UTF8.GetBytes("XOR_KEY_PLACEHOLDER");
        private static readonly byte[] AUTHORS = Encoding.UTF8.GetBytes("XOR_SALT_PLACEHOLDER");

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        private static object lckObj1 = new object();
        /// <summary>
        /// lckObj1 guards Validate(int) and this one guards getRemainSencond.
        /// </summary>
        private static object lckObj2 = new object();
        /// <summary>
        /// Checks the default counter file under lckObj1, so two callers through this overload do
        /// not interleave their read and write of the file.
        /// </summary>
        public static bool Validate(int timeSpan)
        {
            lock (lckObj1)
            {
                return Validate(BUSINESS_DEFAULT_FILE, timeSpan);
            }
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static bool Validate(string fileName, int timeSpan)
        {
            // A null name throws here, before the try; an empty or blank name falls back to the
            // default counter file.
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                fileName = BUSINESS_DEFAULT_FILE;
            }

            // Resolved against the executing assembly's folder, not the current directory.
            string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            if (!File.Exists(filePath))
            {
                return false;
            }
            FileStream fs = null;
            try
            {
                // ReadWrite is needed because the updated count is written back into the same
                // file.
                fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                fs.Seek(0, SeekOrigin.Begin);
                // Any other length is treated as invalid, and false is returned without changing
                // the file.
                if (fs.Length != (END.Length + BEGIN.Length + 32))
                {
                    return false;
                }
                byte[] begin = new byte[BEGIN.Length];
                byte[] time = new byte[32];
                byte[] end = new byte[END.Length];

                fs.Read(begin, 0, BEGIN.Length);
                fs.Read(time, 0, 32);
                fs.Read(end, 0, END.Length);

                // Encode XORs with repeating keys, so applying it to masked bytes unmasks them.
                begin = Encode(begin);
                time = Encode(time);
                end = Encode(end);
                // Both markers must match after unmasking; otherwise the file is not a counter
                // record and false is returned.
                if (!SameBytes(end, END))
                {
                    return false;
                }
                if (!SameBytes(begin, BEGIN))
                {
                    return false;
                }

                // The count is zero-padded ASCII decimal; text that is not a number or does not
                // fit an int throws, and the catch returns false.
                int span = Convert.ToInt32(Encoding.ASCII.GetString(time));
                // timeSpan may be negative; SetSignature passes a negative value to grant time.
                // Example: stored 100 plus 30 gives 130.
                span += timeSpan;
                // A negative count uses 31 digits so the minus sign makes 32 characters: -5
                // becomes "-" followed by 30 zeros and "5", and the record stays 92 bytes.
                if (span < 0)
                {
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d31}", span));
                }
                else
                {
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", span));
                }
                // Masking again before writing keeps the file in the same form it was read in.
                begin = Encode(begin);
                time = Encode(time);
                end = Encode(end);

                // Writing from offset 0 overwrites the record in place; its length does not
                // change, so no truncation is needed.
                fs.Seek(0, SeekOrigin.Begin);
                fs.Write(begin, 0, begin.Length);
                fs.Write(time, 0, time.Length);
                fs.Write(end, 0, end.Length);

                // Compared after the write, so the added seconds are stored even when false is
                // returned. With 15 days, 1,296,000 still passes and 1,296,001 fails.
                if (span > (days * 24 * 60 * 60))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                // Any I/O, parsing or access error counts as not valid.
                return false;
            }
            finally
            {
                // Closing in finally releases the handle on every return path, including the early
                // returns.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Same read, add and write-back as Validate(string, int), but the limit uses the days
        /// parameter rather than the static field and is divided by an install count read from the
        /// registry.
        /// </summary>
        public static bool ValidateByReg(string regKey, string fileName, int days, int timeSpan)
        {
            if (string.IsNullOrEmpty(fileName.Trim()))
            {
                fileName = BUSINESS_DEFAULT_FILE;
            }

            string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
            if (!File.Exists(filePath))
            {
                return false;
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                fs.Seek(0, SeekOrigin.Begin);
                if (fs.Length != (END.Length + BEGIN.Length + 32))
                {
                    return false;
                }
                byte[] begin = new byte[BEGIN.Length];
                byte[] time = new byte[32];
                byte[] end = new byte[END.Length];

                fs.Read(begin, 0, BEGIN.Length);
                fs.Read(time, 0, 32);
                fs.Read(end, 0, END.Length);

                begin = Encode(begin);
                time = Encode(time);
                end = Encode(end);
                if (!SameBytes(end, END))
                {
                    return false;
                }
                if (!SameBytes(begin, BEGIN))
                {
                    return false;
                }

                int span = Convert.ToInt32(Encoding.ASCII.GetString(time));
                span += timeSpan;
                if (span < 0)
                {
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d31}", span));
                }
                else
                {
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", span));
                }
                begin = Encode(begin);
                time = Encode(time);
                end = Encode(end);

                fs.Seek(0, SeekOrigin.Begin);
                fs.Write(begin, 0, begin.Length);
                fs.Write(time, 0, time.Length);
                fs.Write(end, 0, end.Length);

                // Stays 1 when the registry value is absent; if the value is present but not an
                // integer, TryParse leaves 0, the division below throws, and the catch returns
                // false.
                int installCount = 1;
                RegistryKey lm = Registry.CurrentUser;
                // CreateSubKey opens the key, or creates it if it does not exist.
                RegistryKey install = lm.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Swconfig");
                if (install.GetValue(INSTALL_COUNT) != null)
                {
                    string value = install.GetValue(INSTALL_COUNT).ToString();
                    int.TryParse(value, out installCount);
                }
                install.Close();
                lm.Close();

                // Integer division: with days 15 and installCount 3 the limit is 1,296,000 / 3 =
                // 432,000 seconds.
                if (span > (days * 24 * 60 * 60 / installCount))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Returns the stored seconds count without changing it. A missing file, a wrong length,
        /// bad markers or any error all give 0, the same as a fresh count.
        /// </summary>
        private static int getRemainSencond(string fileName)
        {
            lock (lckObj2)
            {
                if (string.IsNullOrEmpty(fileName.Trim()))
                {
                    fileName = BUSINESS_DEFAULT_FILE;
                }

                string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
                if (!File.Exists(filePath))
                {
                    return 0;
                }
                FileStream fs = null;
                try
                {
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
                    fs.Seek(0, SeekOrigin.Begin);
                    if (fs.Length != (END.Length + BEGIN.Length + 32))
                    {
                        return 0;
                    }
                    byte[] begin = new byte[BEGIN.Length];
                    byte[] time = new byte[32];
                    byte[] end = new byte[END.Length];

                    fs.Read(begin, 0, BEGIN.Length);
                    fs.Read(time, 0, 32);
                    fs.Read(end, 0, END.Length);

                    begin = Encode(begin);
                    time = Encode(time);
                    end = Encode(end);
                    if (!SameBytes(end, END))
                    {
                        return 0;
                    }
                    if (!SameBytes(begin, BEGIN))
                    {
                        return 0;
                    }

                    int span = Convert.ToInt32(Encoding.ASCII.GetString(time));
                    return span;
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same read as getRemainSencond, but the path is used exactly as given rather than
        /// resolved against the assembly folder, and no lock is taken.
        /// </summary>
        public static int GetRemainSecond(string file)
        {
            if (!File.Exists(file))
            {
                return 0;
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite);
                fs.Seek(0, SeekOrigin.Begin);
                if (fs.Length != (END.Length + BEGIN.Length + 32))
                {
                    return 0;
                }
                byte[] begin = new byte[BEGIN.Length];
                byte[] time = new byte[32];
                byte[] end = new byte[END.Length];

                fs.Read(begin, 0, BEGIN.Length);
                fs.Read(time, 0, 32);
                fs.Read(end, 0, END.Length);

                begin = Encode(begin);
                time = Encode(time);
                end = Encode(end);
                if (!SameBytes(end, END))
                {
                    return 0;
                }
                if (!SameBytes(begin, BEGIN))
                {
                    return 0;
                }

                int span = Convert.ToInt32(Encoding.ASCII.GetString(time));
                return span;
            }
            catch
            {
                return 0;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Compares lengths first, then bytes in order, and returns false at the first mismatch.
        /// </summary>
        private static bool SameBytes(byte[] lhs, byte[] rhs)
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
        /// Each byte is XORed with one byte of each key, and the two key indexes wrap
        /// independently. Because XOR twice cancels out, Encode(Encode(x)) equals x, so the same
        /// method both masks and unmasks.
        /// </summary>
        private static byte[] Encode(byte[] data)
        {
            int index = 0;
            int start = 0;
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ QIHANGMEDIA[index] ^ AUTHORS[start]);
                index++;
                start++;
                index %= QIHANGMEDIA.Length;
                start %= AUTHORS.Length;
            }
            return result;
        }

        /// <summary>
        /// MD5 gives 16 bytes, so the Base64 result is always 24 characters, padding included.
        /// </summary>
        public static string GetCode(string input)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] buffer = Encoding.UTF8.GetBytes(input);
                byte[] hashArray = md5.ComputeHash(buffer);
                return Convert.ToBase64String(hashArray);
            }
        }

        /// <summary>
        /// The MAC-based code is tried first and the CPU-based code only if that fails; either
        /// match counts as registered. GetSignature may create the signature file as a side effect.
        /// </summary>
        public static bool IsRegistered(string machineCodeMac, string machineCodeCpu)
        {
            log.Debug("SoftValidate.IsRegistered()");

            string decryptString = GetSignature();
            log.Debug("GetSignature() done");

            bool ret = VerifyHash(PUBLIC_KEY, decryptString, machineCodeMac);
            if (!ret)
            {
                ret = VerifyHash(PUBLIC_KEY, decryptString, machineCodeCpu);
            }
            log.Debug("VerityHash() = {0}", ret);

            return ret;
        }

        /// <summary>
        /// Reads and unmasks the signature file. If the file is missing, it makes a
        /// 32-hex-character GUID string, encrypts it with ECY_KEY and stores it masked. Any error
        /// returns an empty string.
        /// </summary>
        public static string GetSignature()
        {
            try
            {
                string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SYSTEM_MACHINE_CODE);
                string signature = string.Empty;
                if (File.Exists(file))
                {
                    signature = Encoding.UTF8.GetString((Encode(File.ReadAllBytes(file))));
                }
                else
                {
                    signature = System.Guid.NewGuid().ToString().Replace("-", "");
                    signature = Encrypt(ECY_KEY, signature);
                    File.WriteAllBytes(file, Encode(Encoding.UTF8.GetBytes(signature)));
                }

                return signature;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes only when the code differs from the current signature, storing it masked the way
        /// GetSignature reads it.
        /// </summary>
        public static void Update(string registerCode)
        {
            string signature = GetSignature();
            if (signature != registerCode)
            {
                string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SYSTEM_MACHINE_CODE);
                File.WriteAllBytes(file, Encode(Encoding.UTF8.GetBytes(registerCode)));
            }
        }

        /// <summary>
        /// The decrypted register code must start with the decrypted current signature, and the
        /// rest must be an integer N of seconds. The count then becomes remain − (N − 1,296,000 +
        /// remain) = 1,296,000 − N. Example: N = 2,592,000 stores −1,296,000, which leaves
        /// 2,592,000 seconds before the limit.
        /// </summary>
        public static bool SetSignature(string registerCode)
        {
            try
            {
                string origString = GetSignature();

                // Read before the adjustment so the adjustment can cancel it out; 0 if unreadable.
                int remainSecond = getRemainSencond(BUSINESS_DEFAULT_FILE);

                origString = Decrypt(ECY_KEY, origString);
                registerCode = Decrypt(ECY_KEY, registerCode);

                // The prefix check ties the code to this machine's current signature.
                if (!registerCode.StartsWith(origString))
                {
                    return false;
                }

                // A suffix that is not a number throws, and the outer catch returns false.
                int sencondCount = int.Parse(registerCode.Substring(origString.Length));

                sencondCount -= (days * 24 * 60 * 60);//试用天数
                sencondCount += remainSecond;
                Validate(-1 * sencondCount);

                // Deleting the file makes the next GetSignature create a new signature; a failed
                // delete is ignored and true is still returned.
                try
                {
                    string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SYSTEM_MACHINE_CODE);
                    File.Delete(file);
                }
                catch
                { }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reconciles the counter file with the install timestamp under HKLM, then returns the
        /// opposite of Validate with 30 added seconds, so every call uses trial time. If neither
        /// exists, the timestamp is set to now and the count to zero. If only the timestamp exists,
        /// the count is rebuilt from whole days. If only the file exists, both are reset. If both
        /// exist, neither is changed.
        /// </summary>
        public static bool IsExpired()
        {
            string installfile = SoftValidate.BUSINESS_DEFAULT_FILE;
            string path = Path.Combine(FileHelper.AssemblyFolder, installfile);
            RegistryKey keyLM = Registry.LocalMachine;
            RegistryKey keyInstall = null;
            try
            {
                keyInstall = keyLM.CreateSubKey(@"SOFTWARE\MediaPlayer\Setting");
            }
            catch
            {
                NTrace.LogAppError("Player", "创建注册表项失败");
            }
            if (keyInstall == null)
            {
                // When the key cannot be opened or created, the result is expired.
                return true;
            }
            object objInstall = keyInstall.GetValue("install");
            // These refer to the static arrays, which are not changed because Encode returns new
            // arrays.
            byte[] begin = BEGIN;
            byte[] end = END;
            if (!File.Exists(path) && objInstall == null)
            {//试用时间修改
                keyInstall.SetValue("install", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);
                // Zero formatted as 32 digits keeps the record at 92 bytes.
                byte[] time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", 0));
                List<byte> content = new List<byte>();
                content.AddRange(Encode(begin));
                content.AddRange(Encode(time));
                content.AddRange(Encode(end));
                File.WriteAllBytes(path, content.ToArray());
            }
            else if (!File.Exists(path) && objInstall != null)
            {
                DateTime installDate = DateTime.MinValue;
                byte[] time;
                // The stored text must match the exact format written above, parsed with the
                // current culture; otherwise the count restarts at 0.
                if (objInstall != null && DateTime.TryParseExact(objInstall.ToString(), "yyyy-MM-dd HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out installDate))
                {
                    int sub = 0;
                    TimeSpan ts = DateTime.Now - installDate;
                    // Truncated to whole days: 3 days 20 hours gives 3, which is 259,200 seconds.
                    sub = (int)ts.TotalDays;
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", sub * 24 * 60 * 60));
                }
                else
                {
                    time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", 0));
                }
                List<byte> content = new List<byte>();
                content.AddRange(Encode(begin));
                content.AddRange(Encode(time));
                content.AddRange(Encode(end));
                File.WriteAllBytes(path, content.ToArray());
            }
            else if (File.Exists(path) && objInstall == null)
            {//没有注册表权限重装
                keyInstall.SetValue("install", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);

                byte[] time = Encoding.ASCII.GetBytes(string.Format("{0:d32}", 0));
                List<byte> content = new List<byte>();
                content.AddRange(Encode(begin));
                content.AddRange(Encode(time));
                content.AddRange(Encode(end));
                File.WriteAllBytes(path, content.ToArray());
            }

            return !SoftValidate.Validate(SoftValidate.BUSINESS_DEFAULT_FILE, 30);
        }

        #region 挖来的公共代码

        /// <summary>
        /// key[index] is a char XORed into an int and then cast to byte, so only the low byte of
        /// each key character takes effect; the result bytes are turned into text as UTF-8.
        /// </summary>
        private static string Encrypt(string key, string enString)
        {
            int index = 0;
            int start = 0;
            byte[] data = Encoding.UTF8.GetBytes(enString);
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key[index] ^ AUTHORS[start]);
                index++;
                start++;
                index %= key.Length;
                start %= AUTHORS.Length;
            }
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Both strings are Base64. The signature is checked over the machine-code bytes with SHA1,
        /// and any parse or format error gives false.
        /// </summary>
        private static bool VerifyHash(string xmlPublicKey, string decryptString, string machineCode)
        {
            bool Success = false;
            try
            {
                System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
                RSA.FromXmlString(xmlPublicKey);

                byte[] DataToVerify;
                DataToVerify = Convert.FromBase64String(machineCode);

                byte[] SignedData;
                SignedData = Convert.FromBase64String(decryptString);
                Success = RSA.VerifyData(DataToVerify, "SHA1", SignedData);
            }
            catch
            { }
            return Success;
        }

        /// <summary>
        /// Encrypts the UTF-16 bytes of the text with PKCS#1 v1.5 padding, since the false argument
        /// means no OAEP, and returns Base64; RSADecrypt below reverses these steps.
        /// </summary>
        private static string RSAEncrypt(string xmlPublicKey, string decryptString)
        {
            string Result = null;
            System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
            RSA.FromXmlString(xmlPublicKey);

            byte[] encryptedBytes = System.Text.Encoding.Unicode.GetBytes(decryptString);
            encryptedBytes = RSA.Encrypt(encryptedBytes, false);
            Result = Convert.ToBase64String(encryptedBytes);
            return Result;
        }

        public static string RSADecrypt(string xmlPrivateKey, string decryptString)
        {
            string Result = null;
            System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
            RSA.FromXmlString(xmlPrivateKey);
            byte[] descryptedBytes = Convert.FromBase64String(decryptString);
            descryptedBytes = RSA.Decrypt(descryptedBytes, false);
            Result = new System.Text.UnicodeEncoding().GetString(descryptedBytes);
            return Result;
        }

        /// <summary>
        /// Runs the same XOR steps as Encrypt.
        /// </summary>
        private static string Decrypt(string key, string deString)
        {
            int index = 0;
            int start = 0;
            byte[] data = Encoding.UTF8.GetBytes(deString);
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ key[index] ^ AUTHORS[start]);
                index++;
                start++;
                index %= key.Length;
                start %= AUTHORS.Length;
            }
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Reads the whole file as the key XML, or returns an empty string if the file does not
        /// exist.
        /// </summary>
        private static string GetPublicKey()
        {
            string PUBLIC_KEY = string.Empty;
            string publicKeyFile = Path.Combine(FileHelper.AssemblyFolder, "PublicKey");
            if (File.Exists(publicKeyFile))
            {
                PUBLIC_KEY = File.ReadAllText(publicKeyFile);
            }
            return PUBLIC_KEY;
        }

        #endregion
    }
}
