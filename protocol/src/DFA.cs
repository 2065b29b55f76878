using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sensitive-word filter: a word tree (DFA) built from the word list in
/// Resources/dfa_words (one word a line). search masks every listed word in a text with '*';
/// fei_fa ("illegal") tells whether a text holds one. Letters match regardless of case.
/// </summary>
public class DFA
{
	public static DFA m_instance;

	/// <summary>The shared filter, built from the word list on first use.</summary>
	public static DFA _instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new DFA();
				m_instance.init();
			}
			return m_instance;
		}
	}

	private sealed class Node
	{
		public readonly Dictionary<char, Node> next = new Dictionary<char, Node>();
		public bool end;
	}

	private Node root = new Node();

	/// <summary>Builds the tree from the shipped word list; returns the number of words.</summary>
	public int init()
	{
		TextAsset list = Resources.Load<TextAsset>("dfa_words");
		return init(list == null ? new string[0] : list.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
	}

	public int init(IEnumerable<string> words)
	{
		root = new Node();
		int count = 0;
		foreach (string raw in words)
		{
			string word = raw == null ? "" : raw.Trim();
			if (word.Length == 0)
				continue;
			Node node = root;
			foreach (char c in word)
			{
				Node next;
				if (!node.next.TryGetValue(char.ToLowerInvariant(c), out next))
					node.next[char.ToLowerInvariant(c)] = next = new Node();
				node = next;
			}
			if (!node.end)
				count++;
			node.end = true;
		}
		return count;
	}

	/// <summary>The text with each listed word (the longest at each place) replaced by '*'s.</summary>
	public string search(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;
		char[] chars = text.ToCharArray();
		for (int i = 0; i < chars.Length;)
		{
			int length = Match(text, i);
			if (length == 0)
			{
				i++;
				continue;
			}
			for (int k = i; k < i + length; k++)
				chars[k] = '*';
			i += length;
		}
		return new string(chars);
	}

	public bool fei_fa(string text)
	{
		if (string.IsNullOrEmpty(text))
			return false;
		for (int i = 0; i < text.Length; i++)
			if (Match(text, i) > 0)
				return true;
		return false;
	}

	/// <summary>The length of the longest listed word starting at start, 0 when none does.</summary>
	private int Match(string text, int start)
	{
		Node node = root;
		int longest = 0;
		for (int i = start; i < text.Length; i++)
		{
			if (!node.next.TryGetValue(char.ToLowerInvariant(text[i]), out node))
				break;
			if (node.end)
				longest = i - start + 1;
		}
		return longest;
	}
}
