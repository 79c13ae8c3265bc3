/*
 * Reads a TrueType or OpenType file from disk to learn its family name, full name, style and
 * weight, then builds a WPF FontFamily from the file's URI and the family name. The constructor
 * checks the header magic, walks the table directory to the name table and scans its platform 1
 * records. In those records name ID 1 gives the family, 2 the subfamily that GetFontStyle and
 * GetFontWeight turn into CSS-style keywords, and 4 the full name. A blank family falls back to
 * the full name and then to the file name.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    public class TrueTypeFont : IFont
    {
        /// <summary>
        /// The default for both Style and Weight, returned when the subfamily string is empty or
        /// matches no keyword.
        /// </summary>
        private const string c_normalValue = "normal";

        private const int c_appleTtf = 0x74727565; // 'true'
        private const int c_windowsTtf = 0x00010000;
        private const int c_otfFont = 0x4F54544F; // 'OTTO'

        private readonly string m_style;
        private readonly string m_weight;
        private readonly string m_family;
        private readonly string m_name;
        private readonly Uri m_uri;

        private readonly FontFamily m_fontFamily;

        public static string NormalValue
        {
            get { return c_normalValue; }
        }

        public string Style
        {
            get { return m_style; }
        }

        public string Weight
        {
            get { return m_weight; }
        }

        public string Family
        {
            get { return m_family; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public Uri Uri
        {
            get { return m_uri; }
        }

        public double DisplaySize
        {
            get { return 16; }      // 16 is the browser's default font size in HTML.
        }

        public FontFamily FontFamily
        {
            get { return m_fontFamily; }
        }

        public TrueTypeFont(string filename)
        {
            var utf8encoding = new UTF8Encoding();

            // The name must parse as an absolute URI, such as a rooted local path; the same URI
            // later serves as the base for FontFamily.
            if (!Uri.TryCreate(filename, UriKind.Absolute, out m_uri))
            {
                throw new InvalidDataException("Must pass a valid filename for a True Type Font.");
            }
            
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // A file with any other magic value returns here, leaving every field,
                    // FontFamily included, null.
                    int ttfMagic = ReadDword(reader);
                    if (ttfMagic != c_appleTtf && ttfMagic != c_windowsTtf && ttfMagic != c_otfFont)
                    {
                        // The file doesn't have the magic number for either a true type font or an open type font.
                        // Sorry, can't help.  Just bail out now.
                        return;
                    }
                    // The header is the 4-byte magic followed by four big-endian words; only the
                    // table count is used, and reading the other three moves the stream to the
                    // first 16-byte directory entry.
                    int numTables = ReadWord(reader);
                    int searchRange = ReadWord(reader);
                    int entrySelector = ReadWord(reader);
                    int rangeShift = ReadWord(reader);
                    for (int i = 0; i < numTables; i++)
                    {
                        // Each directory entry is four dwords: tag, checksum, offset and length;
                        // the second read discards the checksum.
                        int tableTag = ReadDword(reader);
                        ReadDword(reader);
                        int tableOffset = ReadDword(reader);
                        int tableLength = ReadDword(reader);
                        if (tableTag == 1851878757) //'name'
                        {
                            // Sized from the directory's length field, so the whole table is
                            // loaded into memory before its records are parsed.
                            byte[] nameTable = new byte[tableLength];

                            // The reader goes back to the directory after the table is read, so
                            // the entries after 'name' are read from their own position.
                            long nextEntry = fs.Position;
                            fs.Seek(tableOffset, SeekOrigin.Begin);
                            reader.Read(nameTable, 0, nameTable.Length);
                            fs.Seek(nextEntry, SeekOrigin.Begin);

                            // The name table starts with a format word, then the record count at
                            // byte 2 and the storage offset at byte 4; records begin at byte 6.
                            int recordCount = this.GetWord(nameTable, 2); // number of name records
                            int storageOffset = this.GetWord(nameTable, 4); // start of storage area

                            for (int j = 0; j < recordCount; j++)
                            {
                                // Records are 12 bytes: platform, encoding, language, name ID,
                                // length and offset. For j = 2, recordStart is 30, so the name ID
                                // is read at 36, the length at 38 and the offset at 40.
                                int recordStart = j * 12 + 6;     // start of this name record
                                int PlatformId = this.GetWord(nameTable, recordStart);
                                int nameId = this.GetWord(nameTable, recordStart + 6);
                                // Only platform 1 records are used; if several records carry the
                                // same name ID, the last one scanned wins.
                                if (nameId == 2 && PlatformId == 1)
                                {
                                    int strLength = this.GetWord(nameTable, recordStart + 8);
                                    int strOffset = this.GetWord(nameTable, recordStart + 10);

                                    // Record offsets are relative to the storage area. With
                                    // storageOffset 150, offset 20 and length 10, the string
                                    // occupies bytes 170 to 179 and is read only if nameTable
                                    // holds at least 180 bytes; otherwise the field keeps its
                                    // earlier value.
                                    strOffset += storageOffset;
                                    if ((strOffset >= 0) && (strOffset + strLength <= nameTable.Length))
                                    {
                                        // Style and weight both come from this one string; for
                                        // example, "Bold Italic" gives italic and bold.
                                        string subfamily = utf8encoding.GetString(nameTable, strOffset, strLength);

                                        m_style = GetFontStyle(subfamily);
                                        m_weight = GetFontWeight(subfamily);
                                    }
                                }
                                if (nameId == 1 && PlatformId == 1)
                                {
                                    int strLength = this.GetWord(nameTable, recordStart + 8);
                                    int strOffset = this.GetWord(nameTable, recordStart + 10);

                                    strOffset += storageOffset;
                                    if ((strOffset >= 0) && (strOffset + strLength <= nameTable.Length))
                                    {
                                        m_family = utf8encoding.GetString(nameTable, strOffset, strLength);
                                    }
                                }
                                if (nameId == 4 && PlatformId == 1)
                                {
                                    int strLength = this.GetWord(nameTable, recordStart + 8);
                                    int strOffset = this.GetWord(nameTable, recordStart + 10);

                                    strOffset += storageOffset;
                                    if ((strOffset >= 0) && (strOffset + strLength <= nameTable.Length))
                                    {
                                        m_name = utf8encoding.GetString(nameTable, strOffset, strLength);
                                    }
                                }
                            }
                        }

                    }

                    // Some fonts don't have the family name embedded.  If that's the case, need to use the name instead.
                    if (string.IsNullOrEmpty(m_family) || m_family.Trim().Length < 1)
                    {
                        // Some fonts don't have the name embedded either.  If that's the case, use the base filename properly.
                        if (string.IsNullOrEmpty(m_name) || m_name.Trim().Length < 1)
                        {
                            // With neither a family nor a full name, the file name is used; a path
                            // ending in Serif-Light.ttf gives Serif-Light for both Name and
                            // Family.
                            m_name = Path.GetFileNameWithoutExtension(filename);
                        }
                        m_family = m_name;
                    }
                }
            }

            // Reached only when the magic matched; the base URI is the font file's own URI, paired
            // with the family name found above.
            m_fontFamily = new FontFamily(m_uri, m_family);
        }

        /// <summary>
        /// Reads a big-endian 16-bit value: bytes 0x01 0x02 give 258.
        /// </summary>
        private int ReadWord(BinaryReader reader)
        {
            byte high = reader.ReadByte();
            byte low = reader.ReadByte();

            return (high << 8) + low;
        }

        /// <summary>
        /// Reads a big-endian 32-bit value: bytes 00 01 00 00 give 0x00010000, the Windows magic
        /// above. A first byte of 0x80 or more yields a negative int.
        /// </summary>
        private int ReadDword(BinaryReader reader)
        {
            byte d3 = reader.ReadByte();
            byte d2 = reader.ReadByte();
            byte d1 = reader.ReadByte();
            byte d0 = reader.ReadByte();

            return (d3 << 24) + (d2 << 16) + (d1 << 8) + d0;
        }

        /// <summary>
        /// Performs the same big-endian word read on the loaded name table; an offset at the last
        /// byte or beyond throws IndexOutOfRangeException, since two bytes are read.
        /// </summary>
        private int GetWord(byte[] array, int offset)
        {
            int high = array[offset] & 0xFF;
            int low = array[offset + 1] & 0xFF;

            return (high << 8) + low;
        }

        /// <summary>
        /// Runs a case-insensitive substring test that checks italic before oblique, so a subfamily
        /// containing both is reported as italic; anything else, including null, is normal.
        /// </summary>
        private string GetFontStyle(string subType)
        {
            if (string.IsNullOrEmpty(subType))
            {
                return c_normalValue;
            }
            else if (subType.ToLowerInvariant().Contains("italic"))
            {
                return "italic";
            }
            else if (subType.ToLowerInvariant().Contains("oblique"))
            {
                return "oblique";
            }
            else
            {
                return c_normalValue;
            }
        }

        /// <summary>
        /// Tests bold first, then the numbers 100 to 900 in ascending order, and the first match
        /// wins: "Bold 900" gives bold and "Light 300" gives 300.
        /// </summary>
        private string GetFontWeight(string subType)
        {
            if (string.IsNullOrEmpty(subType))
            {
                return c_normalValue;
            }
            else if (subType.ToLowerInvariant().Contains("bold"))
            {
                return "bold";
            }
            else if (subType.ToLowerInvariant().Contains("100"))
            {
                return "100";
            }
            else if (subType.ToLowerInvariant().Contains("200"))
            {
                return "200";
            }
            else if (subType.ToLowerInvariant().Contains("300"))
            {
                return "300";
            }
            else if (subType.ToLowerInvariant().Contains("400"))
            {
                return "400";
            }
            else if (subType.ToLowerInvariant().Contains("500"))
            {
                return "500";
            }
            else if (subType.ToLowerInvariant().Contains("600"))
            {
                return "600";
            }
            else if (subType.ToLowerInvariant().Contains("700"))
            {
                return "700";
            }
            else if (subType.ToLowerInvariant().Contains("800"))
            {
                return "800";
            }
            else if (subType.ToLowerInvariant().Contains("900"))
            {
                return "900";
            }
            else
            {
                return c_normalValue;
            }
        }
    }
}
