// Stand-in for MiniJSON: JSON text to and from Dictionary<string, object> / List<object> / long / double / string / bool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	public static class Json
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long,
		/// other numbers double. Invalid input gives null.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			var p = new Parser(json);
			try
			{
				var value = p.Value();
				p.SkipSpace();
				// Text left after the first value makes this stub return null. MiniJSON returns
				// that first value and ignores the rest.
				return p.AtEnd ? value : null;
			}
			catch (FormatException) { return null; }
		}

		public static string Serialize(object obj)
		{
			var b = new StringBuilder();
			Write(b, obj);
			return b.ToString();
		}

		static void Write(StringBuilder b, object v)
		{
			if (v == null) { b.Append("null"); return; }
			if (v is string || v is char || v is Enum) { Quote(b, v.ToString()); return; }
			if (v is bool) { b.Append((bool)v ? "true" : "false"); return; }
			var dict = v as IDictionary;
			if (dict != null)
			{
				b.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict)
				{
					if (!first) b.Append(',');
					first = false;
					Quote(b, e.Key.ToString());
					b.Append(':');
					Write(b, e.Value);
				}
				b.Append('}');
				return;
			}
			// Any enumerable is written as an array here. MiniJSON treats only IList values as
			// arrays and writes other objects as their quoted ToString text.
			var list = v as IEnumerable;
			if (list != null)
			{
				b.Append('[');
				bool first = true;
				foreach (var item in list)
				{
					if (!first) b.Append(',');
					first = false;
					Write(b, item);
				}
				b.Append(']');
				return;
			}
			if (v is float) { b.Append(((float)v).ToString("R", Inv)); return; }
			if (v is double) { b.Append(((double)v).ToString("R", Inv)); return; }
			var code = Type.GetTypeCode(v.GetType());
			if (code >= TypeCode.SByte && code <= TypeCode.Decimal) b.Append(Convert.ToString(v, Inv));
			else Quote(b, v.ToString());
		}

		static void Quote(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (var c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\b': b.Append("\\b"); break;
					case '\f': b.Append("\\f"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					default:
						if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
						else b.Append(c);
						break;
				}
			}
			b.Append('"');
		}

		class Parser
		{
			readonly string s;
			int i;

			public Parser(string s) { this.s = s; }
			public bool AtEnd => i == s.Length;
			public void SkipSpace() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
			char Next() { if (i >= s.Length) throw new FormatException(); return s[i++]; }
			bool Take(char c) { SkipSpace(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }
			object Word(string w, object value)
			{
				if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) throw new FormatException();
				i += w.Length;
				return value;
			}

			public object Value()
			{
				SkipSpace();
				if (i >= s.Length) throw new FormatException();
				switch (s[i])
				{
					case '{': return Obj();
					case '[': return Arr();
					case '"': return Str();
					case 't': return Word("true", true);
					case 'f': return Word("false", false);
					case 'n': return Word("null", null);
					default: return Num();
				}
			}

			Dictionary<string, object> Obj()
			{
				var d = new Dictionary<string, object>();
				i++;
				if (Take('}')) return d;
				do
				{
					SkipSpace();
					if (i >= s.Length || s[i] != '"') throw new FormatException();
					var key = Str();
					if (!Take(':')) throw new FormatException();
					d[key] = Value();
				} while (Take(','));
				if (!Take('}')) throw new FormatException();
				return d;
			}

			List<object> Arr()
			{
				var l = new List<object>();
				i++;
				if (Take(']')) return l;
				do l.Add(Value()); while (Take(','));
				if (!Take(']')) throw new FormatException();
				return l;
			}

			string Str()
			{
				var b = new StringBuilder();
				i++;
				for (var c = Next(); c != '"'; c = Next())
				{
					if (c != '\\') { b.Append(c); continue; }
					c = Next();
					switch (c)
					{
						case 'b': b.Append('\b'); break;
						case 'f': b.Append('\f'); break;
						case 'n': b.Append('\n'); break;
						case 'r': b.Append('\r'); break;
						case 't': b.Append('\t'); break;
						case '"': case '\\': case '/': b.Append(c); break;
						case 'u':
							int code;
							if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, Inv, out code)) throw new FormatException();
							b.Append((char)code);
							i += 4;
							break;
						default: throw new FormatException();
					}
				}
				return b.ToString();
			}

			object Num()
			{
				int start = i;
				while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
				var t = s.Substring(start, i - start);
				long l;
				double d;
				if (t.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out l)) return l;
				if (t.Length > 0 && double.TryParse(t, NumberStyles.Float, Inv, out d)) return d;
				throw new FormatException();
			}
		}
	}
}
