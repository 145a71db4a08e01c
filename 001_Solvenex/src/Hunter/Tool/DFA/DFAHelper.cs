/*
 * Builds a shared character tree from the lexicon and masks matches by scanning the text left to
 * right. InitHelper must run before Filter; until then the root has no children, so Filter returns
 * the text unchanged. At each position MatchLength walks the tree as far as the characters allow.
 * Filter masks the longest word it finds there, then resumes after it.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Hunter.Tool.DFA
{
    /// <summary>
    /// Sensitive-word filter: the lexicon (one word a line, a text asset under Resources) is built
    /// into a character tree, and Filter masks every word found in a text with '*', taking the
    /// longest word at each position. Matching ignores letter case.
    /// </summary>
    public class DFAHelper
    {
        private class Node
        {
            /// <summary>
            /// Children are keyed by the lower-cased character.
            /// </summary>
            public Dictionary<char, Node> next = new Dictionary<char, Node>();
            /// <summary>
            /// A node can end a word and still have children, when one word is a prefix of another,
            /// for example "ab" and "abc".
            /// </summary>
            public bool isEnd;
        }

        private static DFAHelper m_instance;
        public static DFAHelper Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new DFAHelper();
                }
                return m_instance;
            }
        }

        private Node root = new Node();

        public void InitHelper(string lexicon_path)
        {
            // The tree is rebuilt from empty, so a second call replaces the lexicon instead of
            // merging into it. A missing asset leaves it empty.
            root = new Node();
            TextAsset lexicon = Resources.Load<TextAsset>(lexicon_path);
            if (lexicon == null)
            {
                Debug.LogError("DFAHelper: lexicon not found " + lexicon_path);
                return;
            }
            foreach (string line in lexicon.text.Split('\n'))
            {
                // Trim also removes the '\r' left by Windows line endings. Blank lines are dropped
                // by AddWord.
                AddWord(line.Trim());
            }
        }

        private void AddWord(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return;
            }
            Node node = root;
            foreach (char c in word)
            {
                char key = char.ToLowerInvariant(c);
                Node child;
                if (!node.next.TryGetValue(key, out child))
                {
                    child = new Node();
                    node.next.Add(key, child);
                }
                node = child;
            }
            node.isEnd = true;
        }

        public string Filter(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }
            StringBuilder result = new StringBuilder(content);
            int i = 0;
            while (i < content.Length)
            {
                // With the words "ab" and "abc" and the text "xabcd": index 0 matches nothing, and
                // index 1 matches 3 characters, giving "x***d". Scanning then resumes at index 4,
                // so words starting inside a masked span are not checked on their own.
                int length = MatchLength(content, i);
                if (length > 0)
                {
                    for (int j = i; j < i + length; j++)
                    {
                        result[j] = '*';
                    }
                    i += length;
                }
                else
                {
                    i++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Length of the longest lexicon word starting at start, or 0.
        /// </summary>
        private int MatchLength(string content, int start)
        {
            Node node = root;
            int length = 0;
            for (int i = start; i < content.Length; i++)
            {
                // When the lookup fails, node is set to null, but the break leaves before it is
                // used.
                if (!node.next.TryGetValue(char.ToLowerInvariant(content[i]), out node))
                {
                    break;
                }
                // The walk goes on past a shorter word's end, so the last end reached gives the
                // longest match.
                if (node.isEnd)
                {
                    length = i - start + 1;
                }
            }
            return length;
        }
    }
}
