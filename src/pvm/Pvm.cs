/*
 * Parses a script once into resolved commands and a label table. Step runs one command through the
 * external handler. While that call runs, the handler reads Arguments and LineNumber, and it may
 * call Jump or End to move the program counter. Save writes the name and then the counter; Load
 * reads only the counter, so the caller must read the name itself and must have built the Pvm from
 * the same source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace pvm
{
    /// <summary>
    /// シナリオスクリプトのVM。1行1命令: 命令名と、カンマ区切りの引数 (整数, "文字列", true/false, *ラベル)。
    /// "*ラベル" だけの行はラベル、";" から始まる行はコメント。
    /// </summary>
    public class Pvm
    {
        /// <summary>
        /// id comes from resolve; line is the 1-based source line, used for messages.
        /// </summary>
        class Command
        {
            public int id;
            public object[] args;
            public int line;
        }

        readonly List<Command> commands = new List<Command>();
        /// <summary>
        /// Keys keep their "*" and map to the index of the next command. With a repeated label the
        /// later one wins. A label on the last line maps to the end, so jumping there finishes the
        /// script.
        /// </summary>
        readonly Dictionary<string, int> labels = new Dictionary<string, int>();
        int pc;

        public string Name { get; private set; }

        /// <summary>実行中の命令の引数</summary>
        public object[] Arguments { get; private set; }

        /// <summary>実行中の命令の行番号</summary>
        public int LineNumber { get; private set; }

        /// <param name="resolve">命令名から External 識別IDを返す</param>
        public Pvm(string name, string source, Func<string, int> resolve)
        {
            Name = name;
            // Trim below also removes a trailing '\r', so CRLF sources parse the same way.
            var lines = source.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("*"))
                {
                    labels[line] = commands.Count;
                    continue;
                }
                // Only a space separates the name from the arguments; a tab does not.
                int space = line.IndexOf(' ');
                var commandName = space < 0 ? line : line.Substring(0, space);
                try
                {
                    commands.Add(new Command { id = resolve(commandName), args = ParseArguments(space < 0 ? "" : line.Substring(space + 1)), line = i + 1 });
                }
                catch (Exception e)
                {
                    // Resolve and argument errors both come out tagged with the script name and
                    // line.
                    throw new InvalidDataException(name + " line " + (i + 1) + ": " + e.Message);
                }
            }
        }

        static object[] ParseArguments(string text)
        {
            var args = new List<object>();
            var token = new StringBuilder();
            bool quoted = false, isString = false;
            // One extra pass with a virtual comma flushes the last token. Example: 1, "a,b", *L,
            // true gives [1, "a,b", "*L", true].
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';
                if (quoted)
                {
                    // Inside quotes, only \n is an escape; any other backslash is kept as it is.
                    if (c == '"') quoted = false;
                    else if (c == '\\' && i + 1 < text.Length && text[i + 1] == 'n') { token.Append('\n'); i++; }
                    else token.Append(c);
                }
                else if (c == '"') { quoted = isString = true; token.Clear(); }
                else if (c == ',')
                {
                    var value = token.ToString().Trim();
                    // A string keeps its inner spaces. Empty unquoted fields are dropped, so
                    // "1,,2" gives [1, 2], and a word that is not an integer makes int.Parse
                    // throw.
                    if (isString) args.Add(token.ToString());
                    else if (value == "true" || value == "false") args.Add(value == "true");
                    else if (value.StartsWith("*")) args.Add(value);
                    else if (value.Length > 0) args.Add(int.Parse(value));
                    token.Clear();
                    isString = false;
                }
                else if (isString) { if (c != ' ') throw new FormatException("text after a string"); }
                else token.Append(c);
            }
            if (quoted) throw new FormatException("unclosed string");
            return args.ToArray();
        }

        /// <summary>
        /// 次の命令を実行する。スクリプトの最後ならfalse
        /// </summary>
        public bool Step(PVMExternalFunction external)
        {
            if (pc >= commands.Count)
            {
                return false;
            }
            // pc advances before the call, so a Jump or End made by the handler overrides the
            // step.
            var command = commands[pc++];
            Arguments = command.args;
            LineNumber = command.line;
            external.executeExternalFunction(this, command.id);
            return true;
        }

        public void Jump(string label)
        {
            int position;
            if (!labels.TryGetValue(label, out position))
            {
                throw new InvalidDataException(Name + ": no label " + label);
            }
            pc = position;
        }

        /// <summary>スクリプトの最後まで飛ばす</summary>
        public void End()
        {
            pc = commands.Count;
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(Name);
            bw.Write(pc);
        }

        public void Load(BinaryReader br)
        {
            pc = br.ReadInt32();
        }
    }
}
