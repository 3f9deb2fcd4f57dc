namespace Persistence.Droid
{
    public static partial class EncryptedPreferenceUtil
    {
        /// <summary>
        /// Stores the value under the type it has at run time, as the plain store does, so values
        /// moved over by the migration keep their type.
        /// </summary>
        public static void SavePreferenceVal<T>(string preferenceName, T preferenceValue)
        {
            var editor = EncryptedPreferences.Edit();
            PreferenceUtil.Put(editor, preferenceName, preferenceValue);
            editor.Apply();
        }
    }
}
