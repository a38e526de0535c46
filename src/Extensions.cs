/*
 * Extension helpers: typed lookups in a string-keyed object dictionary that log a failed
 * conversion and return a default instead of throwing, and Futile sprite helpers that swap an
 * atlas element only when its name changes.
 */
using System;
using System.Collections.Generic;

public static class DictionaryExtensions{
	public static T GetFieldValue<T>(this Dictionary<string,object> dic,string field){
		if (dic.ContainsKey(field)){
			try{
				// A plain cast unboxes exactly. A boxed int read as long throws, is logged below,
				// and yields default(T).
				return (T)dic[field];
			}
			catch (Exception e){
				ConsoleLog.Log("Error trying to cast "+(dic[field] == null ? "null" : dic[field].GetType().ToString())+" into type "+typeof(T).ToString() + " : "+e.Message);
			}
		}
		return (default(T));
	}

 	public static T GetFieldValue<T>(this Dictionary<string,object> dic,string field,T defaultvalue){
		if (dic.ContainsKey(field)){
			try{
				return (T)dic[field];
			}
			catch (Exception e){
				ConsoleLog.Log("Error trying to cast "+(dic[field] == null ? "null" : dic[field].GetType().ToString())+" into type "+typeof(T).ToString() + " : "+e.Message);
			}
		}
		return defaultvalue;
	}

	/// <summary>
	/// This is the non-generic int version. A call with no type argument, or with an int default,
	/// binds here rather than to the generic overload.
	/// </summary>
	public static int GetFieldValue(this Dictionary<string,object> dic,string field,int defaultvalue = 0){
		if (dic.ContainsKey(field)){
			try{
				if (dic[field].GetType() == typeof(string)){
					return (dic[field] as string).ToInt();
				}
				// Convert.ToInt32 rounds numeric values, so a stored double 2.6 gives 3. A null
				// value throws on GetType above, is logged as "null", and returns the default.
				return Convert.ToInt32(dic[field]);
			}
			catch (Exception e){
				ConsoleLog.Log("Error trying to cast "+(dic[field] == null ? "null" : dic[field].GetType().ToString())+" into type "+typeof(int).ToString() + " : "+e.Message + " : " + dic[field]);
			}
		}
		return defaultvalue;
	}
}

public static class FutileExtensions{
	public static void ChangeElement(this FSprite sprite, string elementname){
		if (sprite.element.name != elementname){
			sprite.element = Futile.atlasManager.GetElementWithName(elementname);
			sprite.HandleElementChanged();
		}
	}

	/// <summary>
	/// The cast makes the call bind to the FSprite overload. Without it the call would resolve to
	/// this same method again.
	/// </summary>
	public static void ChangeElement(this FAnimatedSprite sprite, string elementname){
		((FSprite)sprite).ChangeElement(elementname);
	}

	public static float GetWidth(this FSprite sprite){
		return sprite.width;
	}

	public static float GetHeight(this FSprite sprite){
		return sprite.height;
	}

}
