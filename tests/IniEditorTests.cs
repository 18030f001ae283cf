/*
 * Form-level tests of the ini editor tab. Each test starts from the original ini that the base
 * class copies into place, then drives the form the way a user would. Typing into the identifier
 * and content filters narrows the grid, and clicking a row loads that entry's values into the
 * values box. Apply changes writes the edited values back into the form's loaded CoalescedINI. The
 * last tests load a different ini from disk and save or diff the edited one.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ModManager.Tests
{
    public class IniEditorTests : FormTestBase
    {
        /// <summary>
        /// Smart path of the edited entry in the form file/section/key, where the file part matches
        /// by file name alone.
        /// </summary>
        const string FrameRate = "BioEngine.ini/Engine.Engine/MaxSmoothedFrameRate";

        /// <summary>
        /// The filter label reads "N entries", where N is the number of rows left after both
        /// filters.
        /// </summary>
        string Shown
        {
            get { return Control<Label>("lbl_filteredentries").Text; }
        }

        [Fact]
        public void FiltersBySmartPathAndByDataThenAppliesTheEditedValues()
        {
            Start();
            Control<TextBox>("tb_identfilter").Text = "playerinput";
            Assert.Equal("2 entries", Shown);
            // The content filter matches regardless of case, so "movebackward" keeps only the
            // entry whose values hold MoveBackward, the key Bindings entry.
            Control<TextBox>("tb_contentfilter").Text = "movebackward";
            Assert.Equal("1 entries", Shown);

            // Selecting row 0 puts that entry's values into the values box, one value per line.
            ClickRow(0);
            RichTextBox values = Control<RichTextBox>("rtb_values");
            Assert.Equal(new[] { "(Name=\"W\",Command=\"MoveForward\")", "(Name=\"S\",Command=\"MoveBackward\")" }, values.Lines);
            // Applying trims each line and drops blank ones, so " A ", "" and "B" are stored as
            // the two values A and B.
            values.Lines = new[] { " A ", "", "B" };
            Click("applyChangesToolStripMenuItem");
            Assert.Equal(new[] { "A", "B" }, LoadedIni.GetEntry("BioInput.ini/Engine.PlayerInput/Bindings").Values);
        }

        [Fact]
        public void ApplyChangesWithNoRowSelectedOrAfterAFilterChangeChangesNothing()
        {
            Start();
            // The readable text is the baseline. Apply is tried with no row picked and right after
            // each filter change, and none of these may alter the ini.
            string before = LoadedIni.ToReadableTXT();
            Click("applyChangesToolStripMenuItem");
            ClickRow(1);
            Control<TextBox>("tb_identfilter").Text = "input";
            Click("applyChangesToolStripMenuItem");
            ClickRow(0);
            Control<TextBox>("tb_contentfilter").Text = "0";
            Click("applyChangesToolStripMenuItem");
            Assert.Equal(before, LoadedIni.ToReadableTXT());
        }

        [Fact]
        public void LoadingAnotherIniShowsItsOwnRows()
        {
            Start();
            CoalescedINI other = new CoalescedINI();
            // The indexer creates the file, its section and its key on first use, so one Add gives
            // a one-entry ini.
            other[1, "Other.ini"]["Section"]["Key"].Add("1");
            using (BinaryWriter w = new BinaryWriter(File.Create(Game + "/other.ini")))
                other.Serialize(w);
            ClickAnswering("otherIniToolStripMenuItem", Game + "/other.ini");
            Assert.Equal("1 entries", Shown);
            Assert.Equal(1, Control<DataGridView>("dataGridView1").Rows.Count);
            // The file is let go once it is read.
            File.Open(Game + "/other.ini", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

            // Switching back shows the original's 7 entries again rather than the other file's
            // single row.
            Click("originalIniToolStripMenuItem");
            Assert.Equal("7 entries", Shown);
            Assert.Equal(7, Control<DataGridView>("dataGridView1").Rows.Count);
        }

        [Fact]
        public void SaveAndCreateModWriteTheEditedValues()
        {
            Start();
            Control<TextBox>("tb_identfilter").Text = "MaxSmoothed";
            ClickRow(0);
            Control<RichTextBox>("rtb_values").Text = "90";
            Click("applyChangesToolStripMenuItem");

            // The saved file is read back from disk, so this checks the serialized value and not
            // only the in-memory one.
            ClickAnswering("currentINIToolStripMenuItem", Game + "/saved.ini");
            Assert.Equal(new[] { "90" }, Read(Game + "/saved.ini").GetEntry(FrameRate).Values);
            // With no game folder picked, Save proposes no file of its own.
            Properties.Settings.Default.PathME2 = "";
            Assert.Equal("", ClickAnswering("currentINIToolStripMenuItem", Game + "/saved2.ini"));

            // What Create mod writes after its dialog, applied onto a fresh original.
            string mod = CoalescedINI.GetDifferenceINI(LoadedIni, Form.LoadOriginal).ToReadableTXT();
            CoalescedINI fresh = Form.LoadOriginal;
            fresh.ReadableTXTApply(mod);
            Assert.Equal(new[] { "90" }, fresh.GetEntry(FrameRate).Values);
        }
    }
}
