/*
 * Implements a small JSON tree. JSONNode's base members return null, "" or 0 and ignore writes, so
 * lookups on missing data can chain without null checks. JSONArray and JSONClass hold children,
 * and JSONLazyCreator stands for a missing entry until something is written through it. Parse
 * builds the tree from text with the nested Parser, and ToString writes it back either compactly
 * or indented. Serialize and Deserialize carry the tree in a tagged binary form, optionally
 * gzip-compressed in a file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace SimpleJSON
{
	/// <summary>
	/// Serialize writes one of these bytes before each node and Deserialize switches on it, so
	/// existing binary files depend on these numbers.
	/// </summary>
	public enum JSONBinaryTag { Array = 1, Class = 2, Value = 3, IntValue = 4, DoubleValue = 5, BoolValue = 6, FloatValue = 7 }

	public class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual void Add(string aKey, JSONNode aItem) { }
		/// <summary>Appends to an array (a null key means "no key").</summary>
		public void Add(JSONNode aItem) { Add(null, aItem); }
		public virtual string Value { get { return ""; } set { } }

		public int AsInt
		{
			// Empty or unparsable text yields 0. For example, "3.5" gives 0 because the integer
			// style rejects the decimal point.
			get { int v; int.TryParse(Value, NumberStyles.Integer, Inv, out v); return v; }
			set { Value = value.ToString(); }
		}
		public float AsFloat
		{
			get { float v; float.TryParse(Value, NumberStyles.Float, Inv, out v); return v; }
			set { Value = value.ToString(Inv); }
		}
		public double AsDouble
		{
			get { double v; double.TryParse(Value, NumberStyles.Float, Inv, out v); return v; }
			set { Value = value.ToString(Inv); }
		}
		public bool AsBool
		{
			// bool.TryParse accepts "true" or "false" in any case; anything else yields false.
			get { bool v; bool.TryParse(Value, out v); return v; }
			set { Value = value ? "true" : "false"; }
		}

		public override string ToString() { return ""; }
		public virtual string ToString(string aPrefix) { return ToString(); }
		public virtual void Serialize(BinaryWriter aWriter) { }

		/// <summary>
		/// A null text yields "". Every character other than the seven listed is copied as is.
		/// </summary>
		public static string Escape(string aText)
		{
			var sb = new StringBuilder();
			foreach (char c in aText ?? "")
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		/// <summary>
		/// A missing entry converts to "" rather than null, because JSONLazyCreator keeps the base
		/// Value.
		/// </summary>
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		/// <summary>A missing entry equals null; a string compares with Value; otherwise by reference.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			// The cast to object avoids calling this operator again. Because of this line,
			// node["missing"] == null is true even though a JSONLazyCreator object is returned.
			if ((object)a == null || a is JSONLazyCreator) return b == null || b is JSONLazyCreator;
			return b is string ? a.Value == (string)b : ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Returns null for blank text; throws FormatException on malformed text.</summary>
		public static JSONNode Parse(string aJSON)
		{
			// Skip reports the end of the text as '\0', so whitespace-only text returns null. Any
			// non-whitespace after the first value throws.
			var p = new Parser { s = aJSON ?? "" };
			if (p.Skip() == '\0') return null;
			JSONNode n = p.Node();
			if (p.Skip() != '\0') throw p.Err();
			return n;
		}

		class Parser
		{
			public string s;
			int i;

			/// <summary>
			/// Skip moves past whitespace and returns the next character without consuming it.
			/// </summary>
			public char Skip()
			{
				while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
				return i < s.Length ? s[i] : '\0';
			}
			public System.FormatException Err() { return new System.FormatException("JSON Parse: unexpected input at " + i); }
			void Expect(char c) { if (Skip() != c) throw Err(); i++; }

			public JSONNode Node()
			{
				char c = Skip();
				// Objects and arrays share one loop, and a key is read only for '{'. An empty
				// container is closed at once. A trailing comma such as [1,] throws, because the
				// next Node call sees ']' as an empty bare token.
				if (c == '{' || c == '[')
				{
					JSONNode n = c == '{' ? (JSONNode)new JSONClass() : new JSONArray();
					char end = c == '{' ? '}' : ']';
					i++;
					if (Skip() == end) { i++; return n; }
					while (true)
					{
						string key = null;
						if (c == '{') { key = Str(); Expect(':'); }
						n.Add(key, Node());
						if (Skip() == end) { i++; return n; }
						Expect(',');
					}
				}
				if (c == '"') return new JSONData(Str());
				// A bare token is any run of characters up to a delimiter or whitespace and is
				// stored as text without checks. For example, true, 12.5 and abc each become a
				// JSONData node.
				int st = i;
				while (i < s.Length && ",:]}\"[{".IndexOf(s[i]) < 0 && !char.IsWhiteSpace(s[i])) i++;
				if (i == st) throw Err();
				return new JSONData(s.Substring(st, i - st));
			}

			string Str()
			{
				Expect('"');
				var sb = new StringBuilder();
				while (true)
				{
					if (i >= s.Length) throw Err();
					char c = s[i++];
					if (c == '"') return sb.ToString();
					if (c == '\\')
					{
						if (i >= s.Length) throw Err();
						c = s[i++];
						switch (c)
						{
							case 'n': c = '\n'; break;
							case 'r': c = '\r'; break;
							case 't': c = '\t'; break;
							case 'b': c = '\b'; break;
							case 'f': c = '\f'; break;
							case 'u':
								if (i + 4 > s.Length) throw Err();
								c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, Inv);
								i += 4;
								break;
						}
					}
					sb.Append(c);
				}
			}
		}

		/// <summary>
		/// Each node is read recursively: for a class entry the key is read before the value, and a
		/// count of zero or less gives an empty container. An unknown tag throws FormatException,
		/// and a stream that ends early throws from BinaryReader.
		/// </summary>
		public static JSONNode Deserialize(BinaryReader aReader)
		{
			JSONBinaryTag tag = (JSONBinaryTag)aReader.ReadByte();
			switch (tag)
			{
				case JSONBinaryTag.Array:
				case JSONBinaryTag.Class:
					JSONNode n = tag == JSONBinaryTag.Array ? (JSONNode)new JSONArray() : new JSONClass();
					for (int c = aReader.ReadInt32(); c > 0; c--)
						n.Add(tag == JSONBinaryTag.Class ? aReader.ReadString() : null, Deserialize(aReader));
					return n;
				case JSONBinaryTag.Value: return new JSONData(aReader.ReadString());
				case JSONBinaryTag.IntValue: return new JSONData(aReader.ReadInt32());
				case JSONBinaryTag.DoubleValue: return new JSONData(aReader.ReadDouble());
				case JSONBinaryTag.BoolValue: return new JSONData(aReader.ReadBoolean());
				case JSONBinaryTag.FloatValue: return new JSONData(aReader.ReadSingle());
				default: throw new System.FormatException("JSON Deserialize: unknown tag " + tag);
			}
		}

		/// <summary>Writes Serialize's output gzip-compressed; the folder must exist.</summary>
		public void SaveToCompressedFile(string aPath)
		{
			// Leaving the using block closes the writer and with it the gzip and file streams,
			// which completes the compressed data.
			using (var w = new BinaryWriter(new GZipOutputStream(File.Create(aPath))))
				Serialize(w);
		}

		public static JSONNode LoadFromCompressedFile(string aPath)
		{
			using (var r = new BinaryReader(new GZipInputStream(File.OpenRead(aPath))))
				return Deserialize(r);
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			// An index out of range returns a lazy creator, and a write through it appends to this
			// array.
			get { return aIndex >= 0 && aIndex < m_List.Count ? m_List[aIndex] : new JSONLazyCreator(this, null); }
			// An index past the end appends instead of padding. For example, arr[5] = x on a
			// two-element array puts x at index 2. A negative index also appends.
			set { if (aIndex >= 0 && aIndex < m_List.Count) m_List[aIndex] = value; else m_List.Add(value); }
		}
		public override int Count { get { return m_List.Count; } }
		/// <summary>The key is ignored: the item is appended.</summary>
		public override void Add(string aKey, JSONNode aItem) { m_List.Add(aItem); }

		public override string ToString()
		{
			var sb = new StringBuilder("[");
			// The length check puts a comma before every element except the first.
			foreach (JSONNode n in m_List) sb.Append(sb.Length > 1 ? "," : "").Append(n.ToString());
			return sb.Append(']').ToString();
		}
		public override string ToString(string aPrefix)
		{
			var sb = new StringBuilder("[");
			foreach (JSONNode n in m_List)
				sb.Append(sb.Length > 1 ? ",\n" : "\n").Append(aPrefix).Append("  ").Append(n.ToString(aPrefix + "  "));
			// Each element goes on its own line at the prefix plus two spaces, and the bracket
			// closes on its own line at the prefix. An empty array prints "[]".
			return sb.Append(m_List.Count > 0 ? "\n" + aPrefix : "").Append(']').ToString();
		}
		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			foreach (JSONNode n in m_List) n.Serialize(aWriter);
		}
	}

	/// <summary>Keys keep their insertion order; adding an existing key replaces its value.</summary>
	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> m_List = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string aKey]
		{
			get
			{
				// The lookup is a linear search over the entries in insertion order.
				int i = m_List.FindIndex(e => e.Key == aKey);
				return i >= 0 ? m_List[i].Value : new JSONLazyCreator(this, aKey);
			}
			set { Add(aKey, value); }
		}
		public override int Count { get { return m_List.Count; } }
		public override void Add(string aKey, JSONNode aItem)
		{
			int i = m_List.FindIndex(e => e.Key == aKey);
			var kv = new KeyValuePair<string, JSONNode>(aKey, aItem);
			// A replaced key keeps its original position in the output.
			if (i >= 0) m_List[i] = kv; else m_List.Add(kv);
		}

		public override string ToString()
		{
			var sb = new StringBuilder("{");
			foreach (var e in m_List)
				sb.Append(sb.Length > 1 ? ",\"" : "\"").Append(Escape(e.Key)).Append("\":").Append(e.Value.ToString());
			return sb.Append('}').ToString();
		}
		public override string ToString(string aPrefix)
		{
			var sb = new StringBuilder("{");
			foreach (var e in m_List)
				sb.Append(sb.Length > 1 ? ",\n" : "\n").Append(aPrefix).Append("  \"").Append(Escape(e.Key))
					.Append("\": ").Append(e.Value.ToString(aPrefix + "  "));
			return sb.Append(m_List.Count > 0 ? "\n" + aPrefix : "").Append('}').ToString();
		}
		public override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_List.Count);
			foreach (var e in m_List)
			{
				// BinaryWriter writes the key with a length prefix, which BinaryReader.ReadString
				// in Deserialize reads back.
				aWriter.Write(e.Key);
				e.Value.Serialize(aWriter);
			}
		}
	}

	/// <summary>
	/// Stands for a missing entry: it equals null, and on Add or assignment it creates an array
	/// (Add(item), int index) or an object (string key) and attaches that to its parent.
	/// </summary>
	class JSONLazyCreator : JSONNode
	{
		readonly JSONNode m_Node;
		readonly string m_Key;
		/// <summary>
		/// m_Real stays null until the first write; from then on reads are forwarded to it.
		/// </summary>
		JSONNode m_Real;

		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		public override JSONNode this[int aIndex]
		{
			// Reading from an unattached creator chains a new creator whose parent is this one.
			// For example, node["a"]["b"] = x creates "a" as an object inside node and puts b
			// inside it.
			get { return m_Real != null ? m_Real[aIndex] : new JSONLazyCreator(this, null); }
			set { Add(null, value); }
		}
		public override JSONNode this[string aKey]
		{
			get { return m_Real != null ? m_Real[aKey] : new JSONLazyCreator(this, aKey); }
			set { Add(aKey, value); }
		}
		public override void Add(string aKey, JSONNode aItem)
		{
			if (m_Real == null)
			{
				// The first write decides the container: a null key (Add(item) or an int index)
				// makes an array, and any string key makes an object.
				m_Real = aKey == null ? (JSONNode)new JSONArray() : new JSONClass();
				m_Node.Add(m_Key, m_Real);
			}
			m_Real.Add(aKey, aItem);
		}
	}
}
