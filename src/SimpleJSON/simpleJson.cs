/*
 * Stores a JSON leaf value as text in m_Data, with the typed constructors going through the As*
 * setters, and writes it out either as JSON text or as a tagged binary record; JSON.Parse only
 * forwards to JSONNode.Parse.
 */
using System.IO;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		private string m_Data;
		public JSONData(string aData) { m_Data = aData; }
		public JSONData(float aData) { AsFloat = aData; }
		public JSONData(double aData) { AsDouble = aData; }
		public JSONData(bool aData) { AsBool = aData; }
		public JSONData(int aData) { AsInt = aData; }
		public override string Value { get { return m_Data; } set { m_Data = value; } }
		/// <summary>
		/// Quotes the text only when it fails all three parses (int, float and bool): "42" and
		/// "True" come back bare, while "hello" comes back quoted. The text is escaped in every
		/// case.
		/// </summary>
		public override string ToString()
		{
			int i = 0;
			try
			{
			int.Parse(m_Data);
			}
			catch
			{
			i++;
			}
			try
			{
			float.Parse(m_Data);
			}
			catch
			{
			i++;
			}
			try
			{
			bool.Parse(m_Data);
			}
			catch
			{
			i++;
			}
			if (i == 3)
			{
				return "\"" + JSONNode.Escape(m_Data) + "\"";
			}
			return JSONNode.Escape(m_Data);
		}
		public override string ToString(string aPrefix)
		{
			return "\"" + JSONNode.Escape(m_Data) + "\"";
		}
		/// <summary>
		/// Tries int, float, double and bool in that order, writing this node's value into a
		/// scratch node each time. The first type that gives back exactly the same text decides the
		/// tag and binary value that are written. If none matches, the value is written as a tagged
		/// string.
		/// </summary>
		public override void Serialize(System.IO.BinaryWriter aWriter)
		{
			JSONData tmp = new JSONData("");
			tmp.AsInt = AsInt;
			if (tmp.m_Data == this.m_Data)
			{
				aWriter.Write((byte)JSONBinaryTag.IntValue);
				aWriter.Write(AsInt);
				return;
			}
			tmp.AsFloat = AsFloat;
			if (tmp.m_Data == this.m_Data)
			{
				aWriter.Write((byte)JSONBinaryTag.FloatValue);
				aWriter.Write(AsFloat);
				return;
			}
			tmp.AsDouble = AsDouble;
			if (tmp.m_Data == this.m_Data)
			{
				aWriter.Write((byte)JSONBinaryTag.DoubleValue);
				aWriter.Write(AsDouble);
				return;
			}
			tmp.AsBool = AsBool;
			if (tmp.m_Data == this.m_Data)
			{
				aWriter.Write((byte)JSONBinaryTag.BoolValue);
				aWriter.Write(AsBool);
				return;
			}
			aWriter.Write((byte)JSONBinaryTag.Value);
			aWriter.Write(m_Data);
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
