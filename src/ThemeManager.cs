/*
 * Loads, stores and selects colour and font themes kept as text in a Themes folder: themes.mem
 * holds one semicolon-separated line per theme and master.mem names the selected one. The
 * constructor seeds both files when the folder is new. ReadThemes fills the in-memory dictionary
 * and returns the selected theme, and GetTheme, SetMasterTheme and SaveTheme all work from that
 * dictionary, so ReadThemes should run first. Fonts and colours pass to and from text through
 * their TypeConverters with invariant culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Mem
{    
    /// <summary>
    /// These defaults are what ReadThemes returns when no stored line matches the master name.
    /// </summary>
    public class Theme
    {
        public String name;
        public Font font;
        public Color frmBgColor, contentForeColor, contentBGColor, treeBGColor, treeForeColor;

        public Theme()
        {
            name = "";
            font = new Font("Verdana", 9);
            frmBgColor = Color.SkyBlue;
            contentForeColor = Color.Green;
            contentBGColor = Color.White;
            treeBGColor = Color.White;
            treeForeColor = Color.Green;
        }
    }

    public class ThemeManager
    {
        private string config_root;
        private Dictionary<string, Theme> themes = new Dictionary<string, Theme>();

        public ThemeManager(string root)
        {         
            // Seed files are written only when the Themes folder is missing; a folder that exists
            // without them makes GetMasterTheme and ReadThemes throw when opening.
            config_root = root + @"\Themes";
            if (!Directory.Exists(config_root))
            {
                Directory.CreateDirectory(config_root);
                string path = config_root + @"\master.mem";
                StreamWriter sw = new StreamWriter(path);
                sw.WriteLine(@"Default");
                sw.Close();
                path = config_root + @"\themes.mem";
                sw = new StreamWriter(path);
                // Field order is name, font, form back, content fore, content back, tree fore,
                // tree back; commas inside fonts and colours do not clash with the semicolon
                // separator.
                sw.WriteLine(@"Default;Verdana, 9pt;Silver;0, 0, 64;White;0, 64, 0;White");
                sw.WriteLine(@"Day;Verdana, 9pt;128, 128, 255;0, 64, 0;White;0, 64, 0;White");
                sw.WriteLine(@"Night;Verdana, 9pt;170, 217, 200;White;Black;White;Black");
                sw.Close();
            }            
        }

        public Theme GetTheme(string name)
        {
            if (themes.ContainsKey(name)) return themes[name];
            return null;
        }

        public void SetMasterTheme(string name)
        {
            // Names not in the dictionary are ignored, so master.mem only ever names a loaded or
            // saved theme.
            if (themes.ContainsKey(name))
            {
                string path = config_root + @"\master.mem";
                StreamWriter sw = new StreamWriter(path);
                sw.WriteLine(name);
                sw.Close();
            }
        }

        public string GetMasterTheme()
        {
            string path = config_root + @"\master.mem";
            StreamReader sr = new StreamReader(path);
            string name = sr.ReadLine();
            sr.Close();
            return name;        
        }

        /// <summary>
        /// Adds or replaces the theme, makes it the master, then rewrites themes.mem from the
        /// dictionary, so a theme not loaded beforehand is dropped from the file.
        /// </summary>
        public void SaveTheme(string name, Theme th)
        {
            themes[name] = th;
            SetMasterTheme(name);

            string path = config_root + @"\themes.mem";
            StreamWriter sw = new StreamWriter(path);
            foreach (string key in themes.Keys)
            {
                th = themes[key];
                string line = key + ";" + FromFont(th.font)+";"+ToStr(th.frmBgColor) + ";" + ToStr(th.contentForeColor) +
                    ";" + ToStr(th.contentBGColor) +";"+ ToStr(th.treeForeColor) +";"+ ToStr(th.treeBGColor);
                sw.WriteLine(line);                
            }
            
            sw.Close();
        }

        /// <summary>
        /// Each line must split into seven fields, and a name containing a semicolon would shift
        /// them. Calling this twice on one manager makes themes.Add throw on the first name read.
        /// </summary>
        public Theme ReadThemes()
        {
            string mas = GetMasterTheme();
            string path = config_root + @"\themes.mem";
            StreamReader sr = new StreamReader(path);
            Theme ret_val = new Theme();
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                string[] dat = line.Split(';');
                Theme th = new Theme();
                th.name = dat[0];
                th.font = ToFont(dat[1]);
                th.frmBgColor = FromStr(dat[2]);
                th.contentForeColor = FromStr(dat[3]);
                th.contentBGColor = FromStr(dat[4]);
                th.treeForeColor = FromStr(dat[5]);
                th.treeBGColor = FromStr(dat[6]);
                themes.Add(th.name, th);
                if (mas == th.name) ret_val = th;
            }
            sr.Close();

            // A fresh default Theme comes back when no line matches master.mem.
            return ret_val;            
        }

        /// <summary>
        /// The key collection is live, so it also shows themes added later by SaveTheme.
        /// </summary>
        public Dictionary<string, Theme>.KeyCollection Themes
        {
            get
            {
                return themes.Keys;                
            }            
        }

        /// <summary>
        /// Known colours come out by name, such as Silver, others as R, G, B, both forms FromStr
        /// reads back.
        /// </summary>
        public String ToStr(Color col)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));

            return converter.ConvertToInvariantString(col);
        }

        public Font ToFont(string val)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));

            return (Font)converter.ConvertFromInvariantString(val);
        }

        /// <summary>
        /// Produces text like Verdana, 9pt, the form ToFont parses.
        /// </summary>
        public string FromFont(Font font)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));

            return converter.ConvertToInvariantString(font);
        }

        public Color FromStr(string val)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));

            // Convert the RGB values to a Color object.
            return (Color)converter.ConvertFromInvariantString(val);
        }
    }
}
