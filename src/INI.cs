/*
 * Models an INI file as sections of named entries, each entry holding a list of string values, and
 * reads and writes one file's binary record. INI.ParseSections feeds text lines through
 * INISubSection.ParseAndAdd, where '-' and '+' name prefixes remove or add values, and INI.Content
 * writes the tree back as text. Sections and entries are found by name through indexers that
 * create what is missing, and INIPath joins file, section and entry names with '/'. INIValue is a
 * separate recursive reader and writer for parenthesised, comma-separated struct text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace ModManager
{
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class INISubSection
    {
        /// <summary>
        /// Only read by INIPath, to prefix the file name.
        /// </summary>
        INI parent;

        public string Name { get; set; }
        public List<INIEntry> Entries { get; set; }



        public INIEntry[] EntryArray
        {
            get
            {
                return Entries.ToArray();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; a missing name gets a new empty entry appended, so lookups
        /// can grow Entries.
        /// </summary>
        public INIEntry this[string name]
        {
            get
            {
                foreach (INIEntry e in Entries)
                    if (e.Name == name)
                        return e;
                INIEntry ne = new INIEntry(name, this);
                Entries.Add(ne);
                return ne;
            }
        }

        public override string ToString()
        {
            return "[" + Entries.Count + "] " + (Name == null ? "Unnamed" : Name);
        }

        public INISubSection(string name, INI parent)
        {
            Name = name;
            this.parent = parent;
            Entries = new List<INIEntry>();
        }

        public void Serialize(StringBuilder b)
        {
            // Uses a bare "\n" line end, which ParseSections splits on when reading back.
            b.AppendFormat(CultureInfo.InvariantCulture, "[{0}]\n", Name);
            foreach (INIEntry e in Entries)
                e.Serialize(b);
        }

        /// <summary>
        /// A line starting with ';', '#' or '!', or having no '=', becomes an entry named by the
        /// whole line with no values, since Add ignores null. Otherwise it splits at the first '=':
        /// "-Paths=x" removes x from Paths, while "+Paths=x" or "Paths=x" adds it. The caller
        /// passes only non-empty trimmed lines, so l[0] exists.
        /// </summary>
        internal void ParseAndAdd(string l)
        {
            string name, value;
            int seperator = l.IndexOf('=');
            if (l[0] == ';' || l[0] == '#' || l[0] == '!' || seperator == -1)
                this[l].Add(null);
            else
            {
                name = l.Substring(0, seperator);
                value = l.Substring(seperator + 1);
                if (name[0] == '-') this[name.TrimStart('-')].Remove(value);
                else this[name.TrimStart('+')].Add(value);
            }
        }

        public string INIPath
        {
            get
            {
                return parent.INIPath + "/" + Name;
            }
        }
    }

    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class INIEntry
    {
        INISubSection parent;

        public List<string> Values { get; set; }

        /// <summary>
        /// Null is ignored, which keeps comment entries valueless. "(Id=#," is numbered by the
        /// current value count: with two values held, "(Id=#,X=1)" is stored as "(Id=2,X=1)". Equal
        /// values are not checked, so duplicates can be stored.
        /// </summary>
        public void Add(string n)
        {
            if (n == null) return;
            if (n.Contains("(Id=#,"))
                n = n.Replace("(Id=#,", "(Id=" + Values.Count + ",");
            Values.Add(n);
        }
        public void Remove(string n)
        {
            // List.Remove drops only the first equal value; further duplicates stay.
            Values.Remove(n);
        }

        public override string ToString()
        {
            return INIPath + " " +(IsComment()?"[COMMENT]":(Values.Count == 1 ? "= " + Values[0] : "[" + Values.Count + "]"));
        }

        public string INIPath
        {
            get
            {
                return parent.INIPath + "/" + Name;
            }
        }

        public string Name { get; set; }
        public int Count { get { return Values.Count; } }
        public INIEntry(string name, INISubSection parent)
        {
            Name = name;
            this.parent = parent;
            Values = new List<string>();

        }
        
        /// <summary>
        /// Writes one "Name=value" line per value, so a key with several values is repeated.
        /// A comment entry is written as its name on one line.
        /// </summary>
        public void Serialize(StringBuilder b)
        {
            if (IsComment())
                b.AppendFormat(CultureInfo.InvariantCulture, "{0}\n", Name);
            else
                foreach (string v in Values)
                    b.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}\n", Name, v);
        }

        /// <summary>
        /// Comment entries store the whole line as Name, so this first-character test is what makes
        /// Serialize write them back unchanged instead of as "Name=value" lines.
        /// </summary>
        public bool IsComment()
        {
            return Name[0] == ';' || Name[0] == '!' || Name[0] == '#';
        }

        public string[] ValueArray
        {
            get
            {
                return Values.ToArray();
            }
            // Each value is trimmed and blank ones are dropped before being stored.
            set
            {
                Values.Clear();
                foreach (string v in value)
                {
                    if (v.Trim().Length > 0)
                        Values.Add(v.Trim());
                }
            }
        }

        public string FirstValue
        {
            get
            {
                // Null when the entry has no values, as comments never do.
                return Count > 0 ? Values[0] : null;
            }
        }
    }
    /// <summary>
    /// Parses and writes nested struct text. A value is either a struct (Name null, Values holding
    /// its members) or a name with an optional single value after '='.
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class INIValue
    {
        public string Name { get; set; }
        public List<INIValue> Values;
 
        /// <summary>
        /// Recursive descent over chars: "(A=1,B=(C=2))" gives a struct with members A and B, A
        /// holding the plain value "1" and B holding a struct whose member C holds "2". Each call
        /// reads one value and leaves the following ',' or ')' for the enclosing struct loop.
        /// </summary>
        public void Deserialize(BinaryReader r)
        {
            int nc = r.PeekChar();
            if (nc == '(') //Named Struct
            {
                Name = null; // Values == null means its NOT struct member.
                Values = new List<INIValue>();
                r.ReadChar();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    INIValue v = new INIValue();
                    v.Deserialize(r);
                    Values.Add(v);

                    // After each member the next char must be ',' to continue or ')' to close;
                    // anything else throws.
                    int t = r.ReadChar();
                    if (t == ')')
                        break;
                    else if (t != ',')
                        throw new InvalidDataException("No ',' seperator!");
                }
            }else
            { //Named Value with optional value seperated by '='.

                List<int> end = new List<int>();
                // A quoted name keeps its quotes and may contain ',', ')' or '='; the closing
                // quote is consumed after the read.
                if (r.PeekChar() == '"')
                {
                    end.Add('"');
                    r.ReadChar();
                    Name = '"' + INI.ReadString(r, end) + '"';
                    r.ReadChar();
                }
                else
                {
                    // An unquoted name stops before ')', ',' or '=' without consuming it.
                    end.Add(')');
                    end.Add(',');
                    end.Add('=');
                    Name = INI.ReadString(r, end);
                }
                // '=' introduces exactly one nested value, which may itself be a struct.
                if (r.PeekChar() == '=')
                {
                    r.ReadChar();
                    Values = new List<INIValue>();

                    INIValue v = new INIValue();
                    v.Deserialize(r);
                    Values.Add(v);
                }
            }
        }

        /// <summary>
        /// Inverse of Deserialize: members are comma-joined inside parentheses, and a named value
        /// writes "=" plus only its first value.
        /// </summary>
        public void Serialize(StringBuilder b)
        {
            if (Name == null) // Struct
            {
                b.Append('(');
                if (Values.Count > 0)
                {
                    for (int i = 0; i < Values.Count - 1; i++)
                    {
                        Values[i].Serialize(b);
                        b.Append(',');
                    }
                    Values[Values.Count - 1].Serialize(b);
                }
                b.Append(')');
            }
            else
            {
                b.Append(Name);
                if (Values != null)
                {
                    b.Append('=');
                    Values[0].Serialize(b);
                }
            }
        }

        public override string ToString()
        {
            return Name + (Values == null || Values.Count == 0 ? "" : Values.Count == 1 ? "=" + Values[0].ToString() : " [" + Values.Count + "]");
        }
    }

    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class INI 
    {
        public uint ID { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Rebuilt from Sections on every read, so edits to the tree show up at once.
        /// </summary>
        public string Content
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (INISubSection sec in Sections)
                    sec.Serialize(sb);
                return sb.ToString();
            }
        }

        public override string ToString()
        {
            return "[" + Sections.Count + "] " + ID + ":" + Path;
        }

        public List<INISubSection> Sections { get; set; }

        public INISubSection[] Sections_A
        {
            get
            {
                return Sections.ToArray();
            }
        }

        public INI(uint id, string path)
        {
            ID = id;
            Path = path;
            Sections = new List<INISubSection>();
        }

        public INISubSection this[string name]
        {
            get
            {
                foreach (INISubSection s in Sections)
                    if (s.Name == name)
                        return s;
                INISubSection ns = new INISubSection(name, this);
                Sections.Add(ns);
                return ns;
            }
        }

        public string INIPath
        {
            get
            {
                // Only the file name is kept, so "file/section/entry" paths do not carry
                // directories.
                return System.IO.Path.GetFileName(Path);
            }
        }
        /// <summary>
        /// With clear false, parsed lines merge into the existing sections, which is how
        /// ReadableTXTApply patches files.
        /// </summary>
        public void ParseSections(string content, bool clear)
        {
            if(Sections == null)
                Sections = new List<INISubSection>();
            if (clear)
                Sections.Clear();
            // Splitting on both '\r' and '\n' turns each CRLF into an extra empty line, which the
            // length check below skips.
            string[] lines = content.Trim(new char[] { '\0' }).Split(new char[] { '\n', '\r' });
            string sn;
            INISubSection cSec = null;
            for (int ln = 0; ln < lines.Length; ln++)
            {
                string l = lines[ln].Trim();
                if (l.Length == 0) continue;
                // A repeated header reuses the existing section, so its lines merge into it.
                if(l[0] == '[' && l[l.Length - 1] == ']')
                {
                    sn = l.Substring(1, l.Length - 2);
                    cSec = this[sn];
                } 
                else  if(cSec != null)
                {
                    cSec.ParseAndAdd(l);
                }
            }
        }

        public static bool ReportCollisions = false;
        /// <summary>
        /// Record layout is a uint ID, a NUL-terminated path, a uint text length counting its
        /// terminator, then the NUL-terminated INI text.
        /// </summary>
        public void Deserialize(BinaryReader r)
        {
            ID = r.ReadUInt32();
            Path = ReadZString(r);

            uint correctLen = r.ReadUInt32();
            string v = ReadZString(r);

            // Serialize always writes the computed length, so a mismatched header is only reported
            // here and comes out right on the next save.
            if (correctLen != v.Length + 1)
                MessageBox.Show("INI header " + correctLen + " length should be " + (v.Length + 1) + ", likely from manual editing.\n Valid header section is required for the game to launch and will be corrected.");

            ParseSections(v, true);
        }
         
        public void Serialize(BinaryWriter w)
        {
            w.Write(ID);
            w.Write(Path.ToCharArray());
            w.Write((byte)0);

            string c = Content;
            // An embedded NUL would end the text early when ReadZString reads it back.
            if (c.Contains("\0"))
                throw new InvalidDataException("Content can not contain '\\0'.");
            // Stores char count plus one for the terminator, the value Deserialize checks against.
            w.Write(c.Length + 1);
            w.Write(c.ToCharArray());
            w.Write((byte)0);
        }

        /// <summary>
        /// Stops before a char from end without consuming it, or at stream end, so the caller sees
        /// the delimiter.
        /// </summary>
        public static string ReadString(BinaryReader r, List<int> end)
        {
            StringBuilder sb = new StringBuilder();
            while (r.BaseStream.Position < r.BaseStream.Length && !end.Contains(r.PeekChar()))
                sb.Append(r.ReadChar());
            return sb.ToString();
        }

        /// <summary>
        /// Consumes the terminating NUL without adding it, and also stops at stream end.
        /// </summary>
        public static string ReadZString(BinaryReader r)
        {
            StringBuilder sb = new StringBuilder();
            int c;
            while (r.BaseStream.Position < r.BaseStream.Length &&
                (c = r.ReadChar()) != '\0')
                sb.Append((char)c);
            return sb.ToString();
        }
    }
}
