/*
 * Drives Lib, ThemeManager and MainForm against the real folders, each test starting with no base
 * folder and most logging in first with the same password, question and answer. Checks read values
 * back through the code and look at files on disk to see that text is stored unreadable and that
 * deletes reach nested notes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Mem;
using Xunit;

// One class: Lib keeps its paths and key in static fields, so the tests run one at a time.
public class Tests
{
    private Lib lib = new Lib();

    public Tests()
    {
        // xUnit makes a new instance per test, so this clears whatever an earlier test left.
        if (Directory.Exists(lib.GetBaseDir())) Directory.Delete(lib.GetBaseDir(), true);
    }

    private void Login()
    {
        lib.AuthSave("pw1", "Pet?", "Rex");
        // The check's result is ignored; it follows the program's start-up order of saving and
        // then logging in.
        lib.AuthCheck("pw1");
    }

    [Fact]
    public void FirstRunAndLogin()
    {
        Assert.True(lib.IsFirst());
        lib.AuthSave("pw1", "Pet?", "Rex");
        Assert.False(lib.IsFirst());
        Assert.True(lib.AuthCheck("pw1"));
        Assert.False(lib.AuthCheck("pw2"));
        // pinfo.mem holds the credentials as three lines, password, question and answer, as the
        // rewrite below shows.
        string saved = File.ReadAllText(lib.GetConfigDir() + "/pinfo.mem");
        Assert.DoesNotContain("pw1", saved);
        Assert.DoesNotContain("Pet?", saved);
        Assert.DoesNotContain("Rex", saved);
        // The key shipped in the program opens neither the password nor the answer; a file from before, under that
        // key alone, still logs in and recovers, and the login saves it anew.
        string shipped = (string)typeof(Lib).GetField("PwdKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string path = lib.GetConfigDir() + "/pinfo.mem";
        // Opens line i under the shipped key, turning any failure into an empty string so the
        // asserts only compare.
        Func<int, string> open = i => { try { return EncryptLib.Decrypt(shipped, File.ReadAllLines(path)[i], true); } catch (Exception) { return ""; } };
        Assert.NotEqual("pw1", open(0));
        Assert.NotEqual("Rex", open(2));
        // Writes those three lines under the shipped key alone.
        File.WriteAllLines(path, new[] { "pw1", "Pet?", "Rex" }.Select(s => EncryptLib.Encrypt(shipped, s, true)));
        Assert.Equal("pw1", lib.RecoverPwd("Pet?", "Rex"));
        Assert.True(lib.AuthCheck("pw1"));
        Assert.NotEqual("pw1", open(0));
        Assert.Equal("pw1", lib.RecoverPwd("Pet?", "Rex"));
    }

    [Fact]
    public void Recovery()
    {
        Login();
        Assert.Equal("Pet?", lib.GetSecretQues());
        Assert.Equal("pw1", lib.RecoverPwd("Pet?", "Rex"));
        Assert.Equal("", lib.RecoverPwd("Pet?", "Tom"));
    }

    [Fact]
    public void NotesAreEncryptedAndReadBack()
    {
        Login();
        lib.AddBasic("Work", "work text");
        lib.AddTree(new[] { "Work", "Tasks" }, "tasks text");
        lib.AuthCheck("pw1");
        Assert.Equal("work text", lib.FileReader("Work"));
        // Nested notes are read by backslash path, the same shape as a tree node's FullPath.
        Assert.Equal("tasks text", lib.FileReader(@"Work\Tasks"));
        // The stored file does not show the note's text.
        Assert.DoesNotContain("tasks", File.ReadAllText(lib.GetDataDir() + "/Work/Tasks.mem"));
        // A missing note reads back as the text Not Found!.
        Assert.Equal("Not Found!", lib.FileReader("None"));
        lib.Delete("Work");
        // Deleting the parent also takes its nested note.
        Assert.Equal("Not Found!", lib.FileReader(@"Work\Tasks"));
    }

    [Fact]
    public void AlarmsSaveAndRead()
    {
        Login();
        // A fixed time lets the read-back values be compared exactly.
        DateTime time = new DateTime(2026, 12, 24, 18, 30, 0);
        lib.SaveAlarms(new Dictionary<string, MyAlaram> { { "a", new MyAlaram(true, false, "a", time) }, { "b", new MyAlaram(false, true, "b", time.AddDays(1)) } });
        Dictionary<string, MyAlaram> read = lib.ReadAlarms();
        Assert.Equal(2, read.Count);
        Assert.True(read["a"].GetSound() && !read["a"].GetFlash() && read["a"].GetTime() == time);
        Assert.True(!read["b"].GetSound() && read["b"].GetFlash() && read["b"].GetName() == "b" && read["b"].GetTime() == time.AddDays(1));
    }

    [Fact]
    public void ThemesAreSeededAndSaved()
    {
        ThemeManager themes = new ThemeManager(lib.GetConfigDir());
        Theme master = themes.ReadThemes();
        // A fresh folder is seeded with three themes, Default being master.
        Assert.Equal(new[] { "Default", "Day", "Night" }, themes.Themes.ToArray());
        Assert.Equal("Default", master.name);
        Assert.Equal(9, master.font.Size);
        Assert.Equal(Color.Silver.ToArgb(), master.frmBgColor.ToArgb());
        Assert.Equal(Color.FromArgb(0, 0, 64).ToArgb(), master.contentForeColor.ToArgb());
        Assert.Equal(Color.FromArgb(0, 64, 0).ToArgb(), master.treeForeColor.ToArgb());
        // Saving a theme makes it master, as a new manager reading the folder shows.
        themes.SaveTheme("Mine", new Theme());
        Assert.Equal("Mine", new ThemeManager(lib.GetConfigDir()).ReadThemes().name);
    }

    [Fact]
    public void WindowLoadsShowsAndDeletesNotes()
    {
        Login();
        lib.AddBasic("Work", "work text");
        lib.AddTree(new[] { "Work", "Tasks" }, "tasks text");
        using (MainForm form = new MainForm(lib))
        {
            form.Show();
            form.tree.SelectedNode = form.tree.Nodes["Work"].Nodes["Tasks"];
            Assert.Equal("tasks text", form.content.Text);
            form.tree.SelectedNode = form.tree.Nodes["Work"];
            form.DeleteNote();
            Assert.Empty(form.tree.Nodes);
            Assert.False(File.Exists(lib.GetDataDir() + "/Work/Tasks.mem"));
        }
    }

    [Fact]
    public void WindowAddsUntilTrialLimit()
    {
        Login();
        // Makes the limit minus one top-level notes; the child then reaches the limit, so the next
        // add is refused, which needs the trial check on.
        for (int i = 1; i < Lib.TrialNodeLimit; i++) lib.AddBasic("n" + i, "");
        using (MainForm form = new MainForm(lib))
        {
            form.tree.SelectedNode = form.tree.Nodes["n1"];
            Assert.True(form.AddNote("child"));
            Assert.True(File.Exists(lib.GetDataDir() + "/n1/child.mem"));
            // child is now selected, so extra would go under it; nothing is written.
            Assert.False(form.AddNote("extra"));
            Assert.False(File.Exists(lib.GetDataDir() + "/n1/child/extra.mem"));
        }
    }

    [Fact]
    public void WindowThemeChosenOrSavedIsKept()
    {
        Login();
        using (MainForm form = new MainForm(lib))
        {
            // Setting SelectedItem fires the change handler without the window being shown.
            form.themeList.SelectedItem = "Night";
            Assert.Equal("Night", new ThemeManager(lib.GetConfigDir()).ReadThemes().name);
            // The saved theme stays master after the window is disposed.
            form.SaveTheme("Mine", new Theme { frmBgColor = Color.Orange });
        }
        Theme master = new ThemeManager(lib.GetConfigDir()).ReadThemes();
        Assert.Equal("Mine", master.name);
        Assert.Equal(Color.Orange.ToArgb(), master.frmBgColor.ToArgb());
    }

    [Fact]
    public void WindowDueAlarmGoesOffOnce()
    {
        Login();
        lib.SaveAlarms(new Dictionary<string, MyAlaram> {
            { "due", new MyAlaram(true, true, "due", DateTime.Now.AddMinutes(-1)) },
            { "later", new MyAlaram(true, true, "later", DateTime.Now.AddDays(1)) } });
        using (MainForm form = new MainForm(lib))
        {
            // Called directly instead of waiting for the timer.
            form.CheckAlarms();
            Assert.Contains("due", form.alarmName.Text);
        }
        // Only the alarm not yet due remains saved.
        Assert.Equal(new[] { "later" }, lib.ReadAlarms().Keys.ToArray());
    }
}
