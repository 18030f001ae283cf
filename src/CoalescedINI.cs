/*
 * Holds a set of INI files read from one binary container, and compares, patches and converts them
 * as text. GetDifferenceINI builds a mod whose entry names carry a '-' or '+' prefix for each
 * removed or added value, and ApplyMod replays such a mod onto another set, forward or in reverse.
 * The indexers here and in INI and INISubSection create any missing file, section or entry on
 * lookup, so even reads through them can grow the tree. Deserialize and Serialize handle the
 * binary layout, while ToReadableTXT and ReadableTXTApply use a text form split by "###FILE:"
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace ModManager
{
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class CoalescedINI
    {
        public uint ID { get; set; }
        /// <summary>
        /// Builds a new array on each read, so changes to the array do not reach inis.
        /// </summary>
        public INI[] inis_A
        {
            get
            {
                return inis.ToArray();
            }
        }

        public List<INI> inis { get; set; }

        /// <summary>
        /// Records only the differences between each file and section of org and its match in
        /// altered. A value only in org goes under "-Name", a value only in altered under "+Name":
        /// Foo=[a,b] in org and Foo=[b,c] in altered gives -Foo=[a] and +Foo=[c]. Files and
        /// sections found only in altered are not visited, and a missing one looked up in altered
        /// is added to it empty.
        /// </summary>
        public static CoalescedINI GetDifferenceINI(CoalescedINI altered, CoalescedINI org)
        {
            CoalescedINI mod = new CoalescedINI();

            foreach (INI orig in org.inis)
            {
                INI modified = altered[orig.ID, orig.Path];

                foreach (INISubSection oriSec in orig.Sections)
                {
                    INISubSection mSec = modified[oriSec.Name];
                    // Names compared in the first pass, so the second pass only picks up entries
                    // that org's section lacks.
                    List<string> modifiedEntries = new List<string>();
                    foreach (INIEntry orgEnt in oriSec.Entries)
                    {
                        INIEntry menty = mSec[orgEnt.Name];
                        foreach (string vOld in orgEnt.Values)
                            if (!menty.Values.Contains(vOld))
                                mod[orig.ID, orig.Path][oriSec.Name]["-" + orgEnt.Name].Add(vOld);


                        foreach (string vNew in menty.Values)
                            if (!orgEnt.Values.Contains(vNew))
                                mod[orig.ID, orig.Path][oriSec.Name]["+"+orgEnt.Name].Add(vNew);

                        modifiedEntries.Add(orgEnt.Name);
                    }

                    // Every value of an entry found only in altered counts as an addition; a
                    // valueless entry such as a comment adds nothing to mod.
                    foreach (INIEntry ent in mSec.Entries)
                    {
                        if (modifiedEntries.Contains(ent.Name))
                            continue;
                            
                        foreach(string n in ent.Values)
                             mod[orig.ID, orig.Path][oriSec.Name]["+" + ent.Name].Add(n);
                    }
                }
            }

            return mod;
        }

        /// <summary>
        /// Applies the attached mod returning how many changes were applied( l = removals, r = Additions)
        /// </summary>
        public int[] ApplyMod(CoalescedINI mod, bool revert)
        {
            int[] changes = new int[2]; //removals, additions

            // The first character of a mod entry's name is checked against search[0] for removal
            // and search[1] for addition, so reverting undoes a forward apply: "+Foo" values are
            // removed and "-Foo" values restored.
            string search = revert ? "+-" : "-+";
            foreach (INI i in mod.inis)
                foreach (INISubSection s in i.Sections)
                    ApplyMod(this[i.ID, i.Path][s.Name], s, search, changes);

            return changes;
        }
        /// <summary>
        /// Removal takes out one equal value per mod value and counts only values actually found;
        /// addition skips values already present, so re-applying adds no duplicates. Entries
        /// starting with neither mode character are ignored.
        /// </summary>
        public static void ApplyMod(INISubSection section, INISubSection mod, string mode, int[] changes)
        {
            foreach (INIEntry e in mod.Entries)
            {
                if (e.Name[0] == mode[0])
                {
                    //Removal
                    List<string> entryValues = section[e.Name.Substring(1)].Values;

                    foreach (string v in e.Values)
                        if (entryValues.Remove(v))
                            changes[0]++;
                }
                else
                    if (e.Name[0] == mode[1])
                    {
                        //Addition 
                        List<string> entryValues = section[e.Name.Substring(1)].Values;

                        foreach (string v in e.Values)
                            if (!entryValues.Contains(v))
                            {
                                entryValues.Add(v);
                                changes[1]++;
                            }
                    }
            }
            // The name lookups above also create an entry for a key the section lacked, so a
            // removal aimed at a missing key leaves an empty entry that this drops too.
            section.Entries.RemoveAll(ent => ent.Values.Count == 0 && !ent.IsComment()); // remove non-comment empty lines caused by "+Entry="
        }

        public CoalescedINI()
        {
            inis = new List<INI>();
        }

        /// <summary>
        /// Layout is a uint ID followed by INI records back to back until the stream ends; the list
        /// is replaced, not appended to.
        /// </summary>
        public void Deserialize(BinaryReader r)
        {
            ID = r.ReadUInt32();
            inis = new List<INI>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                INI i = new INI(0, null);
                i.Deserialize(r);

                if (i.Path != null)
                    inis.Add(i);
            }
        }

        public void Serialize(BinaryWriter w)
        {
            w.Write(ID);
            foreach (INI i in inis)
                i.Serialize(w);
        }

        /// <summary>
        /// Matches on exact, case-sensitive Path only; id is used just when a new empty INI has to
        /// be appended.
        /// </summary>
        public INI this[uint id, string path]
        {
            get
            {
                foreach (INI i in inis)
                    if (i.Path == path)
                        return i;
                INI ni = new INI(id, path);
                inis.Add(ni);
                return ni;
            }
        }

        public override string ToString()
        {
            return ID + "[" + inis.Count + "]";
        }

        /// <summary>
        /// Merges text in the ToReadableTXT form into the existing files. Lines after each
        /// "###FILE:" header, matched case-insensitively, are gathered until the next header and
        /// passed to ParseSections without clearing, so existing values stay and prefixed lines add
        /// or remove values. A block goes to the first file whose Path contains the header text;
        /// lines before the first header are dropped.
        /// </summary>
        public void ReadableTXTApply(string content)
        {
            string[] lines = content.Split('\n');
            StringBuilder sb = new StringBuilder();
            string path = null;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("###FILE:", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (path != null)
                    {
                        INI search = null;
                        foreach (INI test in inis)
                        {
                            if (test.Path.Contains(path))
                            {
                                search = test;
                                break;
                            }
                        }

                        if (search == null)
                        {
                            MessageBox.Show(path + " could not be found in original inis, skipping content...");
                        }
                        else
                        {
                            search.ParseSections(sb.ToString(), false);
                        }

                        sb = new StringBuilder();
                    }
                    // Eight is the length of "###FILE:".
                    path = lines[i].Substring(8).Trim();
                }else
                    sb.AppendLine(lines[i]);
            }


            // The loop only flushes a block when a new header starts, so the last block is handled
            // here.
            INI search2 = null;
            if (path != null)
                foreach (INI test in inis)
                {
                    if (test.Path.Contains(path))
                    {
                        search2 = test;
                        break;
                    }
                }

            if (search2 == null)
            {
                if (path != null)
                    MessageBox.Show(path + " could not be found in original inis, skipping content...");
            }
            else
            {
                search2.ParseSections(sb.ToString(), false);
            }
        }

        /// <summary>
        /// Takes a "file/section/entry" path of at least three parts, the shape INIEntry.INIPath
        /// builds. Returns null only when no file's Path contains the first part; a missing section
        /// or entry is created empty and returned.
        /// </summary>
        public INIEntry GetEntry(string smartpath)
        {
            string[] spl = smartpath.Split('/');

            INI fetch = null;

            foreach(INI test in inis)
                if(test.Path.Contains(spl[0]))
                {
                    fetch = test;
                    break;
                }

            if(fetch == null)
                return null;

               return fetch[spl[1]][spl[2]];
        }

        /// <summary>
        /// Writes each file's full Path after "###FILE:" and then its sections, which
        /// ReadableTXTApply reads back.
        /// </summary>
        public string ToReadableTXT()
        {
            StringBuilder sb =new StringBuilder();
            foreach (INI i in inis)
            {
                sb.AppendLine("###FILE:" + i.Path);
                sb.AppendLine(i.Content);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends to the caller's list without clearing it.
        /// </summary>
        public void GetAllINIEntries(List<INIEntry> list)
        {
            foreach (INI i in inis)
                foreach (INISubSection s in i.Sections)
                    list.AddRange(s.Entries);
        }

        /// <summary>
        /// These totals walk the whole tree on each read.
        /// </summary>
        public int TotalSectionCount
        {
            get
            {
                int total = 0;
                foreach (INI i in inis)
                    total += i.Sections.Count;
                return total;
            }
        }

        public int TotalSEntryCount
        {
            get
            {
                int total = 0;
                foreach (INI i in inis)
                    foreach (INISubSection s in i.Sections)
                        total += s.Entries.Count;
                return total;
            }
        }

        public int TotalSValuesCount
        {
            get
            {
                int total = 0;
                foreach (INI i in inis)
                    foreach (INISubSection s in i.Sections)
                        foreach (INIEntry en in s.Entries)
                            total += en.Values.Count;
                return total;
            }
        }
    }
}
