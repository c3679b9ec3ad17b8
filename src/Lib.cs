/*
 * Stores a password-keyed personal note store under the user's Personal folder. A Config folder
 * holds pinfo.mem (password check, secret question, recovery copy) and alarm.mem, and a Data
 * folder holds one encrypted .mem file per note, nested in folders for tree paths. The constructor
 * sets the static paths, and AuthCheck sets the static key from the typed password. Note writes
 * and reads use that key, so a Lib must be built and AuthCheck called before AddBasic, AddTree or
 * FileReader. GetSecretQues and RecoverPwd work without the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Mem
{
    class Lib
    {
        /// <summary>
        /// Fixed key for the secret question, which must be readable before any password is typed,
        /// and for pinfo.mem files in the layout AuthCheck converts.
        /// </summary>
        private const string PwdKey = "Mem";
        /// <summary>
        /// Static but set by the instance constructor, so they stay null until the first Lib is
        /// built; each later Lib sets the same values.
        /// </summary>
        private static string root, data_root,config_root;
        public static string AppName = "Recall-P";
        public static int TrialNodeLimit = 15;
        public static bool IsTrial = true;
        /// <summary>
        /// Set by AuthCheck to the typed password, even when the check fails, and used as the key
        /// for every note written by Add and read by FileReader.
        /// </summary>
        private static string key;

        public Lib()
        {
            // If Personal resolves to D:\Docs, root is D:\Docs\ followed by AppName, with Data and
            // Config beneath it.
            root = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + AppName;
            data_root = root + @"\Data";
            config_root = root + @"\Config";
        }
        
        public string GetSecretQues()
        {
            string path = config_root + @"\pinfo.mem";
            StreamReader sr = new StreamReader(path);
            // Skips the password check on line one to reach the question on line two.
            sr.ReadLine();
            string ques = EncryptLib.Decrypt(PwdKey, sr.ReadLine(), true);

            sr.Close();
            return ques;
        }

        /// <summary>
        /// Returns the stored password when ques equals the stored question and ans opens the
        /// recovery copy, otherwise an empty string.
        /// </summary>
        public string RecoverPwd(string ques, string ans)
        {
            string path = config_root + @"\pinfo.mem";
            StreamReader sr = new StreamReader(path);
            string cPwd = sr.ReadLine();
            string question = EncryptLib.Decrypt(PwdKey, sr.ReadLine(), true);
            string answer = sr.ReadLine();
            
            sr.Close();

            string pwd = "";
            // A wrong answer can make Decrypt throw; the catch leaves pwd empty and lets the
            // second check still run.
            try { pwd = EncryptLib.Decrypt(ans, answer, true); } catch (Exception) { }
            // The answer is right when the password it unlocks re-encrypts under itself to the
            // stored first line.
            if (ques == question && EncryptLib.Encrypt(pwd, pwd, true) == cPwd) return pwd;
            // Covers a file whose first and third lines are the password and answer under PwdKey,
            // the layout AuthCheck's second branch accepts.
            if (ques == question && EncryptLib.Encrypt(PwdKey, ans, true) == answer) return EncryptLib.Decrypt(PwdKey, cPwd, true);
            return "";
        }

        public void AuthSave(string pwd, string ques, string ans)
        {
            string path = config_root + @"\pinfo.mem";
            if (!Directory.Exists(config_root)) Directory.CreateDirectory(config_root);

            // Overwrites any existing pinfo.mem, so password, question and answer are all replaced
            // together.
            StreamWriter sw = new StreamWriter(path);
            // The password under itself, to check it, and under the answer, to recover it; only the question,
            // shown before login, stays under PwdKey, which files from before used for all three.
            sw.WriteLine(EncryptLib.Encrypt(pwd, pwd, true));
            sw.WriteLine(EncryptLib.Encrypt(PwdKey, ques, true));
            sw.WriteLine(EncryptLib.Encrypt(ans, pwd, true));
            sw.Close();            
        }

        /// <summary>
        /// True when either the Config folder or pinfo.mem is absent; AuthSave creates both.
        /// </summary>
        public bool IsFirst()
        {
            string path = config_root + @"\pinfo.mem";
            if (!Directory.Exists(config_root)) return true;
            if (!File.Exists(path)) return true;
            return false;
        }

        public bool AuthCheck(string pwd)
        {
            key = pwd;
            string path = config_root + @"\pinfo.mem";
            if (File.Exists(path))
            {
                StreamReader sr = new StreamReader(path);
                string cPwd = sr.ReadLine();
                sr.ReadLine();
                string cAns = sr.ReadLine();
                sr.Close();
                // The match works only because Encrypt gives the same text for the same key and
                // input.
                if (EncryptLib.Encrypt(pwd, pwd, true) == cPwd) return true;
                // A first line equal to the password under PwdKey marks the other layout. The file
                // is rewritten in the current one, and the arguments, question and decrypted
                // answer, are read before AuthSave overwrites it.
                if (EncryptLib.Encrypt(PwdKey, pwd, true) == cPwd)
                {
                    AuthSave(pwd, GetSecretQues(), EncryptLib.Decrypt(PwdKey, cAns, true));
                    return true;
                }
                return false;
            }
            return false;            
        }

        public string GetDataDir()
        {
            return data_root;
        }

        public String GetConfigDir()
        {
            return config_root;
        }

        public string GetBaseDir()
        {
            return root;
        }

        /// <summary>
        /// Creates missing parent folders, overwrites the file and stores msg encrypted under the
        /// static key.
        /// </summary>
        private void Add(string path, string msg)
        {
           FileInfo fi = new FileInfo(path);
           if (!Directory.Exists(fi.DirectoryName))
           {
               Directory.CreateDirectory(fi.DirectoryName);
           }
           StreamWriter sw = new StreamWriter(path);
           msg = EncryptLib.Encrypt(key, msg, true);
           sw.Write(msg);
           sw.Close();
        }

        /// <summary>
        /// Removes both name.mem and a folder of the same name with all its contents; either may be
        /// absent.
        /// </summary>
        public void Delete(string name)
        {             
             string path = data_root + @"\" + name;
             string dirpath = path;
             path += ".mem";
             if (File.Exists(path)) File.Delete(path);
             if (Directory.Exists(dirpath)) Directory.Delete(dirpath, true);
        }

        public void AddBasic(string name, string msg)
        {
            string path = data_root + @"\" + name + ".mem";
            Add(path, msg);
        }

        /// <summary>
        /// For {A, B, C} this creates Data\A and Data\A\B and writes Data\A\B\C.mem. A one-element
        /// list writes Data\X.mem as AddBasic does, and an empty list writes nothing.
        /// </summary>
        public void AddTree(string[] list, string msg)
        {
            string path = data_root;
            for (int i = 0; i < list.Length; i++)
            {
                if (i != list.Length - 1)
                {
                    path += @"\" + list[i];
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    path += @"\" + list[i] + ".mem";
                    Add(path, msg);
                }                
            }
        }

        /// <summary>
        /// fname may be a relative path such as A\B\C, matching what AddTree wrote; the result is
        /// the plain text or a marker string in its place.
        /// </summary>
        public string FileReader(string fname)
        {
            fname = data_root + @"\" + fname + ".mem";
            if (File.Exists(fname))
            {
                StreamReader sr = new StreamReader(fname);
                string enc_msg = sr.ReadToEnd();
                try
                {
                    enc_msg = EncryptLib.Decrypt(key, enc_msg, true);
                }
                catch (Exception)
                {
                    // A Decrypt failure, such as from a different key, returns this marker as if
                    // it were the note text.
                    enc_msg = "Can't Decrypt!";
                }
                sr.Close();
                return enc_msg;
            }
            else
            {
                return "Not Found!";
            }            
        }

        /// <summary>
        /// Invariant culture keeps stored alarm times readable whatever the machine's regional
        /// settings, pairing with DateTimeToStr.
        /// </summary>
        public DateTime StrToDateTime(string val)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(DateTime));

            return (DateTime)converter.ConvertFromInvariantString(val);
        }

        public string DateTimeToStr(DateTime val)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(DateTime));

            return converter.ConvertToInvariantString(val);
        }

        /// <summary>
        /// Writes four lines per alarm: name, sound flag, flash flag and invariant time. Bools are
        /// written as True or False, which bool.Parse reads back, and the Config folder must
        /// already exist.
        /// </summary>
        public void SaveAlarms(Dictionary<string, MyAlaram> alarms)
        {
            string path = config_root + @"\alarm.mem";
            StreamWriter sw = new StreamWriter(path);
            foreach (string key in alarms.Keys)
            {
                MyAlaram al = alarms[key];    
                sw.WriteLine(al.GetName());            
                sw.WriteLine(al.GetSound());                            
                sw.WriteLine(al.GetFlash());                            
                sw.WriteLine(DateTimeToStr(al.GetTime()));                
            }
            sw.Close();
        }

        /// <summary>
        /// A missing file gives an empty dictionary. Entries are keyed by the stored name, not the
        /// key they were saved under, and a repeated name makes Add throw.
        /// </summary>
        public Dictionary<string, MyAlaram> ReadAlarms()
        {
            Dictionary<string, MyAlaram> list = new Dictionary<string, MyAlaram>();
            string path = config_root + @"\alarm.mem";
            if (!File.Exists(path)) return list;
            StreamReader sr = new StreamReader(path);
            while (!sr.EndOfStream)
            {
                string name = sr.ReadLine();
                // A record cut short leaves ReadLine returning null, and bool.Parse then throws.
                bool sound = bool.Parse(sr.ReadLine());
                bool flash = bool.Parse(sr.ReadLine());
                DateTime time = StrToDateTime(sr.ReadLine());
                MyAlaram al = new MyAlaram(sound, flash, name, time);
                list.Add(name, al);
            }
            sr.Close();
            return list;
        }
    }
}
