// Stand-in for the speech engine's grammar compiler: the JSGF grammars that voice commands are
// registered with (addGrammarField), read far enough to tell whether an utterance is one of the
// sentences they allow. Understood: the "#JSGF" and "grammar" header, "import" lines and comments
// (skipped), rules "[public] <name> = ...;", alternatives "|", groups "( )", optional parts "[ ]",
// "*" and "+", rule references "<name>", <NULL> and <VOID>, quoted tokens, and weights "/w/" and tags
// "{...}" (skipped). A reference to a rule the grammar does not define (such as <dictation>) matches
// nothing. Words are compared without case and without the punctuation around them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Interop.AnyModalCaptureCLR
{
    internal sealed class Grammar
    {
        private abstract class Node
        {
            /// <summary>
            /// Every position at which this part can end when it starts at position start.
            /// </summary>
            internal abstract IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth);
        }

        private sealed class Word : Node
        {
            internal string Text;

            internal override IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth)
            {
                if (start < words.Length && words[start] == Text)
                {
                    yield return start + 1;
                }
            }
        }

        private sealed class RuleRef : Node
        {
            internal string Name;

            internal override IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth)
            {
                if (Name == "NULL")
                {
                    return new[] { start };
                }
                // Deep recursion means a left-recursive rule: it matches nothing more.
                return depth < 64 && grammar._rules.TryGetValue(Name, out Node rule) ? rule.Ends(grammar, words, start, depth + 1) : Enumerable.Empty<int>();
            }
        }

        private sealed class Sequence : Node
        {
            internal readonly List<Node> Items = new List<Node>();

            internal override IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth)
            {
                IEnumerable<int> ends = new[] { start };
                foreach (Node item in Items)
                {
                    ends = ends.SelectMany(e => item.Ends(grammar, words, e, depth)).Distinct().ToList();
                }
                return ends;
            }
        }

        private sealed class Alternatives : Node
        {
            internal readonly List<Node> Choices = new List<Node>();

            internal override IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth)
            {
                return Choices.SelectMany(c => c.Ends(grammar, words, start, depth)).Distinct();
            }
        }

        private sealed class Repeat : Node
        {
            internal Node Item;
            internal int Min;
            internal int Max;

            internal override IEnumerable<int> Ends(Grammar grammar, string[] words, int start, int depth)
            {
                // Each repetition must move on, so an item that can match nothing does not loop.
                var found = new HashSet<int>();
                var reached = new List<int> { start };
                for (int count = 0; reached.Count > 0; count++)
                {
                    if (count >= Min)
                    {
                        found.UnionWith(reached);
                    }
                    if (count == Max)
                    {
                        break;
                    }
                    reached = reached.SelectMany(e => Item.Ends(grammar, words, e, depth).Where(next => next > e)).Distinct().ToList();
                }
                return found;
            }
        }

        private readonly Dictionary<string, Node> _rules = new Dictionary<string, Node>();
        private readonly List<string> _publicRules = new List<string>();
        private string _text;
        private int _pos;

        private Grammar()
        {
        }

        /// <summary>
        /// Throws as the engine does when the grammar cannot be read.
        /// </summary>
        internal static Grammar Parse(string grammar)
        {
            var parsed = new Grammar();
            foreach (string statement in Statements(grammar ?? string.Empty))
            {
                parsed.ParseStatement(statement);
            }
            if (parsed._publicRules.Count == 0)
            {
                throw new AmccException("The grammar has no public rule.");
            }
            return parsed;
        }

        /// <summary>
        /// Whether the whole utterance is a sentence of one of the public rules.
        /// </summary>
        internal bool Matches(string[] words)
        {
            string[] normalized = words.Select(Normalize).Where(w => w.Length > 0).ToArray();
            return normalized.Length > 0 && _publicRules.Any(name => _rules[name].Ends(this, normalized, 0, 0).Contains(normalized.Length));
        }

        internal static string Normalize(string word)
        {
            return word.Trim().Trim('.', ',', '!', '?', ';', ':', '"', '\'').ToLowerInvariant();
        }

        /// <summary>
        /// The text split at the semicolons that end statements, without comments.
        /// </summary>
        private static IEnumerable<string> Statements(string text)
        {
            var current = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 1;
                    continue;
                }
                if (c == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    end = end < 0 ? text.Length - 1 : end;
                    current.Append(text, i, end - i + 1);
                    i = end;
                    continue;
                }
                if (c == ';')
                {
                    yield return current.ToString().Trim();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
            {
                yield return current.ToString().Trim();
            }
        }

        private void ParseStatement(string statement)
        {
            if (statement.Length == 0 || statement.StartsWith("#JSGF", StringComparison.Ordinal)
                || statement.StartsWith("grammar ", StringComparison.Ordinal) || statement.StartsWith("import ", StringComparison.Ordinal))
            {
                return;
            }

            bool isPublic = statement.StartsWith("public ", StringComparison.Ordinal);
            string rule = isPublic ? statement.Substring("public ".Length).TrimStart() : statement;
            int equals = rule.IndexOf('=');
            string name = equals < 0 ? null : rule.Substring(0, equals).Trim();
            if (name == null || !name.StartsWith("<", StringComparison.Ordinal) || !name.EndsWith(">", StringComparison.Ordinal))
            {
                throw new AmccException($"The grammar has a statement that is not a rule: '{statement}'.");
            }
            name = name.Substring(1, name.Length - 2).Trim();

            _text = rule.Substring(equals + 1);
            _pos = 0;
            Node body = ParseAlternatives();
            if (Peek() != '\0')
            {
                throw new AmccException($"The grammar rule <{name}> cannot be read at '{_text.Substring(_pos)}'.");
            }
            _rules[name] = body;
            if (isPublic)
            {
                _publicRules.Add(name);
            }
        }

        private Node ParseAlternatives()
        {
            var alternatives = new Alternatives();
            alternatives.Choices.Add(ParseSequence());
            while (Peek() == '|')
            {
                _pos++;
                alternatives.Choices.Add(ParseSequence());
            }
            return alternatives.Choices.Count == 1 ? alternatives.Choices[0] : alternatives;
        }

        private Node ParseSequence()
        {
            var sequence = new Sequence();
            while (true)
            {
                char c = Peek();
                if (c == '\0' || c == '|' || c == ')' || c == ']')
                {
                    return sequence;
                }
                if (c == '/')
                {
                    int end = _text.IndexOf('/', _pos + 1);
                    _pos = end < 0 ? _text.Length : end + 1;
                    continue;
                }
                if (c == '{')
                {
                    int end = _text.IndexOf('}', _pos + 1);
                    _pos = end < 0 ? _text.Length : end + 1;
                    continue;
                }

                Node item = ParseItem();
                char after = Peek();
                if (after == '*' || after == '+')
                {
                    _pos++;
                    item = new Repeat { Item = item, Min = after == '+' ? 1 : 0, Max = int.MaxValue };
                }
                sequence.Items.Add(item);
            }
        }

        private Node ParseItem()
        {
            char c = Peek();
            if (c == '(' || c == '[')
            {
                _pos++;
                Node inner = ParseAlternatives();
                char close = c == '(' ? ')' : ']';
                if (Peek() != close)
                {
                    throw new AmccException($"The grammar misses '{close}'.");
                }
                _pos++;
                return c == '[' ? new Repeat { Item = inner, Min = 0, Max = 1 } : inner;
            }
            if (c == '<')
            {
                int end = _text.IndexOf('>', _pos);
                if (end < 0)
                {
                    throw new AmccException("The grammar misses '>'.");
                }
                string name = _text.Substring(_pos + 1, end - _pos - 1).Trim();
                _pos = end + 1;
                return new RuleRef { Name = name };
            }
            if (c == '"')
            {
                int end = _text.IndexOf('"', _pos + 1);
                string quoted = _text.Substring(_pos + 1, (end < 0 ? _text.Length : end) - _pos - 1);
                _pos = end < 0 ? _text.Length : end + 1;
                return Words(quoted);
            }

            int start = _pos;
            while (_pos < _text.Length && !char.IsWhiteSpace(_text[_pos]) && "|()[]<>{}*+/\";".IndexOf(_text[_pos]) < 0)
            {
                _pos++;
            }
            if (_pos == start)
            {
                throw new AmccException($"The grammar cannot be read at '{_text.Substring(_pos)}'.");
            }
            return Words(_text.Substring(start, _pos - start));
        }

        private static Node Words(string text)
        {
            var sequence = new Sequence();
            foreach (string word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Normalize).Where(w => w.Length > 0))
            {
                sequence.Items.Add(new Word { Text = word });
            }
            return sequence.Items.Count == 1 ? sequence.Items[0] : sequence;
        }

        private char Peek()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
            return _pos < _text.Length ? _text[_pos] : '\0';
        }
    }
}
