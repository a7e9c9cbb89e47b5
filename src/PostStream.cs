using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Request body: for each field its UTF-8 name, then its UTF-8 value, each after a 4-byte
/// little-endian length. Signed, the X-Signature header holds the hex HMAC-SHA256 of the body,
/// keyed by the secret key. A response is such length-prefixed strings in order, followed, when
/// signed, by the 32-byte HMAC-SHA256 of everything before it.
/// </summary>
public class PostStream
{
	public byte[] BYTES;
	public Dictionary<string, string> Headers;

	byte[] key = new byte[0];
	MemoryStream ms;
	byte[] data;
	int pos, end;
	bool signed, ok;

	public void setSecretKey(string secretKey)
	{
		key = Encoding.UTF8.GetBytes(secretKey ?? "");
	}

	byte[] Mac(byte[] bytes, int count)
	{
		using (var h = new HMACSHA256(key)) return h.ComputeHash(bytes, 0, count);
	}

	public void BeginWrite(bool signed)
	{
		this.signed = signed;
		ms = new MemoryStream();
	}

	public void Write(string name, string value)
	{
		foreach (string s in new[] { name, value }) {
			byte[] b = Encoding.UTF8.GetBytes(s ?? "");
			ms.Write(BitConverter.GetBytes(b.Length), 0, 4);
			ms.Write(b, 0, b.Length);
		}
	}

	public void EndWrite()
	{
		BYTES = ms.ToArray();
		Headers = new Dictionary<string, string> { { "Content-Type", "application/octet-stream" } };
		if (signed)
			Headers["X-Signature"] = BitConverter.ToString(Mac(BYTES, BYTES.Length)).Replace("-", "").ToLowerInvariant();
	}

	public void BeginRead(WWW www, bool signed)
	{
		data = www.bytes ?? new byte[0];
		pos = 0;
		end = data.Length - (signed ? 32 : 0);
		ok = end >= 0 && (!signed || Convert.ToBase64String(Mac(data, end)) == Convert.ToBase64String(data, end, 32));
	}

	/// <summary>Reads the next string into s; after any failure nothing more is read.</summary>
	public bool ReadString(ref string s)
	{
		int len = ok && end - pos >= 4 ? BitConverter.ToInt32(data, pos) : -1;
		ok = len >= 0 && len <= end - pos - 4;
		if (ok) {
			s = Encoding.UTF8.GetString(data, pos + 4, len);
			pos += 4 + len;
		}
		return ok;
	}

	public bool EndRead()
	{
		return ok && pos == end;
	}
}
