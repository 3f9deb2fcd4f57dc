using System;
using Android.Content;

namespace Persistence.Droid
{
	public static partial class PreferenceUtil
	{
		/// <summary>
		/// Stores the value under the type it has at run time, so the getter of that type reads it
		/// back. A null value removes the preference.
		/// </summary>
		public static void SavePreferenceVal<T>(Context mContext, string preferenceName, T preferenceValue)
		{
			var editor = GetPreferencesFromContext(mContext).Edit();
			Put(editor, preferenceName, preferenceValue);
			editor.Apply();
		}

		internal static void Put(ISharedPreferencesEditor editor, string preferenceName, object preferenceValue)
		{
			switch (preferenceValue)
			{
				case null:
					editor.Remove(preferenceName);
					break;
				case string text:
					editor.PutString(preferenceName, text);
					break;
				case int number:
					editor.PutInt(preferenceName, number);
					break;
				case long number:
					editor.PutLong(preferenceName, number);
					break;
				case bool flag:
					editor.PutBoolean(preferenceName, flag);
					break;
				default:
					throw new ArgumentException($"A preference cannot hold a {preferenceValue.GetType()}.", nameof(preferenceValue));
			}
		}
	}
}
