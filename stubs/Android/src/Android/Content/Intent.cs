// Stand-in for Mono.Android (not served): Android.Content.Intent, an action or a component with extras.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionCloseSystemDialogs = "android.intent.action.CLOSE_SYSTEM_DIALOGS";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// An intent for a class of this app: the component is named after the .NET type, so that
        /// the host can make it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            SetClass(packageContext, type);
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
        {
            SetClass(packageContext, cls);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            Package = other.Package;
            Categories = new HashSet<string>(other.Categories);
            _extras = new Bundle(other._extras);
        }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public string Package { get; private set; }

        /// <summary>
        /// Categories starts as an empty set in this stub, unlike Android, where the categories are
        /// null until one is added; code that checks for null will never see it here.
        /// </summary>
        public ICollection<string> Categories { get; private set; } = new HashSet<string>();

        public Bundle Extras => _extras.IsEmpty ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type) => SetClass(packageContext, Java.Lang.Class.FromType(type));

        public Intent SetClass(Context packageContext, Java.Lang.Class cls)
        {
            // If packageContext is null, the component gets a null package name in this stub,
            // unlike Android, whose ComponentName constructor calls getPackageName on the context
            // and throws a NullPointerException.
            Component = new ComponentName(packageContext?.PackageName, cls.Name);
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        /// <summary>
        /// The app is the only app on the host: an intent resolves only to a class of its own.
        /// </summary>
        public ComponentName ResolveActivity(PM.PackageManager pm) =>
            Component != null && Component.PackageName == Application.Context.PackageName ? Component : null;

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras.PutParcelable(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras.PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            _extras.PutLong(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras.PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            _extras.PutDouble(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras.PutStringArray(name, value);
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            _extras.PutBundle(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            _extras.PutAll(extras);
            return this;
        }

        public Intent RemoveExtra(string name)
        {
            _extras.Remove(name);
            return this;
        }

        public IParcelable GetParcelableExtra(string name) => _extras.GetParcelable(name);

        public string GetStringExtra(string name) => _extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => _extras.GetLong(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);

        public string[] GetStringArrayExtra(string name) => _extras.GetStringArray(name);

        public Bundle GetBundleExtra(string name) => _extras.GetBundle(name);

        /// <summary>
        /// A chooser wraps the intent to share; with no other apps on the host it is the intent itself
        /// under the chooser action.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra("android.intent.extra.TITLE", title);
    }
}
