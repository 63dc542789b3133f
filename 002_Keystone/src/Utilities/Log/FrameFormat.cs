/*
 * Renders byte frames as text boxes for the loggers, with one builder per protocol layer. Each
 * builder writes a header, labels the fixed fields it reads at known offsets, then lists the
 * remaining bytes as hex rows of up to seven bytes. Every field is padded to 20 characters so the
 * right border lines up. An empty frame yields an empty string; a non-empty frame shorter than a
 * builder's layout makes indexing or GetRange throw.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Keystone.Utilities.Log
{
    [ExcludeFromCodeCoverage]
    static class FrameFormat
    {
        /// <summary>
        /// Cuts a BitConverter.ToString string such as "AA-BB-CC" into chunks, and stepping by
        /// maxChunkSize + 1 skips the dash after each chunk. With 20, a full chunk holds seven
        /// bytes (14 digits and 6 dashes), so ten bytes (29 characters) give a 20-character chunk
        /// and then an 8-character chunk of three bytes starting at index 21. An empty string
        /// yields no chunks.
        /// </summary>
        private static IEnumerable<string> PartitionParameters(string str, int maxChunkSize)
        {
            for (int i = 0; i < str.Length; i += maxChunkSize + 1)
                yield return str.Substring(i, System.Math.Min(maxChunkSize, str.Length - i));
        }

        public static string AplFormat(List<byte> frame)
        {
            if (frame.Count < 1)
                return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t _____________________________");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|----------Apl-Frame----------|");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|CMD| -- ");
            // The first byte is shown as a Protocol.Apl.Command name; Enum.ToString gives the
            // number when no member matches, and PadRight only pads, so a longer name widens the
            // row.
            var cmd = ((Protocol.Apl.Command)frame[0]).ToString().PadRight(20);
            stringBuilder.Append(cmd);
            stringBuilder.Append(" |");
            
            // All bytes after the command are parameters; a one-byte frame gives an empty string
            // and so no PAR rows.
            var parameters = System.BitConverter.ToString(frame.GetRange(1,frame.Count -1).ToArray());
            var parList = PartitionParameters(parameters, 20);
            foreach (string s in parList)
            {
                // Only the last chunk can be shorter than 20, so it is padded and the loop ends
                // there.
                if (s.Length == 20)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s);
                    stringBuilder.Append(" |");
                }
                else
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s.PadRight(20));
                    stringBuilder.Append(" |");
                    break;
                }
            }


            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|_____________________________|");
            return stringBuilder.ToString();
        }

        public static string DllFormat(List<byte> frame)
        {
            if (frame.Count < 1)
                return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t _____________________________");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|----------Dll-Frame----------|");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|ADR| -- ");
            // "X" has no width, so address 0x05 prints as 5.
            stringBuilder.Append(frame[0].ToString("X").PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|CMD| -- ");
            stringBuilder.Append(((Protocol.Apl.Command)frame[1]).ToString().PadRight(20));
            stringBuilder.Append(" |");

            // Parameters lie between the command and the two trailing CRC bytes, so the frame
            // needs at least four bytes; a six-byte frame shows bytes 2 and 3 as PAR and bytes 4
            // and 5 as CRC.
            var parameters = System.BitConverter.ToString(frame.GetRange(2, frame.Count - 4).ToArray());
            var parList = PartitionParameters(parameters, 20);
            foreach (string s in parList)
            {
                if (s.Length == 20)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s);
                    stringBuilder.Append(" |");
                }
                else
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s.PadRight(20));
                    stringBuilder.Append(" |");
                    break;
                }
            }

            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|CRC| -- ");
            // The last two bytes are shown as the CRC without being checked.
            stringBuilder.Append(System.BitConverter.ToString(frame.GetRange(frame.Count - 2, 2).ToArray()).PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|_____________________________|");
            return stringBuilder.ToString();
        }
        public static string ExtDllFormat(List<byte> frame)
        {
            if (frame.Count < 1)
                return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t _____________________________");
            stringBuilder.AppendLine();
            // The header matches DllFormat's; only the field rows tell the two layouts apart.
            stringBuilder.Append("\t\t|----------Dll-Frame----------|");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|DST| -- ");
            // Bytes 0 and 1 are not displayed. Destination and source are two-byte fields at
            // offsets 2 and 4, shown as dash-separated hex, while sequence and status bytes 6 and
            // 7 print in decimal.
            stringBuilder.Append(System.BitConverter.ToString(frame.GetRange(2, 2).ToArray()).PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|SRC| -- ");
            stringBuilder.Append(System.BitConverter.ToString(frame.GetRange(4, 2).ToArray()).PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|SEQ| -- ");
            stringBuilder.Append(frame[6].ToString().PadRight(20));
            stringBuilder.Append(" |");

            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|STA| -- ");
            stringBuilder.Append(frame[7].ToString().PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|CMD| -- ");
            stringBuilder.Append(((Protocol.Apl.Command)frame[8]).ToString().PadRight(20));
            stringBuilder.Append(" |");

            // Parameters run from offset 9 up to the two CRC bytes, Count - 11 of them. A 13-byte
            // frame has parameters at 9 and 10 and CRC at 11 and 12, and fewer than 11 bytes makes
            // GetRange throw.
            var parameters = System.BitConverter.ToString(frame.GetRange(9, frame.Count - 11).ToArray());
            var parList = PartitionParameters(parameters, 20);
            foreach (string s in parList)
            {
                if (s.Length == 20)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s);
                    stringBuilder.Append(" |");
                }
                else
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|PAR| -- ");
                    stringBuilder.Append(s.PadRight(20));
                    stringBuilder.Append(" |");
                    break;
                }
            }

            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|CRC| -- ");
            stringBuilder.Append(System.BitConverter.ToString(frame.GetRange(frame.Count - 2, 2).ToArray()).PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|_____________________________|");
            return stringBuilder.ToString();
        }

        public static string PhlFormat(List<byte> frame)
        {
            if (frame.Count < 1)
                return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t _____________________________");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|----------Phl-Frame----------|");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|SOF| -- ");
            stringBuilder.Append(frame[0].ToString("X2").PadRight(20));
            stringBuilder.Append(" |");

            // Bytes between the first (SOF) and last (EOF) byte become FRM rows; a two-byte frame
            // shows none, and a one-byte frame makes GetRange throw.
            var parameters = System.BitConverter.ToString(frame.GetRange(1, frame.Count - 2).ToArray());
            var parList = PartitionParameters(parameters, 20);
            foreach (string s in parList)
            {
                if (s.Length == 20)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|FRM| -- ");
                    stringBuilder.Append(s);
                    stringBuilder.Append(" |");
                }
                else
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append("\t\t|FRM| -- ");
                    stringBuilder.Append(s.PadRight(20));
                    stringBuilder.Append(" |");
                    break;
                }
            }

            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|EOF| -- ");
            stringBuilder.Append(frame[frame.Count - 1].ToString("X2").PadRight(20));
            stringBuilder.Append(" |");
            stringBuilder.AppendLine();
            stringBuilder.Append("\t\t|_____________________________|");
            return stringBuilder.ToString();
        }
    }
}
