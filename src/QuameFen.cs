using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////////
//
// QUAMEFEN HELPER FUNCTIONS AND EXTENDED FUNCTIONSS
//
////////////////////////////////////////////////////////////////////////////////
public class QuameFen 
{
	//Convert UF8 encoded JSON to a JSON object
	public static object JsonDecodeUTF8(byte[] json)
	{
		string json2 = System.Text.Encoding.UTF8.GetString(json);

		//Chop off the first character since it seems to always be junk;
		if((json2[0]!='[')&&(json2[0]!='{')){json2=json2.Remove(0,1);}
		
		object o = JSONParse.JsonDecode(json2);
		
		return o;
	}
	
	//Safe field retreiver.  Returns "default(T)" if it fails.
	public static T GetField<T>( Hashtable ht, string field )
	{
		if (ht == null) return default(T);
		if (ht[field] == null) return default(T);

		// This can still throw when the value cannot be converted to T. Only a null table or a
		// missing or null field gives default(T).
		return (T)Convert.ChangeType(ht[field], typeof(T));
	}
}

public static class QuameFenExtensions 
{
	//Dictionary print
	public static string ToPrettyString<TKey,TValue>(this IDictionary<TKey,TValue> dict)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("{");
			
		foreach (KeyValuePair<TKey,TValue> pair in dict) 
		{
			// Keys and values are printed with their ToString. For example, {a=1} becomes "{ a=1
			// }".
			sb.Append(string.Format(" {0}={1} ", pair.Key, pair.Value));
		}
		
		sb.Append("}");
		return sb.ToString();
	}
}
