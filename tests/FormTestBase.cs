using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModManager.Tests
{
    /// <summary>
    /// Runs the real form. It reads original.ini and the mods from Application.StartupPath, the
    /// test host's folder: a test writes what it needs there, and Dispose removes it. PathME2
    /// points at a temporary copy of the stand-in game folder, so no dialog opens.
    /// </summary>
    public abstract class FormTestBase : IDisposable
    {
        protected static readonly string Startup = Application.StartupPath;
        static readonly string StandIn = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/game"));
        protected readonly string Game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected ModManagerForm Form;

        protected FormTestBase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GameIni));
            Directory.CreateDirectory(Game + "/Binaries");
            File.Copy(StandIn + "/BioGame/Config/PC/Cooked/Coalesced.ini", GameIni);
            File.Copy(StandIn + "/Binaries/MassEffect2.exe", Game + "/Binaries/MassEffect2.exe");
            File.Copy(GameIni, Startup + "/original.ini", true);
            Properties.Settings.Default.PathME2 = Game;
        }

        protected string GameIni
        {
            get { return Game + "/BioGame/Config/PC/Cooked/Coalesced.ini"; }
        }

        protected void Start()
        {
            Form = new ModManagerForm();
            Form.Show();
        }

        protected void WriteMod(string file, string text)
        {
            File.WriteAllText(Startup + "/" + file, text);
        }

        protected T Control<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        protected CheckedListBox Mods
        {
            get { return Control<CheckedListBox>("lb_mods"); }
        }

        protected IEnumerable<string> ModNames
        {
            get { return Mods.Items.Cast<object>().Select(m => m.ToString()); }
        }

        protected void Click(string item)
        {
            // Mono's Items.Find does not look into drop-downs, so the item is taken by its field.
            ((ToolStripItem)typeof(ModManagerForm).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)).PerformClick();
        }

        /// <summary>
        /// Clicks the item and answers each dialog it opens: a file dialog is given the file and
        /// its Open or Save button, or is cancelled when file is null; a message box is closed.
        /// Returns the file name that the last file dialog proposed.
        /// </summary>
        protected string ClickAnswering(string item, string file)
        {
            string proposed = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    ComboBox name = dialog.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (name != null && file != null)
                    {
                        proposed = name.Text;
                        name.Text = file;
                        dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                    }
                    else
                        dialog.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try { Click(item); }
            finally { timer.Stop(); }
            return proposed;
        }

        protected void ClickRow(int row)
        {
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Control<DataGridView>("dataGridView1"), new object[] { new DataGridViewCellEventArgs(0, row) });
        }

        protected void Call(string method, params object[] args)
        {
            typeof(ModManagerForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        protected CoalescedINI LoadedIni
        {
            get { return (CoalescedINI)typeof(ModManagerForm).GetField("cini", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }
        }

        protected static CoalescedINI Read(string file)
        {
            CoalescedINI ini = new CoalescedINI();
            using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
                ini.Deserialize(r);
            return ini;
        }

        public void Dispose()
        {
            if (Form != null)
                Form.Dispose();
            foreach (string f in Directory.GetFiles(Startup, "*.me2mod"))
                File.Delete(f);
            File.Delete(Startup + "/original.ini");
            File.Delete(Startup + "/ActiveMods.txt");
            if (Directory.Exists(Startup + "/mods"))
                Directory.Delete(Startup + "/mods", true);
            Directory.Delete(Game, true);
        }
    }
}
