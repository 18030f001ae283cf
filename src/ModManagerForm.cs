/*
 * Manages mods for a Mass Effect 2 Coalesced.ini. The Mods tab reads .me2mod text files into a
 * checked list and applies the checked sections, in list order, to a freshly parsed copy of
 * original.ini stored beside the executable. It then writes the result as binary, either to a
 * chosen file or over the game's own file before starting the game. The INI Editor tab holds one
 * CoalescedINI in cini, flattens it into INIEntry rows, and shows them in a grid filtered by path
 * or by value text. A mod can be made from the difference between an ini and original.ini. The
 * checked mod names persist in ActiveMods.txt between runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace ModManager
{
    public class ModManagerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each read parses original.ini from disk again and returns a new instance, so
        /// ApplyAndSave can change its copy without touching cini or other callers. The whole file
        /// is read into memory before deserializing, and a missing file makes File.ReadAllBytes
        /// throw.
        /// </summary>
        public CoalescedINI LoadOriginal
        {
            get
            {
                State("Loading original ini...");
                CoalescedINI ini = new CoalescedINI();
                Byte[] initext = File.ReadAllBytes(Application.StartupPath + "/original.ini");
                MemoryStream ms = new MemoryStream(initext);
                BinaryReader br = new BinaryReader(ms);
                ini.Deserialize(br);
                br.Close();
                State("Original ini loaded.");
                return ini;
            }
        }
        /// <summary>
        /// DoEvents lets the label repaint during long synchronous work. It also processes pending
        /// input, so a queued click can run its handler before State returns.
        /// </summary>
        public void State(string msg)
        {
            stats.Text = msg;
            Application.DoEvents();
        }
        /// <summary>
        /// Lookup order is saved setting, then the registry key, then a folder picker; any valid
        /// path found is saved to settings. Returns null when the user picks nothing valid; 1 Click
        /// then stops, Save proposes no file, and the other file dialogs start from paths like
        /// "\BioGame\..." instead.
        /// </summary>
        public string GetME2Path
        {
            get
            {
                String me2path = Properties.Settings.Default.PathME2;
                // The saved setting wins whenever it still points at a folder that has the cooked
                // Coalesced.ini; only then are the registry and the prompt skipped.
                if (IsValidGameDirectory(me2path)) return me2path;
                else
                {
                    // Registry.GetValue returns null when the key is absent and the given default,
                    // also null, when the value is absent, so both cases reach the prompt.
                    me2path = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\BioWare\Mass Effect 2", @"Path", null);
                    if (IsValidGameDirectory(me2path))
                    {
                        MessageBox.Show("Mass Effect 2 path '" + me2path + "' successfully found in registry, saving...");
                        Properties.Settings.Default.PathME2 = me2path;
                        Properties.Settings.Default.Save();
                        return me2path;
                    }
                    else
                    {
                        MessageBox.Show("Invalid Mass Effect 2 path: '" + (me2path == null ? "" : me2path) + "'.\n Select the correct 'mass effect 2' folder containing the MassEffect2 Launcher and the BIOGame subfolder now...");
                        FolderBrowserDialog fbd = new FolderBrowserDialog();
                        // A cancelled dialog and a folder that fails the check both end in null;
                        // the user is not asked again.
                        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && IsValidGameDirectory(fbd.SelectedPath))
                        {
                            MessageBox.Show(fbd.SelectedPath + " is a valid Mass Effect 2 path, saving...");
                            Properties.Settings.Default.PathME2 = fbd.SelectedPath;
                            Properties.Settings.Default.Save();
                            return fbd.SelectedPath;
                        }
                        else
                        {
                            MessageBox.Show("No valid Mass Effect 2 path selected...");
                            return null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The null and empty checks run first, so Directory.Exists never sees those values. A
        /// folder counts as valid only if BioGame\Config\PC\Cooked\Coalesced.ini exists under it.
        /// </summary>
        private bool IsValidGameDirectory(string dir)
        {
            return (dir != null) && (dir.Length != 0) && Directory.Exists(dir) && File.Exists(dir + "\\BioGame\\Config\\PC\\Cooked\\Coalesced.ini");
        }
        #region designer vars
        private SplitContainer splitContainer1;
        private CheckedListBox lb_mods;
        private RichTextBox rtb_modcontent;
        private TabControl tabControl1;
        private TabPage tabMods;
        private TabPage tabAdv;
        private MenuStrip menuStrip1;
        private MenuStrip menuStrip4;
        private ToolStripMenuItem moveUpToolStripMenuItem;
        private ToolStripMenuItem moveDownToolStripMenuItem;
        private MenuStrip menuStrip3;
        private ToolStripMenuItem refreshListToolStripMenuItem;
        private MenuStrip menuStrip2;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem currentINIToolStripMenuItem;
        private RichTextBox rtb_values;
        private MenuStrip menuStrip5;
        private ToolStripMenuItem applyChangesToolStripMenuItem;
        private SplitContainer splitContainer2;
        private TextBox tb_identfilter;
        private Label lbl_filteredentries;
        private Label dataentrylabel;
        private Label label3;
        private Panel panel1;
        private TextBox tb_contentfilter;
        private Label label2;
        private Label label4;
        private PictureBox pictureBox1;
        private ToolStripMenuItem loadToolStripMenuItem1;
        private ToolStripMenuItem createModToolStripMenuItem;
        private ToolStripMenuItem fromCurrentChangesToolStripMenuItem;
        private ToolStripMenuItem fromIniToolStripMenuItem;
        private Label stats;
        private ToolStripMenuItem originalIniToolStripMenuItem;
        private ToolStripMenuItem otherIniToolStripMenuItem;
        private Label lbl_modcurrent;
        private DataGridView dataGridView1;
        private ToolStripMenuItem autoApplyAndLaunchToolStripMenuItem;
        private ToolStripMenuItem doToolStripMenuItem;
        private ToolStripMenuItem launchME2ToolStripMenuItem1;
        private ToolStripMenuItem applyAndSaveAsToolStripMenuItem;
        private MenuStrip menuStrip6;
        private ToolStripMenuItem saveAsNewModToolStripMenuItem;
        #endregion designer vars
        /// <summary>
        /// The ini shown and edited in the INI Editor tab; LoadINI replaces it, and Save and "from
        /// current changes" read it.
        /// </summary>
        CoalescedINI cini;
        /// <summary>
        /// Index into filteredentries of the last clicked grid row, or -1 when nothing is selected.
        /// </summary>
        private int DGSelectedRow;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every entry resolved from cini; the filters always start from this list.
        /// </summary>
        private List<INIEntry> smartentries = new List<INIEntry>();
        /// <summary>
        /// The grid's data source. With an empty filter box it is the same list object as
        /// smartentries, not a copy.
        /// </summary>
        private List<INIEntry> filteredentries = new List<INIEntry>();
        
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private void InitializeComponent()
        {
        	System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModManagerForm));
        	this.splitContainer1 = new System.Windows.Forms.SplitContainer();
        	this.lb_mods = new System.Windows.Forms.CheckedListBox();
        	this.menuStrip3 = new System.Windows.Forms.MenuStrip();
        	this.autoApplyAndLaunchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.refreshListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.doToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.applyAndSaveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.launchME2ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        	this.menuStrip4 = new System.Windows.Forms.MenuStrip();
        	this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.rtb_modcontent = new System.Windows.Forms.RichTextBox();
        	this.menuStrip6 = new System.Windows.Forms.MenuStrip();
        	this.saveAsNewModToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.lbl_modcurrent = new System.Windows.Forms.Label();
        	this.menuStrip2 = new System.Windows.Forms.MenuStrip();
        	this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.tabControl1 = new System.Windows.Forms.TabControl();
        	this.tabMods = new System.Windows.Forms.TabPage();
        	this.tabAdv = new System.Windows.Forms.TabPage();
        	this.splitContainer2 = new System.Windows.Forms.SplitContainer();
        	this.dataGridView1 = new System.Windows.Forms.DataGridView();
        	this.lbl_filteredentries = new System.Windows.Forms.Label();
        	this.rtb_values = new System.Windows.Forms.RichTextBox();
        	this.menuStrip5 = new System.Windows.Forms.MenuStrip();
        	this.applyChangesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.dataentrylabel = new System.Windows.Forms.Label();
        	this.panel1 = new System.Windows.Forms.Panel();
        	this.label4 = new System.Windows.Forms.Label();
        	this.tb_contentfilter = new System.Windows.Forms.TextBox();
        	this.label2 = new System.Windows.Forms.Label();
        	this.tb_identfilter = new System.Windows.Forms.TextBox();
        	this.label3 = new System.Windows.Forms.Label();
        	this.menuStrip1 = new System.Windows.Forms.MenuStrip();
        	this.loadToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        	this.originalIniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.otherIniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.currentINIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.createModToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.fromCurrentChangesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.fromIniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        	this.pictureBox1 = new System.Windows.Forms.PictureBox();
        	this.stats = new System.Windows.Forms.Label();
        	this.splitContainer1.Panel1.SuspendLayout();
        	this.splitContainer1.Panel2.SuspendLayout();
        	this.splitContainer1.SuspendLayout();
        	this.menuStrip3.SuspendLayout();
        	this.menuStrip4.SuspendLayout();
        	this.menuStrip6.SuspendLayout();
        	this.menuStrip2.SuspendLayout();
        	this.tabControl1.SuspendLayout();
        	this.tabMods.SuspendLayout();
        	this.tabAdv.SuspendLayout();
        	this.splitContainer2.Panel1.SuspendLayout();
        	this.splitContainer2.Panel2.SuspendLayout();
        	this.splitContainer2.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
        	this.menuStrip5.SuspendLayout();
        	this.panel1.SuspendLayout();
        	this.menuStrip1.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        	this.SuspendLayout();
        	//
        	// splitContainer1
        	//
        	this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        	this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.splitContainer1.Location = new System.Drawing.Point(3, 3);
        	this.splitContainer1.Name = "splitContainer1";
        	//
        	// splitContainer1.Panel1
        	//
        	this.splitContainer1.Panel1.Controls.Add(this.lb_mods);
        	this.splitContainer1.Panel1.Controls.Add(this.menuStrip3);
        	this.splitContainer1.Panel1.Controls.Add(this.menuStrip4);
        	//
        	// splitContainer1.Panel2
        	//
        	this.splitContainer1.Panel2.Controls.Add(this.rtb_modcontent);
        	this.splitContainer1.Panel2.Controls.Add(this.menuStrip6);
        	this.splitContainer1.Panel2.Controls.Add(this.lbl_modcurrent);
        	this.splitContainer1.Panel2.Controls.Add(this.menuStrip2);
        	this.splitContainer1.Size = new System.Drawing.Size(691, 527);
        	this.splitContainer1.SplitterDistance = 307;
        	this.splitContainer1.TabIndex = 4;
        	//
        	// lb_mods
        	//
        	this.lb_mods.BorderStyle = System.Windows.Forms.BorderStyle.None;
        	this.lb_mods.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.lb_mods.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.lb_mods.Location = new System.Drawing.Point(0, 24);
        	this.lb_mods.Name = "lb_mods";
        	this.lb_mods.Size = new System.Drawing.Size(305, 477);
        	this.lb_mods.TabIndex = 0;
        	this.lb_mods.SelectedIndexChanged += new System.EventHandler(this.ICSelectedMod);
        	//
        	// menuStrip3
        	//
        	this.menuStrip3.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.menuStrip3.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.menuStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.autoApplyAndLaunchToolStripMenuItem,
        			this.refreshListToolStripMenuItem,
        			this.doToolStripMenuItem});
        	this.menuStrip3.Location = new System.Drawing.Point(0, 501);
        	this.menuStrip3.Name = "menuStrip3";
        	this.menuStrip3.Size = new System.Drawing.Size(305, 24);
        	this.menuStrip3.TabIndex = 1;
        	this.menuStrip3.Text = "menuStrip3";
        	//
        	// autoApplyAndLaunchToolStripMenuItem
        	//
        	this.autoApplyAndLaunchToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.autoApplyAndLaunchToolStripMenuItem.Name = "autoApplyAndLaunchToolStripMenuItem";
        	this.autoApplyAndLaunchToolStripMenuItem.Size = new System.Drawing.Size(167, 20);
        	this.autoApplyAndLaunchToolStripMenuItem.Text = "1 Click Apply+Save+Launch";
        	this.autoApplyAndLaunchToolStripMenuItem.Click += new System.EventHandler(this.autoApplyAndLaunchToolStripMenuItem_Click);
        	//
        	// refreshListToolStripMenuItem
        	//
        	this.refreshListToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        	this.refreshListToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.refreshListToolStripMenuItem.Name = "refreshListToolStripMenuItem";
        	this.refreshListToolStripMenuItem.Size = new System.Drawing.Size(79, 20);
        	this.refreshListToolStripMenuItem.Text = "Refresh List";
        	this.refreshListToolStripMenuItem.Click += new System.EventHandler(this.ClickRefreshModList);
        	//
        	// doToolStripMenuItem
        	//
        	this.doToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.doToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.applyAndSaveAsToolStripMenuItem,
        			this.launchME2ToolStripMenuItem1});
        	this.doToolStripMenuItem.Name = "doToolStripMenuItem";
        	this.doToolStripMenuItem.Size = new System.Drawing.Size(32, 20);
        	this.doToolStripMenuItem.Text = "Or";
        	//
        	// applyAndSaveAsToolStripMenuItem
        	//
        	this.applyAndSaveAsToolStripMenuItem.Name = "applyAndSaveAsToolStripMenuItem";
        	this.applyAndSaveAsToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
        	this.applyAndSaveAsToolStripMenuItem.Text = "... Apply and Save As";
        	this.applyAndSaveAsToolStripMenuItem.Click += new System.EventHandler(this.ClickModsApplyAndSave);
        	//
        	// launchME2ToolStripMenuItem1
        	//
        	this.launchME2ToolStripMenuItem1.Name = "launchME2ToolStripMenuItem1";
        	this.launchME2ToolStripMenuItem1.Size = new System.Drawing.Size(183, 22);
        	this.launchME2ToolStripMenuItem1.Text = "... Launch ME2";
        	this.launchME2ToolStripMenuItem1.Click += new System.EventHandler(this.launchME2ToolStripMenuItem_Click);
        	//
        	// menuStrip4
        	//
        	this.menuStrip4.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.menuStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.moveUpToolStripMenuItem,
        			this.moveDownToolStripMenuItem});
        	this.menuStrip4.Location = new System.Drawing.Point(0, 0);
        	this.menuStrip4.Name = "menuStrip4";
        	this.menuStrip4.Size = new System.Drawing.Size(305, 24);
        	this.menuStrip4.TabIndex = 2;
        	this.menuStrip4.Text = "menuStrip4";
        	//
        	// moveUpToolStripMenuItem
        	//
        	this.moveUpToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
        	this.moveUpToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
        	this.moveUpToolStripMenuItem.Text = "Move Up";
        	this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.ClickMoveUp);
        	//
        	// moveDownToolStripMenuItem
        	//
        	this.moveDownToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        	this.moveDownToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
        	this.moveDownToolStripMenuItem.Size = new System.Drawing.Size(83, 20);
        	this.moveDownToolStripMenuItem.Text = "Move Down";
        	this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.ClickMoveDown);
        	//
        	// rtb_modcontent
        	//
        	this.rtb_modcontent.BorderStyle = System.Windows.Forms.BorderStyle.None;
        	this.rtb_modcontent.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.rtb_modcontent.Location = new System.Drawing.Point(0, 24);
        	this.rtb_modcontent.Name = "rtb_modcontent";
        	this.rtb_modcontent.Size = new System.Drawing.Size(378, 477);
        	this.rtb_modcontent.TabIndex = 0;
        	this.rtb_modcontent.Text = "Select a mod from the list to display its code or copy paste a valid mod text.";
        	this.rtb_modcontent.WordWrap = false;
        	this.rtb_modcontent.TextChanged += new System.EventHandler(this.TCModContent);
        	//
        	// menuStrip6
        	//
        	this.menuStrip6.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.menuStrip6.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.menuStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.saveAsNewModToolStripMenuItem});
        	this.menuStrip6.Location = new System.Drawing.Point(0, 501);
        	this.menuStrip6.Name = "menuStrip6";
        	this.menuStrip6.Size = new System.Drawing.Size(378, 24);
        	this.menuStrip6.TabIndex = 4;
        	this.menuStrip6.Text = "menuStrip6";
        	//
        	// saveAsNewModToolStripMenuItem
        	//
        	this.saveAsNewModToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        	this.saveAsNewModToolStripMenuItem.BackColor = System.Drawing.Color.AliceBlue;
        	this.saveAsNewModToolStripMenuItem.Name = "saveAsNewModToolStripMenuItem";
        	this.saveAsNewModToolStripMenuItem.Size = new System.Drawing.Size(190, 20);
        	this.saveAsNewModToolStripMenuItem.Text = "Save as new mod and refresh list";
        	this.saveAsNewModToolStripMenuItem.Click += new System.EventHandler(this.saveAsNewModToolStripMenuItem_Click);
        	//
        	// lbl_modcurrent
        	//
        	this.lbl_modcurrent.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.lbl_modcurrent.Dock = System.Windows.Forms.DockStyle.Top;
        	this.lbl_modcurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.lbl_modcurrent.Location = new System.Drawing.Point(0, 0);
        	this.lbl_modcurrent.Name = "lbl_modcurrent";
        	this.lbl_modcurrent.Size = new System.Drawing.Size(378, 24);
        	this.lbl_modcurrent.TabIndex = 3;
        	this.lbl_modcurrent.Text = "No mod selected";
        	this.lbl_modcurrent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// menuStrip2
        	//
        	this.menuStrip2.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.menuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.saveAsToolStripMenuItem});
        	this.menuStrip2.Location = new System.Drawing.Point(0, 413);
        	this.menuStrip2.Name = "menuStrip2";
        	this.menuStrip2.Size = new System.Drawing.Size(493, 24);
        	this.menuStrip2.TabIndex = 2;
        	this.menuStrip2.Text = "menuStrip2";
        	this.menuStrip2.Visible = false;
        	//
        	// saveAsToolStripMenuItem
        	//
        	this.saveAsToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        	this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
        	this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(57, 20);
        	this.saveAsToolStripMenuItem.Text = "Save as";
        	//
        	// tabControl1
        	//
        	this.tabControl1.Controls.Add(this.tabMods);
        	this.tabControl1.Controls.Add(this.tabAdv);
        	this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.tabControl1.Location = new System.Drawing.Point(0, 0);
        	this.tabControl1.Name = "tabControl1";
        	this.tabControl1.SelectedIndex = 0;
        	this.tabControl1.Size = new System.Drawing.Size(705, 559);
        	this.tabControl1.TabIndex = 6;
        	//
        	// tabMods
        	//
        	this.tabMods.Controls.Add(this.splitContainer1);
        	this.tabMods.Location = new System.Drawing.Point(4, 22);
        	this.tabMods.Name = "tabMods";
        	this.tabMods.Padding = new System.Windows.Forms.Padding(3);
        	this.tabMods.Size = new System.Drawing.Size(697, 533);
        	this.tabMods.TabIndex = 0;
        	this.tabMods.Text = "Mods";
        	this.tabMods.UseVisualStyleBackColor = true;
        	//
        	// tabAdv
        	//
        	this.tabAdv.Controls.Add(this.splitContainer2);
        	this.tabAdv.Controls.Add(this.panel1);
        	this.tabAdv.Controls.Add(this.menuStrip1);
        	this.tabAdv.Location = new System.Drawing.Point(4, 22);
        	this.tabAdv.Name = "tabAdv";
        	this.tabAdv.Padding = new System.Windows.Forms.Padding(3);
        	this.tabAdv.Size = new System.Drawing.Size(697, 533);
        	this.tabAdv.TabIndex = 1;
        	this.tabAdv.Text = "INI Editor";
        	this.tabAdv.UseVisualStyleBackColor = true;
        	//
        	// splitContainer2
        	//
        	this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        	this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.splitContainer2.Location = new System.Drawing.Point(3, 66);
        	this.splitContainer2.Name = "splitContainer2";
        	this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
        	//
        	// splitContainer2.Panel1
        	//
        	this.splitContainer2.Panel1.Controls.Add(this.dataGridView1);
        	this.splitContainer2.Panel1.Controls.Add(this.lbl_filteredentries);
        	//
        	// splitContainer2.Panel2
        	//
        	this.splitContainer2.Panel2.Controls.Add(this.rtb_values);
        	this.splitContainer2.Panel2.Controls.Add(this.menuStrip5);
        	this.splitContainer2.Panel2.Controls.Add(this.dataentrylabel);
        	this.splitContainer2.Size = new System.Drawing.Size(691, 464);
        	this.splitContainer2.SplitterDistance = 327;
        	this.splitContainer2.TabIndex = 5;
        	//
        	// dataGridView1
        	//
        	this.dataGridView1.AllowUserToAddRows = false;
        	this.dataGridView1.AllowUserToOrderColumns = true;
        	this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        	this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
        	dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
        	dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
        	dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
        	dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        	dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        	dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
        	this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle1;
        	this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.dataGridView1.Location = new System.Drawing.Point(0, 17);
        	this.dataGridView1.MultiSelect = false;
        	this.dataGridView1.Name = "dataGridView1";
        	this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        	this.dataGridView1.Size = new System.Drawing.Size(689, 308);
        	this.dataGridView1.TabIndex = 3;
        	this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
        	//
        	// lbl_filteredentries
        	//
        	this.lbl_filteredentries.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.lbl_filteredentries.Dock = System.Windows.Forms.DockStyle.Top;
        	this.lbl_filteredentries.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.lbl_filteredentries.Location = new System.Drawing.Point(0, 0);
        	this.lbl_filteredentries.Name = "lbl_filteredentries";
        	this.lbl_filteredentries.Size = new System.Drawing.Size(689, 17);
        	this.lbl_filteredentries.TabIndex = 2;
        	this.lbl_filteredentries.Text = "0 entries";
        	this.lbl_filteredentries.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// rtb_values
        	//
        	this.rtb_values.BackColor = System.Drawing.SystemColors.Window;
        	this.rtb_values.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.rtb_values.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.rtb_values.Location = new System.Drawing.Point(35, 17);
        	this.rtb_values.Name = "rtb_values";
        	this.rtb_values.Size = new System.Drawing.Size(654, 114);
        	this.rtb_values.TabIndex = 0;
        	this.rtb_values.Text = "No entry selected...";
        	this.rtb_values.WordWrap = false;
        	this.rtb_values.TextChanged += new System.EventHandler(this.rtb_values_TextChanged);
        	//
        	// menuStrip5
        	//
        	this.menuStrip5.Dock = System.Windows.Forms.DockStyle.Left;
        	this.menuStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.applyChangesToolStripMenuItem});
        	this.menuStrip5.Location = new System.Drawing.Point(0, 17);
        	this.menuStrip5.Name = "menuStrip5";
        	this.menuStrip5.Size = new System.Drawing.Size(35, 114);
        	this.menuStrip5.TabIndex = 2;
        	this.menuStrip5.Text = "menuStrip5";
        	this.menuStrip5.TextDirection = System.Windows.Forms.ToolStripTextDirection.Vertical270;
        	//
        	// applyChangesToolStripMenuItem
        	//
        	this.applyChangesToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.applyChangesToolStripMenuItem.Name = "applyChangesToolStripMenuItem";
        	this.applyChangesToolStripMenuItem.Size = new System.Drawing.Size(22, 97);
        	this.applyChangesToolStripMenuItem.Text = "Apply changes";
        	this.applyChangesToolStripMenuItem.Click += new System.EventHandler(this.ClickEntryApplyChanges);
        	//
        	// dataentrylabel
        	//
        	this.dataentrylabel.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.dataentrylabel.Dock = System.Windows.Forms.DockStyle.Top;
        	this.dataentrylabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.dataentrylabel.Location = new System.Drawing.Point(0, 0);
        	this.dataentrylabel.Name = "dataentrylabel";
        	this.dataentrylabel.Size = new System.Drawing.Size(689, 17);
        	this.dataentrylabel.TabIndex = 1;
        	this.dataentrylabel.Text = "data (edit, copy or paste)";
        	this.dataentrylabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// panel1
        	//
        	this.panel1.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        	this.panel1.Controls.Add(this.label4);
        	this.panel1.Controls.Add(this.tb_contentfilter);
        	this.panel1.Controls.Add(this.label2);
        	this.panel1.Controls.Add(this.tb_identfilter);
        	this.panel1.Controls.Add(this.label3);
        	this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
        	this.panel1.Location = new System.Drawing.Point(3, 27);
        	this.panel1.Name = "panel1";
        	this.panel1.Size = new System.Drawing.Size(691, 39);
        	this.panel1.TabIndex = 5;
        	//
        	// label4
        	//
        	this.label4.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.label4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.label4.Location = new System.Drawing.Point(6, 6);
        	this.label4.Name = "label4";
        	this.label4.Size = new System.Drawing.Size(99, 26);
        	this.label4.TabIndex = 7;
        	this.label4.Text = "only show entries containing:";
        	this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// tb_contentfilter
        	//
        	this.tb_contentfilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.tb_contentfilter.Location = new System.Drawing.Point(375, 6);
        	this.tb_contentfilter.Name = "tb_contentfilter";
        	this.tb_contentfilter.Size = new System.Drawing.Size(177, 26);
        	this.tb_contentfilter.TabIndex = 6;
        	this.tb_contentfilter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        	this.tb_contentfilter.TextChanged += new System.EventHandler(this.ChangedFilterData);
        	//
        	// label2
        	//
        	this.label2.AutoSize = true;
        	this.label2.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.label2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.label2.Location = new System.Drawing.Point(559, 14);
        	this.label2.Name = "label2";
        	this.label2.Size = new System.Drawing.Size(79, 13);
        	this.label2.TabIndex = 5;
        	this.label2.Text = "in data values";
        	this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// tb_identfilter
        	//
        	this.tb_identfilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.tb_identfilter.Location = new System.Drawing.Point(113, 6);
        	this.tb_identfilter.Name = "tb_identfilter";
        	this.tb_identfilter.Size = new System.Drawing.Size(177, 26);
        	this.tb_identfilter.TabIndex = 4;
        	this.tb_identfilter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        	this.tb_identfilter.TextChanged += new System.EventHandler(this.ChangedFilterSmartPath);
        	//
        	// label3
        	//
        	this.label3.AutoSize = true;
        	this.label3.BackColor = System.Drawing.Color.LightSteelBlue;
        	this.label3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.label3.Location = new System.Drawing.Point(296, 14);
        	this.label3.Name = "label3";
        	this.label3.Size = new System.Drawing.Size(44, 13);
        	this.label3.TabIndex = 4;
        	this.label3.Text = "in path";
        	this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// menuStrip1
        	//
        	this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.loadToolStripMenuItem1,
        			this.currentINIToolStripMenuItem,
        			this.createModToolStripMenuItem});
        	this.menuStrip1.Location = new System.Drawing.Point(3, 3);
        	this.menuStrip1.Name = "menuStrip1";
        	this.menuStrip1.Size = new System.Drawing.Size(691, 24);
        	this.menuStrip1.TabIndex = 1;
        	this.menuStrip1.Text = "menuStrip1";
        	//
        	// loadToolStripMenuItem1
        	//
        	this.loadToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.originalIniToolStripMenuItem,
        			this.otherIniToolStripMenuItem});
        	this.loadToolStripMenuItem1.Name = "loadToolStripMenuItem1";
        	this.loadToolStripMenuItem1.Size = new System.Drawing.Size(45, 20);
        	this.loadToolStripMenuItem1.Text = "Load";
        	//
        	// originalIniToolStripMenuItem
        	//
        	this.originalIniToolStripMenuItem.Name = "originalIniToolStripMenuItem";
        	this.originalIniToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
        	this.originalIniToolStripMenuItem.Text = "original ini";
        	this.originalIniToolStripMenuItem.Click += new System.EventHandler(this.ClickINILoadOriginal);
        	//
        	// otherIniToolStripMenuItem
        	//
        	this.otherIniToolStripMenuItem.Name = "otherIniToolStripMenuItem";
        	this.otherIniToolStripMenuItem.Size = new System.Drawing.Size(130, 22);
        	this.otherIniToolStripMenuItem.Text = "other ini ...";
        	this.otherIniToolStripMenuItem.Click += new System.EventHandler(this.ClickINILoad);
        	//
        	// currentINIToolStripMenuItem
        	//
        	this.currentINIToolStripMenuItem.Name = "currentINIToolStripMenuItem";
        	this.currentINIToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
        	this.currentINIToolStripMenuItem.Text = "Save";
        	this.currentINIToolStripMenuItem.Click += new System.EventHandler(this.ClickINISave);
        	//
        	// createModToolStripMenuItem
        	//
        	this.createModToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        			this.fromCurrentChangesToolStripMenuItem,
        			this.fromIniToolStripMenuItem});
        	this.createModToolStripMenuItem.Name = "createModToolStripMenuItem";
        	this.createModToolStripMenuItem.Size = new System.Drawing.Size(81, 20);
        	this.createModToolStripMenuItem.Text = "Create mod";
        	//
        	// fromCurrentChangesToolStripMenuItem
        	//
        	this.fromCurrentChangesToolStripMenuItem.Name = "fromCurrentChangesToolStripMenuItem";
        	this.fromCurrentChangesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        	this.fromCurrentChangesToolStripMenuItem.Text = "from current changes";
        	this.fromCurrentChangesToolStripMenuItem.Click += new System.EventHandler(this.ClickModCreateFromCurrent);
        	//
        	// fromIniToolStripMenuItem
        	//
        	this.fromIniToolStripMenuItem.Name = "fromIniToolStripMenuItem";
        	this.fromIniToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
        	this.fromIniToolStripMenuItem.Text = "from ini ...";
        	this.fromIniToolStripMenuItem.Click += new System.EventHandler(this.ClickModCreateFromINI);
        	//
        	// pictureBox1
        	//
        	this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
        	this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
        	this.pictureBox1.Location = new System.Drawing.Point(0, 559);
        	this.pictureBox1.Name = "pictureBox1";
        	this.pictureBox1.Size = new System.Drawing.Size(705, 31);
        	this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        	this.pictureBox1.TabIndex = 5;
        	this.pictureBox1.TabStop = false;
        	//
        	// stats
        	//
        	this.stats.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        	this.stats.AutoSize = true;
        	this.stats.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        	this.stats.Location = new System.Drawing.Point(128, 566);
        	this.stats.Name = "stats";
        	this.stats.Size = new System.Drawing.Size(95, 15);
        	this.stats.TabIndex = 7;
        	this.stats.Text = "Programm Loaded";
        	this.stats.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	//
        	// ModManagerForm
        	//
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.ClientSize = new System.Drawing.Size(705, 590);
        	this.Controls.Add(this.stats);
        	this.Controls.Add(this.tabControl1);
        	this.Controls.Add(this.pictureBox1);
        	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        	this.MainMenuStrip = this.menuStrip1;
        	this.Name = "ModManagerForm";
        	this.Text = "MassEffect2 INI Mod Manager (v0.3 by PrivoNex)";
        	this.splitContainer1.Panel1.ResumeLayout(false);
        	this.splitContainer1.Panel1.PerformLayout();
        	this.splitContainer1.Panel2.ResumeLayout(false);
        	this.splitContainer1.Panel2.PerformLayout();
        	this.splitContainer1.ResumeLayout(false);
        	this.menuStrip3.ResumeLayout(false);
        	this.menuStrip3.PerformLayout();
        	this.menuStrip4.ResumeLayout(false);
        	this.menuStrip4.PerformLayout();
        	this.menuStrip6.ResumeLayout(false);
        	this.menuStrip6.PerformLayout();
        	this.menuStrip2.ResumeLayout(false);
        	this.menuStrip2.PerformLayout();
        	this.tabControl1.ResumeLayout(false);
        	this.tabMods.ResumeLayout(false);
        	this.tabAdv.ResumeLayout(false);
        	this.tabAdv.PerformLayout();
        	this.splitContainer2.Panel1.ResumeLayout(false);
        	this.splitContainer2.Panel2.ResumeLayout(false);
        	this.splitContainer2.Panel2.PerformLayout();
        	this.splitContainer2.ResumeLayout(false);
        	((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
        	this.menuStrip5.ResumeLayout(false);
        	this.menuStrip5.PerformLayout();
        	this.panel1.ResumeLayout(false);
        	this.panel1.PerformLayout();
        	this.menuStrip1.ResumeLayout(false);
        	this.menuStrip1.PerformLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// One mod section. A single .me2mod file can produce several of these, one per ###MOD:
        /// header.
        /// </summary>
        private class ModFile
        {
            private string m_filename;
            public string FileName
            {
                get { return m_filename; }
                set { m_filename = value; }
            }
            private string m_name;
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }
            private string m_author;
            public string Author
            {
                get { return m_author; }
                set { m_author = value; }
            }
            private string m_content;

            public string Content
            {
                get { return m_content; }
                set { m_content = value; }
            }
            /// <summary>
            /// Name falls back to the file name, so for a non-null f it is never null; ApplyAndSave
            /// and the refresh match ActiveMods.txt lines against this value.
            /// </summary>
            public ModFile(string f, string n, string a, string c) { FileName = f; Name = n == null ? f : n; Author = a; Content = c; }

            /// <summary>
            /// List text is "file.name"; for example, file tweaks.me2mod with "###MOD: Faster"
            /// shows "tweaks.Faster", and a file without headers shows "tweaks.tweaks".
            /// </summary>
            public override string ToString() { return FileName + (Name == null ? "" : "." + Name); }
        }
        /// <summary>
        /// Order matters: the controls must exist before the refresh fills lb_mods and LoadINI
        /// fills the grid. The refresh here runs on an empty list, so it only reads ActiveMods.txt.
        /// If original.ini is missing, the exception escapes the constructor.
        /// </summary>
        public ModManagerForm()
        {
            InitializeComponent();
            ClickRefreshModList(null, null);
            LoadINI(LoadOriginal);
        }

        void ClickModsApplyAndSave(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = GetME2Path + "\\BioGame\\Config\\PC\\Cooked";
            if (sfd.ShowDialog() != DialogResult.OK)
                return;
            ApplyAndSave(sfd.FileName,false);
        }

        /// <summary>
        /// Starts from a fresh original rather than cini, so INI Editor edits are not part of the
        /// output; only the checked mods are.
        /// </summary>
        void ApplyAndSave(string filename,bool showMsgBox)
        {
            DateTime startTime = System.DateTime.Now;
            // load original
            CoalescedINI modded = LoadOriginal;
            State("Applying mods...");
            List<string> ActivatedMods = new List<string>();
            foreach (ModFile f in lb_mods.CheckedItems)
            {
                // Content holds whatever is in the editor box for that mod (TCModContent writes it
                // back), so edits not yet saved to disk are applied too.
                modded.ReadableTXTApply(f.Content);
                ActivatedMods.Add(f.Name);
            }
            // Records exactly what was applied, so the next refresh re-checks these mods by Name.
            File.WriteAllLines(Application.StartupPath + "/ActiveMods.txt", ActivatedMods.ToArray());
            // The elapsed time is printed with TimeSpan.ToString, for example "00:00:01.2345678".
            string msg = String.Format("{0} Mods applied in ({1})\n", ActivatedMods.Count,(DateTime.Now - startTime).ToString());
            State(msg);
            if (showMsgBox)
            {
                foreach (string s in ActivatedMods)
                    msg += s + "\n";
                MessageBox.Show(msg);
            }
            // An existing target is renamed, not overwritten, to "<filename>.<ticks>.bak"; the
            // tick count keeps repeated saves from colliding.
            if (File.Exists(filename))
            {
                string backup = filename + "." + System.DateTime.Now.Ticks + ".bak";
                File.Move(filename,backup);
                State("Backup '" + backup + "' created...");
            }

            // The ini is serialized into memory first, so the target file is only created once
            // serialization has finished.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
            modded.Serialize(bw);
            File.WriteAllBytes(filename, ms.ToArray());
            State("Successfully saved ini.");
            bw.Close();
        }

        /// <summary>
        /// Rebuilds lb_mods from disk. Any in-memory edits to mod contents are discarded, while the
        /// checked state survives through ActiveMods.txt.
        /// </summary>
        void ClickRefreshModList(object sender, EventArgs e)
        {
            // Save current state
            List<string> coveredFiles = new List<string>();
            foreach (ModFile mf in lb_mods.CheckedItems)
                coveredFiles.Add(mf.Name);
            
            // The file is rewritten only when the list has items, so the first refresh over the
            // still-empty list keeps the previous selection instead of clearing it.
            if (lb_mods.Items.Count > 0)
                File.WriteAllLines(Application.StartupPath + "/ActiveMods.txt", coveredFiles.ToArray());

            // refresh
            lb_mods.Items.Clear();

            List<string> ActivatedMods = File.Exists(Application.StartupPath + "/ActiveMods.txt") ? 
                                                    new List<string>(File.ReadAllLines(Application.StartupPath + "/ActiveMods.txt"))
                                                    : new List<string>();
            // Both the startup folder and its mods subfolder are searched, top level only; a name
            // present in both places yields two separate items.
            List<string> detectedfiles = new List<string>(Directory.GetFiles(Application.StartupPath, "*.me2mod"));
            if (Directory.Exists(Application.StartupPath + "/mods"))
                detectedfiles.AddRange(Directory.GetFiles(Application.StartupPath + "/mods", "*.me2mod"));
            foreach (string file in detectedfiles)
            {
                string fname = Path.GetFileNameWithoutExtension(file);

                string ModName = null;
                string Author = null;
                System.Text.StringBuilder tb = new StringBuilder();

                // ###AUTHOR: sets the author for every later section in the file. ###MOD: closes
                // the current section and names the next one. All other lines are section text.
                // Both prefixes match case-insensitively; 10 and 7 are the prefix lengths.
                foreach (string line in File.ReadAllLines(file))
                {
                    // A failing line is reported, appended to errorlog.txt and skipped, and
                    // parsing continues with the next line.
                    try
                    {
                        if (line.StartsWith("###AUTHOR:", StringComparison.InvariantCultureIgnoreCase))
                            Author = line.Substring(10).Trim();
                        else if (line.StartsWith("###MOD:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A header with no text gathered since the previous header is dropped.
                            // Text before the first header becomes a section named after the file.
                            if (tb.Length > 0)
                            {
                                lb_mods.Items.Add(new ModFile(fname, ModName, Author, tb.ToString()), ActivatedMods.Contains(ModName ?? fname));
                                tb = new StringBuilder();
                            }
                            ModName = line.Substring(7).Trim();
                        }
                        else tb.AppendLine(line);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error occured while trying to parse '" + fname + "', during line:\n'" + line + "'\nThe line will be ignored...");
                        File.AppendAllText(Application.StartupPath + "/errorlog.txt", "Time:" + System.DateTime.Now.ToString() +
                                                                                       "\nFile:" + fname + "\nLine:" + line + "\nException:\n" + ex.ToString() + "\n");
                    }
                }
                // The last section is always added, even when empty, so a file with no text still
                // shows up in the list.
                lb_mods.Items.Add(new ModFile(fname, ModName, Author, tb.ToString()), ActivatedMods.Contains(ModName ?? fname));
            }
        }

        /// <summary>
        /// Swaps the selection with the next entry and keeps it selected. Does nothing at the last
        /// row or with no selection.
        /// </summary>
        void ClickMoveDown(object sender, EventArgs e)
        {
            int index = lb_mods.SelectedIndex;
            if (index < 0 || index == lb_mods.Items.Count - 1) return;
            // Both check marks are captured first and reapplied after the swap, so each mod keeps
            // its own check in its new row.
            bool c0 = lb_mods.GetItemChecked(index), c1 = lb_mods.GetItemChecked(index + 1);
            Object o1 = lb_mods.Items[index + 1];
            lb_mods.Items[index + 1] = lb_mods.Items[index];
            lb_mods.Items[index] = o1;
            lb_mods.SetItemChecked(index + 1, c0);
            lb_mods.SetItemChecked(index, c1);
            lb_mods.SelectedIndex = index + 1;
        }
        /// <summary>
        /// Swaps the selection with the previous entry. Does nothing at the first row or with no
        /// selection.
        /// </summary>
        void ClickMoveUp(object sender, EventArgs e)
        {
            int index = lb_mods.SelectedIndex;
            if (index <= 0) return;
            bool c0 = lb_mods.GetItemChecked(index), c1 = lb_mods.GetItemChecked(index - 1);
            Object o1 = lb_mods.Items[index - 1];
            lb_mods.Items[index - 1] = lb_mods.Items[index];
            lb_mods.Items[index] = o1;
            lb_mods.SetItemChecked(index - 1, c0);
            lb_mods.SetItemChecked(index, c1);
            lb_mods.SelectedIndex = index - 1;
        }

        /// <summary>
        /// Setting rtb_modcontent.Text raises TextChanged, so TCModContent runs and writes the same
        /// text back into the item.
        /// </summary>
        void ICSelectedMod(object sender, EventArgs e)
        {
            if (lb_mods.SelectedItem != null)
            {
                ModFile select = (lb_mods.SelectedItem as ModFile);
                rtb_modcontent.Text = select.Content;
                lbl_modcurrent.Text = select.ToString() + " by " + (select.Author == null ? "?" : select.Author);
            }
        }

        /// <summary>
        /// Typing changes only the in-memory ModFile; the file on disk stays as it was until "Save
        /// as new mod" writes the box text. With nothing selected, typed text is kept only in the
        /// box.
        /// </summary>
        void TCModContent(object sender, EventArgs e)
        {
            if (lb_mods.SelectedItem != null)
            {
                ModFile select = (lb_mods.SelectedItem as ModFile);
                select.Content = rtb_modcontent.Text;
                lbl_modcurrent.Text = select.ToString() + " by " + (select.Author == null ? "?" : select.Author);
            }
        }

        void ClickINILoadOriginal(object sender, EventArgs e)
        {
            LoadINI(LoadOriginal);
        }
        void ClickINILoad(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = GetME2Path + "\\BioGame\\Config\\PC\\Cooked";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                State("Loading " + ofd.FileName + " ...");
                // FileShare.ReadWrite allows opening a file that another program still holds open
                // for writing.
                FileStream fs = File.Open(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader br = new BinaryReader(fs);
                cini = new CoalescedINI();
                cini.Deserialize(br);
                br.Close();
                LoadINI(cini);
            }
        }

        /// <summary>
        /// Rebuilds the entry list from ini and reapplies the current path filter; any text in the
        /// value filter box is not applied again until it changes.
        /// </summary>
        void LoadINI(CoalescedINI ini)
        {
            cini = ini;
            smartentries = new List<INIEntry>();
            ini.GetAllINIEntries(smartentries);
            ChangedFilterSmartPath(null, null);
            State("Ini successfully loaded. " + smartentries.Count + " SmartEdit entries resolved...");
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so unlike ApplyAndSave this path makes no
        /// backup.
        /// </summary>
        void ClickINISave(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            string me2path = GetME2Path;
            if (me2path != null)
                sfd.FileName = me2path + "\\BioGame\\Config\\PC\\Cooked\\Coalesced.ini";
            sfd.AddExtension = true;
            sfd.DefaultExt = "ini";
            if (cini == null) return;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BinaryWriter bw = new BinaryWriter(File.Open(sfd.FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                cini.Serialize(bw);
                bw.Close();
            }
        }
        /// <summary>
        /// Builds a mod from cini against original.ini, including the changes made with "Apply
        /// changes".
        /// </summary>
        void ClickModCreateFromCurrent(object sender, EventArgs e)
        {
            if (cini == null) return;
            CreateSaveMod(cini);
        }

        void ICSelectedEntry(object sender, EventArgs e)
        {
            rtb_values.BackColor = Color.LightGreen;
        }

        void ClickEntryApplyChanges(object sender, EventArgs e)
        {
            // DGSelectedRow indexes the current filtered list and is reset to -1 whenever that list
            // is rebuilt.
            if (DGSelectedRow < 0 || DGSelectedRow >= filteredentries.Count)return;         
            // Replaces the entry's values with the box's lines. Green marks applied text and coral
            // marks pending edits, as set by rtb_values_TextChanged.
            filteredentries[DGSelectedRow].ValueArray = rtb_values.Lines;
            rtb_values.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Case-insensitive substring match on INIPath. The two filters never combine: each
        /// rebuilds from smartentries using only its own box. Resetting DGSelectedRow stops Apply
        /// changes from writing into a row of the old list.
        /// </summary>
        void ChangedFilterSmartPath(object sender, EventArgs e)
        {
            filteredentries = new List<INIEntry>();
            DGSelectedRow = -1;
            if (tb_identfilter.Text.Length == 0)
                filteredentries = smartentries;
            else
            {
                foreach (INIEntry ie in smartentries)
                    if (ie.INIPath.ToLower().Contains(tb_identfilter.Text.ToLower()))
                        filteredentries.Add(ie);
            }
            lbl_filteredentries.Text = filteredentries.Count + " entries";
            // Binding a plain List shows its current contents; later changes to the list itself do
            // not refresh the grid, which is why each filter assigns a new list.
            dataGridView1.DataSource = filteredentries;
        }

        /// <summary>
        /// An entry is kept when any of its non-empty values contains the text, case-insensitively.
        /// The break adds it only once, however many values match.
        /// </summary>
        void ChangedFilterData(object sender, EventArgs e)
        {
            filteredentries = new List<INIEntry>();
            DGSelectedRow = -1;
            if (tb_contentfilter.Text.Length == 0)
                filteredentries = smartentries;
            else
            {
                foreach (INIEntry ie in smartentries)
                {
                    foreach (string s in ie.Values)
                        if (s != null && s.Length > 0 && s.ToLower().Contains(tb_contentfilter.Text.ToLower()))
                        {
                            filteredentries.Add(ie);
                            break;
                        }
                }
            }
            lbl_filteredentries.Text = filteredentries.Count + " entries";
            dataGridView1.DataSource = filteredentries;
        }

        /// <summary>
        /// Loads any chosen ini and turns its differences from original.ini into a mod; cancelling
        /// the dialog leaves other null and returns.
        /// </summary>
        void ClickModCreateFromINI(object sender, EventArgs e)
        {
            MessageBox.Show("Select the ini containing the changes for the mod.");
            CoalescedINI other = null;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = GetME2Path + "\\BioGame\\Config\\PC\\Cooked";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Byte[] initext = File.ReadAllBytes(ofd.FileName);
                MemoryStream ms = new MemoryStream(initext);
                BinaryReader br = new BinaryReader(ms);
                other = new CoalescedINI();
                other.Deserialize(br);
            }
            if (other == null)return;
            CreateSaveMod(other);
        }

        /// <summary>
        /// GetDifferenceINI receives the changed ini first and original.ini second. The result is
        /// written as readable mod text; the mod list is not refreshed here, so the new file
        /// appears only after "Refresh List".
        /// </summary>
        public void CreateSaveMod(CoalescedINI ini)
        {
            CoalescedINI original = LoadOriginal;
            CoalescedINI diffini = CoalescedINI.GetDifferenceINI(ini, original);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Application.StartupPath;
            sfd.DefaultExt = ".me2mod";
            sfd.AddExtension = true;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                File.WriteAllText(sfd.FileName, diffini.ToReadableTXT());
        }

        /// <summary>
        /// Any change to the box turns it coral, including changes made by code, which is why the
        /// grid click sets green afterwards.
        /// </summary>
        void rtb_values_TextChanged(object sender, EventArgs e)
        {
            rtb_values.BackColor = Color.Coral;
        }

        void launchME2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LaunchME2();
        }

        /// <summary>
        /// Starts Binaries\MassEffect2.exe under the game folder and returns without waiting for
        /// it.
        /// </summary>
        private void LaunchME2()
        {
            string me2Launcher = GetME2Path + "\\Binaries\\MassEffect2.exe";
            if (!File.Exists(me2Launcher))
            {
                MessageBox.Show(me2Launcher + " could not be found. Aborting...");
                return;
            }
            State("Launching " + me2Launcher + " ...");
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = me2Launcher;
            proc.Start();
        }

        /// <summary>
        /// Saves straight over the game's Coalesced.ini, keeping the previous file as a timestamped
        /// backup, then starts the game. Does nothing when no game folder is found.
        /// </summary>
        private void autoApplyAndLaunchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string me2path = GetME2Path;
            if (me2path == null) return;
            ApplyAndSave(me2path + "\\BioGame\\Config\\PC\\Cooked\\Coalesced.ini",false);
            LaunchME2();
        }

        /// <summary>
        /// The range check ignores header clicks (RowIndex -1) and clicks outside the bound list;
        /// the index is stored in DGSelectedRow in the same expression.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= filteredentries.Count) return;
            INIEntry n = filteredentries[DGSelectedRow = e.RowIndex];
            rtb_values.Lines = n.ValueArray;
            dataentrylabel.Text = n.ToString();
            // Must follow the Lines assignment, which has just turned the box coral through
            // TextChanged.
            rtb_values.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Writes the editor box text as it is. The refresh runs even when the dialog is cancelled,
        /// so it also saves the checks to ActiveMods.txt and reloads every mod from disk.
        /// </summary>
        private void saveAsNewModToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Application.StartupPath;
            sfd.DefaultExt = ".me2mod";
            sfd.AddExtension = true;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                File.WriteAllText(sfd.FileName,rtb_modcontent.Text);
            ClickRefreshModList(null,null);
        }
    }
}
