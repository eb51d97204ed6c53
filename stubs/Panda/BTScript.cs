// Stand-in for Panda BT (asset-store plugin): the behaviour-tree script parser. Syntax: top-level `tree "Name"` (or
// tree("Name")) definitions; children indented under their parent; nodes sequence, fallback, random, repeat [n], while, not,
// Wait seconds,
// tree "Name" (a reference) and task calls `Name arg arg` or `Name(arg, arg)` with int, float (has a '.') and "string"
// arguments; several nodes on one line nest (`while not HasEnemy`), `//` starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Panda
{
    internal class BTException : Exception
    {
        public BTException(string message) : base(message)
        {
        }
    }

    internal class BTSyntax
    {
        public string word;
        public List<object> args = new List<object>();
        public List<BTSyntax> children = new List<BTSyntax>();
        public bool isDefinition;
        public string where;

        public int Capacity
        {
            get
            {
                // Only tree, not, repeat, while, sequence, fallback and random are known as nodes
                // that take children here. Panda BT's parallel, race and mute fall to the default,
                // so, like a task, they take no children. Indenting a node under them then fails
                // with "takes no more children", unlike in Panda BT.
                switch (word)
                {
                    case "tree": return isDefinition ? 1 : 0;
                    case "not": case "repeat": return 1;
                    case "while": return 2;
                    case "sequence": case "fallback": case "random": return int.MaxValue;
                    default: return 0;
                }
            }
        }

        public string TreeName
        {
            get { return args.Count == 1 && args[0] is string ? (string)args[0] : null; }
        }
    }

    internal static class BTParser
    {
        enum Tok { Word, Number, Text, Open, Close, Comma }

        public static List<BTSyntax> Parse(string source, string sourceName)
        {
            var trees = new List<BTSyntax>();
            var stack = new List<KeyValuePair<int, List<BTSyntax>>>();
            string[] lines = source.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string where = sourceName + " line " + (n + 1);
                string text = StripComment(lines[n]);
                if (text.Trim().Length == 0)
                {
                    continue;
                }
                int indent = 0, i = 0;
                for (; i < text.Length && (text[i] == ' ' || text[i] == '\t'); i++)
                {
                    indent += text[i] == '\t' ? 4 : 1;
                }
                while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent)
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                List<BTSyntax> nodes = ParseLine(text.Substring(i), where, stack.Count == 0);
                if (stack.Count == 0)
                {
                    if (nodes[0].word != "tree" || nodes[0].TreeName == null)
                    {
                        throw new BTException(where + ": expected a tree definition, tree \"Name\"");
                    }
                    trees.Add(nodes[0]);
                }
                else
                {
                    BTSyntax parent = OpenNode(stack[stack.Count - 1].Value);
                    if (parent == null)
                    {
                        throw new BTException(where + ": the node above takes no more children");
                    }
                    parent.children.Add(nodes[0]);
                }
                stack.Add(new KeyValuePair<int, List<BTSyntax>>(indent, nodes));
            }
            foreach (BTSyntax tree in trees)
            {
                Check(tree);
            }
            return trees;
        }

        static void Check(BTSyntax node)
        {
            int min = node.word == "while" ? 2 : node.Capacity == 0 ? 0 : 1;
            if (node.children.Count < min)
            {
                throw new BTException(node.where + ": '" + node.word + "' needs " + min + " child node(s)");
            }
            if (node.word == "tree" && node.TreeName == null)
            {
                throw new BTException(node.where + ": tree needs a \"Name\"");
            }
            foreach (BTSyntax child in node.children)
            {
                Check(child);
            }
        }

        static BTSyntax OpenNode(List<BTSyntax> line)
        {
            for (int i = line.Count - 1; i >= 0; i--)
            {
                if (line[i].children.Count < line[i].Capacity)
                {
                    return line[i];
                }
            }
            return null;
        }

        static string StripComment(string line)
        {
            bool inText = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    inText = !inText;
                }
                else if (!inText && line[i] == '/' && i + 1 < line.Length && line[i + 1] == '/')
                {
                    return line.Substring(0, i);
                }
            }
            return line;
        }

        static List<BTSyntax> ParseLine(string text, string where, bool topLevel)
        {
            var toks = Tokenize(text, where);
            var nodes = new List<BTSyntax>();
            int p = 0;
            while (p < toks.Count)
            {
                var t = toks[p++];
                if (t.Key != Tok.Word)
                {
                    throw new BTException(where + ": expected a node name, found '" + t.Value + "'");
                }
                var node = new BTSyntax { word = t.Value, where = where, isDefinition = topLevel && nodes.Count == 0 };
                if (p < toks.Count && toks[p].Key == Tok.Open)
                {
                    p++;
                    while (p < toks.Count && toks[p].Key != Tok.Close)
                    {
                        if (toks[p].Key == Tok.Comma)
                        {
                            p++;
                            continue;
                        }
                        node.args.Add(Literal(toks[p++], where));
                    }
                    if (p >= toks.Count)
                    {
                        throw new BTException(where + ": missing ')'");
                    }
                    p++;
                }
                else
                {
                    while (p < toks.Count && IsLiteral(toks[p]))
                    {
                        node.args.Add(Literal(toks[p++], where));
                    }
                }
                if (nodes.Count > 0)
                {
                    BTSyntax parent = OpenNode(nodes);
                    if (parent == null)
                    {
                        throw new BTException(where + ": '" + node.word + "' has no node to attach to on this line");
                    }
                    parent.children.Add(node);
                }
                nodes.Add(node);
            }
            return nodes;
        }

        static bool IsLiteral(KeyValuePair<Tok, string> t)
        {
            return t.Key == Tok.Number || t.Key == Tok.Text;
        }

        static object Literal(KeyValuePair<Tok, string> t, string where)
        {
            if (t.Key == Tok.Text)
            {
                return t.Value;
            }
            if (t.Key == Tok.Number)
            {
                int i;
                if (int.TryParse(t.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
                float f;
                if (float.TryParse(t.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    return f;
                }
            }
            throw new BTException(where + ": bad argument '" + t.Value + "'");
        }

        static List<KeyValuePair<Tok, string>> Tokenize(string s, string where)
        {
            var toks = new List<KeyValuePair<Tok, string>>();
            int p = 0;
            while (p < s.Length)
            {
                char c = s[p];
                if (char.IsWhiteSpace(c))
                {
                    p++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int st = p;
                    while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_'))
                    {
                        p++;
                    }
                    toks.Add(new KeyValuePair<Tok, string>(Tok.Word, s.Substring(st, p - st)));
                }
                else if (char.IsDigit(c) || c == '-' || c == '+' || c == '.')
                {
                    int st = p++;
                    while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.'))
                    {
                        p++;
                    }
                    toks.Add(new KeyValuePair<Tok, string>(Tok.Number, s.Substring(st, p - st)));
                }
                else if (c == '"')
                {
                    int end = s.IndexOf('"', p + 1);
                    if (end < 0)
                    {
                        throw new BTException(where + ": unterminated string");
                    }
                    toks.Add(new KeyValuePair<Tok, string>(Tok.Text, s.Substring(p + 1, end - p - 1)));
                    p = end + 1;
                }
                else if (c == '(' || c == ')' || c == ',')
                {
                    toks.Add(new KeyValuePair<Tok, string>(c == '(' ? Tok.Open : c == ')' ? Tok.Close : Tok.Comma, c.ToString()));
                    p++;
                }
                else
                {
                    throw new BTException(where + ": unexpected character '" + c + "'");
                }
            }
            return toks;
        }
    }
}
