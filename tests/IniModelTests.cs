/*
 * Unit tests of the ini model that need no form. CoalescedINI holds files, INI holds sections,
 * INISubSection holds keys, INIEntry holds values, and INIValue parses one struct-like value. The
 * helpers build a one-file ini from section text, or an INIValue from its text read as UTF-8
 * bytes. Each test traces a small input through parsing, mod application or serialization and
 * checks the exact result.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ModManager.Tests
{
    public class IniModelTests
    {
        /// <summary>
        /// Lookups such as GetEntry("Game.ini/…") find this file by the trailing part of its
        /// backslash path.
        /// </summary>
        const string Path = @"..\Config\Game.ini";

        static CoalescedINI Ini(string content)
        {
            CoalescedINI ini = new CoalescedINI();
            // Passing true to ParseSections clears the file before parsing.
            ini[1, Path].ParseSections(content, true);
            return ini;
        }

        static INIValue Value(string text)
        {
            INIValue v = new INIValue();
            v.Deserialize(new BinaryReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));
            return v;
        }

        [Fact]
        public void ApplyModCountsRemovalsAndAdditionsAndRevertSwapsThem()
        {
            CoalescedINI ini = Ini("[S]\nKey=1\nKey=2\n");
            CoalescedINI mod = new CoalescedINI();
            INISubSection s = mod[1, Path]["S"];
            s["-Key"].Add("1");
            s["+Key"].Add("2");
            s["+Key"].Add("3");
            s["Plain"].Add("4");

            // The result counts removals, then additions. -Key=1 removes "1", and +Key=2 adds
            // nothing because "2" is already there, while +Key=3 adds "3", giving {1, 1}. Plain
            // carries no sign and is not applied.
            Assert.Equal(new[] { 1, 1 }, ini.ApplyMod(mod, false));
            Assert.Equal(new[] { "2", "3" }, ini.GetEntry("Game.ini/S/Key").Values);
            Assert.Equal(new[] { "Key" }, ini[1, Path]["S"].Entries.Select(e => e.Name));

            // Reverting swaps the roles of the signs: "2" and "3" are removed and "1" is added
            // back, giving {2, 1}.
            Assert.Equal(new[] { 2, 1 }, ini.ApplyMod(mod, true));
            Assert.Equal(new[] { "1" }, ini.GetEntry("Game.ini/S/Key").Values);
        }

        [Fact]
        public void GetEntryFindsTheFileByPartOfItsPathAndCreatesWhatIsMissing()
        {
            CoalescedINI ini = Ini("[S]\nKey=1\n");
            Assert.Equal("1", ini.GetEntry("Game.ini/S/Key").FirstValue);
            // A missing section and key are created empty, so Content gains a bare [New] header.
            // An unknown file yields null instead.
            Assert.Empty(ini.GetEntry("Game.ini/New/Key").Values);
            Assert.Equal("[S]\nKey=1\n[New]\n", ini[1, Path].Content);
            Assert.Null(ini.GetEntry("Other.ini/S/Key"));
        }

        [Fact]
        public void INIValueReadsAndWritesANestedStructAndRefusesABadSeparator()
        {
            // The comma inside quotes does not split, so the quoted member keeps its full text,
            // quotes included, as its name. Serializing reproduces the input exactly.
            const string text = "(A=1,B=(C=2),\"x,y\")";
            INIValue v = Value(text);
            Assert.Equal(new[] { "A", "B", "\"x,y\"" }, v.Values.Select(m => m.Name));
            Assert.Equal("C", v.Values[1].Values[0].Values[0].Name);
            StringBuilder b = new StringBuilder();
            v.Serialize(b);
            Assert.Equal(text, b.ToString());

            // A closing quote must be followed by a separator or the end of the struct, so "b"
            // right after it throws.
            Assert.Throws<InvalidDataException>(() => Value("(\"a\"b)"));
        }

        [Fact]
        public void ParseSectionsMergesRepeatedHeadersSkipsLinesBeforeTheFirstAndMergesWithoutClear()
        {
            INI ini = new INI(1, Path);
            // Loose=0 comes before any header and is dropped. CRLF and LF both end lines, and the
            // second [S] merges into the first S, which keeps its place.
            ini.ParseSections("Loose=0\r\n[S]\r\nKey=1\r\n[T]\nOther=2\n[S]\nKey=3\n", true);
            Assert.Equal("[S]\nKey=1\nKey=3\n[T]\nOther=2\n", ini.Content);
            ini.ParseSections("[T]\nOther=4\n", false);
            Assert.Equal("[S]\nKey=1\nKey=3\n[T]\nOther=2\nOther=4\n", ini.Content);
            ini.ParseSections("[U]\nNew=5\n", true);
            Assert.Equal("[U]\nNew=5\n", ini.Content);
        }

        [Fact]
        public void ParseAndAddRemovesOnMinusAddsOnPlusAndKeepsCommentsWithoutValues()
        {
            INISubSection s = new INI(1, Path)["S"];
            // Trace: 1 and 2 are added, -Key=1 removes 1, +Key=3 adds 3 and --Key=2 removes 2,
            // leaving 3. The comment and Flag become entries without values.
            foreach (string line in new[] { "Key=1", "Key=2", "-Key=1", "+Key=3", "--Key=2", "; a note", "Flag" })
                s.ParseAndAdd(line);
            Assert.Equal(new[] { "3" }, s["Key"].Values);
            Assert.True(s["; a note"].IsComment());
            Assert.Equal(new[] { "Key", "; a note", "Flag" }, s.Entries.Select(e => e.Name));
            Assert.All(s.Entries.Skip(1), e => Assert.Empty(e.Values));
            StringBuilder b = new StringBuilder();
            s.Serialize(b);
            // The comment is written without values, while Flag has no values and is not written
            // at all.
            Assert.Equal("[S]\nKey=3\n; a note\n", b.ToString());
        }

        [Fact]
        public void EntryAddNumbersTheIdPlaceholderAndValueArrayTrimsAndDropsBlanks()
        {
            INIEntry e = new INI(1, Path)["S"]["List"];
            // "#" becomes the entry's value count at the time of adding: 0, then 1 after the null
            // is skipped.
            e.Add("(Id=#,X=1)");
            e.Add(null);
            e.Add("(Id=#,X=2)");
            Assert.Equal(new[] { "(Id=0,X=1)", "(Id=1,X=2)" }, e.Values);

            // The setter trims, drops whitespace-only lines and leaves "#" unnumbered.
            e.ValueArray = new[] { "  a ", "   ", "(Id=#,X=3)" };
            Assert.Equal(new[] { "a", "(Id=#,X=3)" }, e.Values);
        }

        [Fact]
        public void SerializeRefusesContentWithANul()
        {
            INI ini = new INI(1, Path);
            ini["S"]["Key"].Add("a\0b");
            Assert.Throws<InvalidDataException>(() => ini.Serialize(new BinaryWriter(new MemoryStream())));
        }
    }
}
