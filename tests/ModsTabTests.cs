/*
 * Form-level tests of the mods tab. The form finds .me2mod files next to the program and in its
 * mods folder, and splits each file into named mods at ###MOD lines. The checked mods are
 * remembered through ActiveMods.txt and applied in list order onto the original ini. The tests
 * cover listing, refreshing, editing a mod's text, reordering and the one-click apply and launch.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ModManager.Tests
{
    public class ModsTabTests : FormTestBase
    {
        /// <summary>
        /// Two mods on one key. F1 swaps Tilde for F1 and F2 swaps F1 for F2, so the result depends
        /// on the order they are applied in.
        /// </summary>
        const string Keys = "###MOD:F1\n###FILE:BioInput.ini\n[Engine.Console]\n-ConsoleKey=Tilde\nConsoleKey=F1\n"
                          + "###MOD:F2\n###FILE:BioInput.ini\n[Engine.Console]\n-ConsoleKey=F1\nConsoleKey=F2\n";

        [Fact]
        public void StartListsTheModsBesideTheExeAndInModsAndLoadsOriginalIni()
        {
            WriteMod("beside.me2mod", "###MOD:One\nA=1\n");
            Directory.CreateDirectory(Startup + "/mods");
            File.WriteAllText(Startup + "/mods/inside.me2mod", "###MOD:Two\nB=2\n");
            Start();
            // Each item is named file name without extension, a dot, then the mod name.
            Assert.Equal(new[] { "beside.One", "inside.Two" }, ModNames);
            Assert.Equal("7 entries", Control<Label>("lbl_filteredentries").Text);
            Assert.Equal("Ini successfully loaded. 7 SmartEdit entries resolved...", Control<Label>("stats").Text);
        }

        [Fact]
        public void RefreshListSplitsAtModLinesAndKeepsTheChecksThroughActiveMods()
        {
            // The author line sits before the first mod, and spaces after "###MOD:" are trimmed. A
            // file with no ###MOD line becomes one mod named after the file.
            WriteMod("pack.me2mod", "###AUTHOR: Ann\n###MOD: One\nA=1\n###MOD: Two\nB=2\n");
            WriteMod("plain.me2mod", "C=3\n");
            Start();
            Assert.Equal(new[] { "pack.One", "pack.Two", "plain.plain" }, ModNames);
            Mods.SetItemChecked(1, true);
            Mods.SetItemChecked(2, true);
            // Refresh writes the checked mods' names, without the file part, to ActiveMods.txt,
            // then rebuilds the list and re-checks it from that file.
            Click("refreshListToolStripMenuItem");
            Assert.Equal(new[] { "Two", "plain" }, File.ReadAllLines(Startup + "/ActiveMods.txt"));
            Assert.Equal(new[] { 1, 2 }, Mods.CheckedIndices.Cast<int>());

            Mods.SetItemChecked(1, false);
            Mods.SetItemChecked(2, false);
            Click("refreshListToolStripMenuItem");
            Assert.Empty(Mods.CheckedIndices);
        }

        [Fact]
        public void SelectingAModShowsItsTextAndAuthorAndEditingTheTextChangesIt()
        {
            WriteMod("pack.me2mod", "###AUTHOR: Ann\n###MOD: One\nA=1\n###MOD: Two\nB=2\n");
            Start();
            RichTextBox text = Control<RichTextBox>("rtb_modcontent");
            Mods.SelectedIndex = 1;
            Assert.Equal("B=2", text.Text.Trim());
            Assert.Equal("pack.Two by Ann", Control<Label>("lbl_modcurrent").Text);

            // The edited text is kept for that mod when the selection moves away and comes back.
            text.Text = "B=3";
            Mods.SelectedIndex = 0;
            Mods.SelectedIndex = 1;
            Assert.Equal("B=3", text.Text);
        }

        [Fact]
        public void MoveUpAndMoveDownReorderTheModsAndSoTheOrderTheyAreAppliedIn()
        {
            WriteMod("keys.me2mod", Keys);
            Start();
            Mods.SetItemChecked(1, true);
            Mods.SelectedIndex = 1;
            Click("moveUpToolStripMenuItem");
            Assert.Equal(new[] { "keys.F2", "keys.F1" }, ModNames);
            // The check moves with its mod.
            Assert.Equal(new[] { 0 }, Mods.CheckedIndices.Cast<int>());
            Mods.SetItemChecked(1, true);
            // F2 goes first: it finds no F1 to remove and adds F2, then F1 removes nothing useful
            // and adds F1, leaving F2 then F1.
            Call("ApplyAndSave", Game + "/up.ini", false);
            Assert.Equal(new[] { "F2", "F1" }, Read(Game + "/up.ini").GetEntry("BioInput.ini/Engine.Console/ConsoleKey").Values);

            Click("moveDownToolStripMenuItem");
            Assert.Equal(new[] { "keys.F1", "keys.F2" }, ModNames);
            // F1 first replaces Tilde with F1, then F2 removes that F1 and adds F2, leaving only
            // F2.
            Call("ApplyAndSave", Game + "/down.ini", false);
            Assert.Equal(new[] { "F2" }, Read(Game + "/down.ini").GetEntry("BioInput.ini/Engine.Console/ConsoleKey").Values);
        }

        [Fact]
        public void OneClickAppliesTheCheckedModsKeepsABackupAndLaunchesTheGame()
        {
            WriteMod("keys.me2mod", Keys);
            Start();
            Mods.SetItemChecked(0, true);
            Click("autoApplyAndLaunchToolStripMenuItem");

            Assert.Equal(new[] { "F1" }, Read(GameIni).GetEntry("BioInput.ini/Engine.Console/ConsoleKey").Values);
            // The backup sits beside the game's Coalesced.ini and is byte-for-byte the
            // original.ini it replaced.
            string backup = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(GameIni), "Coalesced.ini.*.bak"));
            Assert.Equal(File.ReadAllBytes(Startup + "/original.ini"), File.ReadAllBytes(backup));
            Assert.Equal(new[] { "F1" }, File.ReadAllLines(Startup + "/ActiveMods.txt"));
            string log = Game + "/Binaries/started.log";
            // The game runs as its own process and appends started.log beside itself, so the test
            // polls for up to about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(log));
        }

        [Fact]
        public void OneClickWithNoValidGameFolderPickedSavesNothing()
        {
            WriteMod("keys.me2mod", Keys);
            Start();
            Mods.SetItemChecked(0, true);
            // With no game folder set, a folder dialog opens, and the null answer cancels it.
            // Nothing is applied, so ActiveMods.txt is never written.
            Properties.Settings.Default.PathME2 = "";
            ClickAnswering("autoApplyAndLaunchToolStripMenuItem", null);
            Assert.False(File.Exists(Startup + "/ActiveMods.txt"));
        }
    }
}
