/*
 * Shows notes mirrored from the data folder as a tree, the selected note's text beside it, a theme
 * list, and a half-second timer that fires due alarms. A node's backslash-joined path is the key
 * Lib uses to read, write and delete its note. The theme field holds the last applied theme, which
 * the theme dialog and the alarm blinking read back, and the alarm dictionary is saved through Lib
 * after every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace Mem
{
    class MainForm : Form
    {
        internal TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
        internal TextBox content = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both };
        internal ComboBox themeList = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal Label alarmName = new Label { AutoSize = true, Padding = new Padding(6) };
        /// <summary>
        /// Keyed by alarm name, so a new alarm with an existing name replaces the old one.
        /// </summary>
        private Dictionary<string, MyAlaram> alarms;
        private Lib lib;
        private ThemeManager themes;
        private Theme theme;
        private Timer timer = new Timer { Interval = 500 };
        /// <summary>
        /// Half-second ticks of flashing still to go; 20 gives ten seconds.
        /// </summary>
        private int blinks;

        public MainForm(Lib lib)
        {
            this.lib = lib;
            Text = Lib.AppName;
            Size = new Size(800, 500);
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            AddButton(bar, "Add", OnAdd);
            AddButton(bar, "Save", delegate { if (tree.SelectedNode != null) WriteNote(tree.SelectedNode, content.Text); });
            AddButton(bar, "Delete", delegate { DeleteNote(); });
            AddButton(bar, "Alarm", OnAlarm);
            AddButton(bar, "Save theme", OnSaveTheme);
            bar.Controls.Add(themeList);
            bar.Controls.Add(alarmName);
            Controls.Add(content);
            Controls.Add(tree);
            Controls.Add(bar);

            LoadNodes(tree.Nodes, lib.GetDataDir());
            // FullPath joins node texts with the default backslash separator, e.g. Work\Tasks, the
            // form that Lib.FileReader and Lib.Delete receive.
            tree.AfterSelect += delegate { content.Text = lib.FileReader(tree.SelectedNode.FullPath); };
            // Clicking empty space clears the selection, so the next Add puts a note at the top
            // level.
            tree.MouseDown += (s, e) => { if (tree.GetNodeAt(e.Location) == null) tree.SelectedNode = null; };

            themes = new ThemeManager(lib.GetConfigDir());
            // Must run before the next lines, which read theme.name set here.
            ApplyTheme(themes.ReadThemes());
            foreach (string name in themes.Themes) themeList.Items.Add(name);
            themeList.SelectedItem = theme.name;
            themeList.SelectedIndexChanged += delegate
            {
                ApplyTheme(themes.GetTheme((string)themeList.SelectedItem));
                themes.SetMasterTheme((string)themeList.SelectedItem);
            };

            alarms = lib.ReadAlarms();
            timer.Tick += delegate { CheckAlarms(); };
            timer.Start();
        }

        private void AddButton(FlowLayoutPanel bar, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            bar.Controls.Add(button);
        }

        // Each X.mem is a note X; a folder X holds the children of X.
        private void LoadNodes(TreeNodeCollection nodes, string dir)
        {
            if (!Directory.Exists(dir)) return;
            // Files come first, so when a folder X is met, GetNode returns the node already made
            // for X.mem and its children hang under that one node.
            foreach (string file in Directory.GetFiles(dir, "*.mem")) GetNode(nodes, Path.GetFileNameWithoutExtension(file));
            foreach (string sub in Directory.GetDirectories(dir)) LoadNodes(GetNode(nodes, Path.GetFileName(sub)).Nodes, sub);
        }

        private TreeNode GetNode(TreeNodeCollection nodes, string name)
        {
            // Key and text are both the name, so nodes[name] finds this node later.
            return nodes[name] ?? nodes.Add(name, name);
        }

        private bool TrialFull()
        {
            // Counts nodes at every depth, so nested notes use up the limit too.
            return Lib.IsTrial && tree.GetNodeCount(true) >= Lib.TrialNodeLimit;
        }

        private void OnAdd(object sender, EventArgs e)
        {
            if (TrialFull())
            {
                MessageBox.Show("This trial holds at most " + Lib.TrialNodeLimit + " notes.", Lib.AppName);
                return;
            }
            string name = Program.Ask("Note name", false);
            if (!string.IsNullOrEmpty(name)) AddNote(name);
        }

        // Adds an empty note under the selected one, or at the top; false when the trial is full.
        internal bool AddNote(string name)
        {
            // Checked again here since callers can reach AddNote without OnAdd's check.
            if (TrialFull()) return false;
            TreeNodeCollection nodes = tree.SelectedNode == null ? tree.Nodes : tree.SelectedNode.Nodes;
            TreeNode node = nodes[name];
            // An existing note of the same name is only selected, never overwritten; a new one is
            // written empty at once so it exists on disk.
            if (node == null) WriteNote(node = nodes.Add(name, name), "");
            tree.SelectedNode = node;
            return true;
        }

        private void WriteNote(TreeNode node, string msg)
        {
            // Top-level notes go by name; deeper ones by path parts, e.g. Work\Tasks becomes Work
            // and Tasks.
            if (node.Parent == null) lib.AddBasic(node.Text, msg);
            else lib.AddTree(node.FullPath.Split('\\'), msg);
        }

        internal void DeleteNote()
        {
            if (tree.SelectedNode == null) return;
            // Runs before Remove, while FullPath still gives the node's place in the tree.
            lib.Delete(tree.SelectedNode.FullPath);
            content.Clear();
            tree.SelectedNode.Remove();
        }

        private void ApplyTheme(Theme th)
        {
            theme = th;
            BackColor = th.frmBgColor;
            tree.BackColor = th.treeBGColor;
            tree.ForeColor = th.treeForeColor;
            content.BackColor = th.contentBGColor;
            content.ForeColor = th.contentForeColor;
            Font = th.font;
        }

        private void OnSaveTheme(object sender, EventArgs e)
        {
            TextBox name = new TextBox { Width = 300, Text = theme.name };
            Button font = new Button { Text = "Font", AutoSize = true, Font = theme.font };
            font.Click += delegate
            {
                FontDialog dialog = new FontDialog { Font = font.Font };
                if (dialog.ShowDialog() == DialogResult.OK) font.Font = dialog.Font;
            };
            string[] labels = { "Window", "Note text", "Note background", "Tree text", "Tree background" };
            // Colours follow the label order; the picks array keeps that order, which the indexes
            // 0 to 4 in the saved Theme rely on.
            Color[] colors = { theme.frmBgColor, theme.contentForeColor, theme.contentBGColor, theme.treeForeColor, theme.treeBGColor };
            Button[] picks = new Button[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                Button pick = picks[i] = new Button { Text = labels[i], Width = 300 };
                ShowColor(pick, colors[i]);
                // pick is declared inside the loop, so each handler edits its own button rather
                // than the last one.
                pick.Click += delegate
                {
                    ColorDialog dialog = new ColorDialog { Color = pick.BackColor };
                    if (dialog.ShowDialog() == DialogResult.OK) ShowColor(pick, dialog.Color);
                };
            }
            List<Control> controls = new List<Control> { new Label { Text = "Theme name", AutoSize = true }, name, font };
            controls.AddRange(picks);
            if (!Program.ShowDialog("Save theme", controls.ToArray()) || name.Text == "") return;
            SaveTheme(name.Text, new Theme
            {
                font = font.Font, frmBgColor = picks[0].BackColor, contentForeColor = picks[1].BackColor,
                contentBGColor = picks[2].BackColor, treeForeColor = picks[3].BackColor, treeBGColor = picks[4].BackColor
            });
        }

        private void ShowColor(Button pick, Color color)
        {
            pick.BackColor = color;
            // Weighted brightness in thousandths against 128 times 1000; blue (0,0,255) scores
            // 29070 and gets white text, yellow (255,255,0) scores 225930 and gets black.
            pick.ForeColor = color.R * 299 + color.G * 587 + color.B * 114 < 128000 ? Color.White : Color.Black;
        }

        internal void SaveTheme(string name, Theme th)
        {
            th.name = name;
            themes.SaveTheme(name, th);
            ApplyTheme(th);
            // Setting SelectedItem raises the list's change handler when the selection moves,
            // which applies the theme again and marks it master.
            if (!themeList.Items.Contains(name)) themeList.Items.Add(name);
            themeList.SelectedItem = name;
        }

        private void OnAlarm(object sender, EventArgs e)
        {
            TextBox name = new TextBox { Width = 300 };
            DateTimePicker time = new DateTimePicker { Width = 300, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss" };
            CheckBox sound = new CheckBox { Text = "Sound", Checked = true };
            CheckBox flash = new CheckBox { Text = "Flash", Checked = true };
            if (!Program.ShowDialog("Alarm", new Label { Text = "Name, date and time", AutoSize = true }, name, time, sound, flash) || name.Text == "") return;
            alarms[name.Text] = new MyAlaram(sound.Checked, flash.Checked, name.Text, time.Value);
            lib.SaveAlarms(alarms);
        }

        // Sets off, once, each alarm whose time has come, and blinks the window.
        internal void CheckAlarms()
        {
            // Loops over a copy because the body removes from alarms, which would break
            // enumeration of the dictionary itself.
            foreach (MyAlaram al in new List<MyAlaram>(alarms.Values))
            {
                if (al.GetTime() > DateTime.Now) continue;
                // Removing and saving before the beep means a due alarm fires once, also across
                // restarts.
                alarms.Remove(al.GetName());
                lib.SaveAlarms(alarms);
                if (al.GetSound()) SystemSounds.Beep.Play();
                if (al.GetFlash()) blinks = 20;
                // When several fall due in one tick, the label shows the last one.
                alarmName.Text = "Alarm: " + al.GetName();
            }
            // Pre-decrement: 20 becomes 19, odd, so red; 18 shows the theme colour; the last tick
            // reaches 0, even, leaving the theme colour.
            if (blinks > 0) BackColor = --blinks % 2 == 1 ? Color.Red : theme.frmBgColor;
        }
    }
}
