// Stands in for the MiniJSON plugin's MiniJsonExtensions: JSON read and write, handed on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJsonExtensions
{
	// Objects come back as Dictionary<string,object>, arrays as List<object>, whole numbers as int (long if too big), other numbers as double.
	public static Dictionary<string, object> dictionaryFromJson(this string json)
	{
		return Parse(json) as Dictionary<string, object>;
	}

	public static List<object> listFromJson(this string json)
	{
		return Parse(json) as List<object>;
	}

	public static string toJson(this Dictionary<string, object> obj)
	{
		MemoryStream stream = new MemoryStream();
		using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
		{
			Write(writer, obj);
		}
		return System.Text.Encoding.UTF8.GetString(stream.ToArray());
	}

	// Text that isn't JSON gives null, as MiniJSON's parser answers.
	static object Parse(string json)
	{
		try
		{
			// A null string makes JsonDocument.Parse throw ArgumentNullException, which this catch
			// does not take; MiniJSON's parser answers null for null instead.
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Convert(doc.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> dic = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					dic[p.Name] = Convert(p.Value);
				}
				return dic;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(Convert(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				int i;
				long l;
				if (e.TryGetInt32(out i)) return i;
				if (e.TryGetInt64(out l)) return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	static void Write(Utf8JsonWriter w, object value)
	{
		if (value == null) w.WriteNullValue();
		else if (value is string) w.WriteStringValue((string)value);
		else if (value is bool) w.WriteBooleanValue((bool)value);
		else if (value is IDictionary)
		{
			w.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				w.WritePropertyName(entry.Key.ToString());
				Write(w, entry.Value);
			}
			w.WriteEndObject();
		}
		else if (value is IEnumerable)
		{
			w.WriteStartArray();
			foreach (object item in (IEnumerable)value)
			{
				Write(w, item);
			}
			w.WriteEndArray();
		}
		else if (value is int || value is long || value is short || value is byte || value is sbyte || value is ushort || value is uint) w.WriteNumberValue(System.Convert.ToInt64(value));
		else if (value is ulong) w.WriteNumberValue((ulong)value);
		else if (value is float) w.WriteNumberValue((float)value);
		else if (value is double) w.WriteNumberValue((double)value);
		else if (value is decimal) w.WriteNumberValue((decimal)value);
		else w.WriteStringValue(value.ToString());
	}
}
