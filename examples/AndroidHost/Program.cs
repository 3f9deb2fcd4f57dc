// The example: plays the Android host for the app on the Android stand-in. It makes the app's
// [Application] class on a data folder, calls OnCreate, starts the MainLauncher activity, and
// between turns of the main looper turns typed lines into what a user or the phone does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace AndroidHost
{
    public static class Program
    {
        private static readonly Instrumentation Host = new Instrumentation();
        private static Application _application;
        private static Service _messaging;
        private static HearingInstruments.InstrumentPair _instruments;

        public static int Main(string[] args)
        {
            var options = Options(args);
            var app = Assembly.Load("Gandalf.Droid");
            var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            Application.DataFolder = options.GetValueOrDefault("--data")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AndroidHost", app.GetName().Name);
            _application = Host.NewApplication(applicationType);
            Console.WriteLine("data folder {0}", Application.DataFolder);

            if (options.TryGetValue("--cloud", out var cloud))
            {
                // The app's own stored configuration, as its cloud settings screen keeps it, and the
                // video service's address for the OpenTok stand-in.
                new Persistence.Droid.PersistenceManager(_application).SetUserSetting("Model.Configuration.ConfigurationManager.Data",
                    JsonConvert.SerializeObject(new Model.Configuration.ConfigurationData
                    {
                        CloudUrl = cloud, SubscriptionKey = "local", AdlSendInterval = 1440, NudgingSpeedFactor = 1.0,
                        IsTestViewEnabled = false, PersistentConfiguration = true,
                    }));
                Environment.SetEnvironmentVariable("OPENTOK_API_URL", cloud);
            }

            if (options.TryGetValue("--instruments", out var instruments))
            {
                // The simulated pair, in range and paired in the phone's Bluetooth settings; what
                // it holds is kept in its file (by default in the data folder), so a second start
                // finds it as it was left.
                _instruments = HearingInstruments.InstrumentPair.Attach(instruments != "" ? instruments : Path.Combine(Application.DataFolder, "instruments.json"));
                Console.WriteLine("instruments {0} (left), {1} (right)", _instruments.Left.Address, _instruments.Right.Address);
            }

            Host.CallApplicationOnCreate(_application);
            _application.StartActivity(new Intent(_application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask));

            while (true)
            {
                Settle();
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                {
                    return 0;
                }

                try
                {
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                }
            }
        }

        private static Dictionary<string, string> Options(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                options[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
            }

            return options;
        }

        private static void Run(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case null:
                    return;
                case "screen":
                    Screen();
                    return;
                case "tap":
                case "check":
                    var target = line.Substring(words[0].Length).Trim();
                    var at = target.EndsWith('%') && target.LastIndexOf(' ') > 0 ? target.Substring(target.LastIndexOf(' ') + 1) : null;
                    target = at == null ? target : target.Substring(0, target.LastIndexOf(' '));
                    Host.RunOnMainSync(() => Tap(words[0] == "check" ? Switch(Find(target)) : Find(target), at));
                    return;
                case "drag":
                    // A finger put down at one place of the view, moved to the other, lifted.
                    var places = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Host.RunOnMainSync(() => Tap(Find(string.Join(' ', places[1..^2])), places[^2], places[^1]));
                    return;
                case "hold":
                    // A finger held on the view: the first view from it up that takes a long press.
                    Host.RunOnMainSync(() =>
                    {
                        for (var v = Find(line.Substring(words[0].Length).Trim()); v != null && !v.PerformLongClick(); v = v.Parent as View)
                        {
                        }
                    });
                    return;
                case "type":
                    Host.RunOnMainSync(() => ((TextView)Find(words[1])).Text = words.Length > 2 ? words[2] : "");
                    return;
                case "back":
                    Host.SendKeyDownUpSync(Keycode.Back);
                    return;
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    return;
                case "push":
                    Push(line.Substring(4).Trim());
                    return;
                case "device":
                    Device(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    return;
                case "allow":
                case "deny":
                    // The user's answer at the system's permission prompt.
                    Host.AnswerPermissionRequest(words[0] == "allow");
                    return;
                case "location":
                    Location(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                    return;
                default:
                    Console.WriteLine("screen | tap ID (or text) [in ID] [X% | X%,Y%] | drag ID FROM TO (X% or X%,Y% each) | hold ID (or text) | type ID TEXT | check ID (or text) [in ID] | back | wait MS | push JSON | allow | deny | location LAT LON | device [fit | left|right [program|battery|receiver|signal N | charger in|out | away | near]] | quit");
                    return;
            }
        }

        /// <summary>
        /// What the wearer does on an instrument: steps its program button to program N (1 is the
        /// first), the battery running down to level N (1-10), the instrument put in its charger or
        /// taken out, receiver N put on it (0: taken off), its signal at the phone N dBm (the
        /// finder's input), taken out of range and back; alone, each one's state; with a side alone,
        /// what that one's programs hold. "fit": the clinic fits the pair anew.
        /// </summary>
        private static void Device(string[] words)
        {
            if (_instruments == null)
            {
                throw new InvalidOperationException("start with --instruments");
            }

            if (words.Length == 1)
            {
                // What the wearer hears and sees on each instrument.
                foreach (var side in new[] { _instruments.Left, _instruments.Right })
                {
                    Console.WriteLine("{0}: program {1}, microphone {2}, stream {3}, battery {4}", side.IsLeft ? "left" : "right", side.Program,
                        side.MicrophoneAttenuation == 0 ? "muted" : side.MicrophoneAttenuation.ToString(),
                        side.StreamAttenuation == 0 ? "muted" : side.StreamAttenuation.ToString(), side.BatteryLevel);
                }

                return;
            }

            if (words[1] == "fit")
            {
                _instruments.Fit();
                return;
            }

            var instrument = words[1] == "left" ? _instruments.Left : words[1] == "right" ? _instruments.Right : throw new ArgumentException("left or right");
            if (words.Length == 2)
            {
                // What each program of the instrument holds: name, standard features, gain data.
                for (var program = 1; program <= 4; program++)
                {
                    Console.WriteLine("{0} \"{1}\": features {2}, gain {3}", program, instrument.ProgramName(program),
                        string.Join(' ', instrument.StandardFeatures(program)), string.Join(' ', instrument.GainData(program)));
                }

                return;
            }

            if (words[2] == "program")
            {
                instrument.SelectProgram(int.Parse(words[3]));
            }
            else if (words[2] == "battery")
            {
                instrument.SetBatteryLevel(int.Parse(words[3]));
            }
            else if (words[2] == "charger")
            {
                instrument.SetInCharger(words[3] == "in");
            }
            else if (words[2] == "receiver")
            {
                instrument.SetReceiver(int.Parse(words[3]));
            }
            else if (words[2] == "signal")
            {
                instrument.Rssi = int.Parse(words[3]);
            }
            else if (words[2] == "away" || words[2] == "near")
            {
                instrument.InRange = words[2] == "near";
            }
            else
            {
                throw new ArgumentException("program, battery, charger, receiver, signal, away or near");
            }
        }

        /// <summary>
        /// Waits until the main thread has had nothing to do for a moment (at most ten seconds).
        /// </summary>
        private static void Settle()
        {
            for (int quiet = 0, turns = 0; quiet < 3 && turns < 100; turns++)
            {
                Host.WaitForIdleSync();
                Thread.Sleep(100);
                quiet = Android.OS.Looper.MainLooper.Queue.IsIdle ? quiet + 1 : 0;
            }
        }

        /// <summary>
        /// The shown view with that id name, else with that text, else of that type: in the newest
        /// dialog that holds one, else in the top activity; "NAME in OUTER" looks inside the view
        /// OUTER names (one of several with the same text); "NAME[N]" is the Nth of them (1 the first).
        /// </summary>
        private static View Find(string name)
        {
            var inside = name.LastIndexOf(" in ", StringComparison.Ordinal);
            var roots = inside > 0 ? new[] { Find(name.Substring(inside + 4)) }
                : Host.Dialogs.Reverse().Select(d => d.Window.DecorView).Concat(new[] { Host.TopActivity?.Window.DecorView }).Where(v => v != null);
            name = inside > 0 ? name.Substring(0, inside) : name;
            var nth = Regex.Match(name, @"^(.+)\[(\d+)\]$");
            var skip = nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0;
            name = nth.Success ? nth.Groups[1].Value : name;
            return roots.Select(root => Find(root, v => v.Id > 0 && Name(v.Id) == name, skip) ?? Find(root, v => (v as TextView)?.Text == name, skip)
                    ?? Find(root, v => v.GetType().Name == name, skip)).FirstOrDefault(v => v != null)
                ?? throw new ArgumentException("no view " + name + " on the screen");
        }

        private static View Find(View view, Func<View, bool> match, int skip = 0) => All(view, match).Skip(skip).FirstOrDefault();

        /// <summary>
        /// The shown views that match, in the order of the tree (not those inside one that matches).
        /// </summary>
        private static IEnumerable<View> All(View view, Func<View, bool> match)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return Enumerable.Empty<View>();
            }

            if (match(view))
            {
                return new[] { view };
            }

            var group = view as ViewGroup;
            return Enumerable.Range(0, group?.ChildCount ?? 0).SelectMany(i => All(group.GetChildAt(i), match));
        }

        /// <summary>
        /// The switch to check: the view itself, else the one beside it (the first in the nearest
        /// view around it that holds one), as in a settings row of a label and its switch.
        /// </summary>
        private static View Switch(View view)
        {
            for (var around = view; around != null; around = around.Parent as View)
            {
                var found = Find(around, v => v is CompoundButton);
                if (found != null)
                {
                    return found;
                }
            }

            return view;
        }

        /// <summary>
        /// A finger down and up on the view (at its left edge, or at a place of it, as on a slider;
        /// with "to", moved to that place in ten steps before it is lifted): the first view from it
        /// up to the window that takes the touch gets it; an item of a list is clicked by its list.
        /// </summary>
        private static void Tap(View view, string at, string to = null)
        {
            var now = Environment.TickCount64;
            var (x, y) = Place(view, at);
            var (toX, toY) = Place(view, to ?? at);
            for (var v = view; v != null; x += v.Left, y += v.Top, toX += v.Left, toY += v.Top, v = v.Parent as View)
            {
                if (v.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, x, y, 0)))
                {
                    for (var i = 1; to != null && i <= 10; i++)
                    {
                        v.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Move, x + (toX - x) * i / 10, y + (toY - y) * i / 10, 0));
                    }

                    v.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, toX, toY, 0));
                    return;
                }

                if (v.Parent is AdapterView list)
                {
                    list.PerformItemClick(v, list.IndexOfChild(v), 0);
                    return;
                }
            }
        }

        /// <summary>
        /// A place of the view: "X%,Y%" that far across and down it; "N%" that fraction of its
        /// length, across it, or down it when it stands taller than wide; none its left edge.
        /// </summary>
        private static (float X, float Y) Place(View view, string at)
        {
            var part = (at ?? "0%").Split(',').Select(p => float.Parse(p.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture) / 100).ToList();
            return part.Count == 2 ? (part[0] * view.Width, part[1] * view.Height)
                : at != null && view.Height > view.Width ? (view.Width / 2f, part[0] * view.Height) : (part[0] * view.Width, view.Height / 2f);
        }

        private static void Screen()
        {
            Host.RunOnMainSync(() =>
            {
                var activity = Host.TopActivity;
                Console.WriteLine("activity {0}", activity?.GetType().Name ?? "none");
                if (activity is Android.Support.V4.App.FragmentActivity fragments)
                {
                    Fragments(fragments.SupportFragmentManager, "  ");
                }

                foreach (var fragment in activity?.FragmentManager.Fragments ?? new List<Fragment>())
                {
                    // A map's camera: where it is centred.
                    var map = (fragment as Android.Gms.Maps.MapFragment)?.Map.CameraPosition.Target;
                    Console.WriteLine("  fragment {0}{1}{2}", fragment.GetType().Name, fragment.Id == 0 ? "" : " in " + Name(fragment.Id),
                        map == null ? "" : FormattableString.Invariant($", centred on {map.Latitude} {map.Longitude}"));
                }

                if (activity != null)
                {
                    Tree(activity.Window.DecorView, "  ");
                }

                foreach (var dialog in Host.Dialogs)
                {
                    Console.WriteLine("dialog {0}", dialog.GetType().Name);
                    Tree(dialog.Window.DecorView, "  ");
                }

                if (Host.PermissionRequest != null)
                {
                    Console.WriteLine("permission request {0} (allow | deny)", string.Join(", ", Host.PermissionRequest));
                }
            });
        }

        private static void Fragments(Android.Support.V4.App.FragmentManager manager, string indent)
        {
            foreach (var fragment in manager.Fragments.Where(f => !f.IsHidden))
            {
                Console.WriteLine("{0}fragment {1}{2}", indent, fragment.GetType().Name, fragment.Id == 0 ? "" : " in " + Name(fragment.Id));
                Fragments(fragment.ChildFragmentManager, indent + "  ");
            }
        }

        /// <summary>
        /// One line a view: type, id name, text (a web view's page text, trimmed), checked, a pager's
        /// page, a progress bar's progress, a dot gauge's filled dots, disabled, hidden; a gone view's
        /// children are left out.
        /// </summary>
        private static void Tree(View view, string indent)
        {
            var line = indent + view.GetType().Name;
            if (view.Id != View.NoId && view.Id != 0)
            {
                line += " #" + Name(view.Id);
            }

            if (view is TextView text && !string.IsNullOrEmpty(text.Text))
            {
                line += " \"" + text.Text.Replace("\n", "\\n") + "\"";
            }

            if (view is Android.Webkit.WebView web && web.Data != null)
            {
                // The page's text without its markup, styles and scripts, its spaces collapsed.
                var page = Regex.Replace(web.Data, "<(style|script)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                page = Regex.Replace(System.Net.WebUtility.HtmlDecode(page), "\\s+", " ").Trim();
                line += " \"" + (page.Length > 300 ? page.Substring(0, 300) + "..." : page) + "\"";
            }

            if (view is ProgressBar progress)
            {
                line += " " + progress.Progress + " of " + progress.Max;
            }

            if (view is CompoundButton button)
            {
                line += button.Checked ? " checked" : " unchecked";
            }

            if (view is Android.Support.V4.View.ViewPager pager && pager.Adapter != null)
            {
                // The page it shows (a program's card, a tab).
                line += " page " + (pager.CurrentItem + 1) + " of " + pager.Adapter.Count;
            }

            if (view.GetType().GetProperty("FilledCount")?.GetValue(view) is int filled && view.GetType().GetProperty("ItemCount")?.GetValue(view) is int dots)
            {
                // A drawn gauge of dots (a battery's charge): how many are filled.
                line += " " + filled + " of " + dots + " filled";
            }

            line += view.Enabled ? "" : " disabled";
            line += view.Visibility == ViewStates.Visible ? "" : " " + view.Visibility.ToString().ToLowerInvariant();
            Console.WriteLine(line);
            if (view is ViewGroup group && view.Visibility != ViewStates.Gone)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    Tree(group.GetChildAt(i), indent + "  ");
                }
            }
        }

        private static string Name(int id)
        {
            try
            {
                return _application.Resources.GetResourceEntryName(id);
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                var platform = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => f.GetValue(null) is int value && value == id);
                return platform != null ? "android:" + platform.Name.ToLowerInvariant() : id.ToString();
            }
        }

        /// <summary>
        /// A Firebase message, as the phone hands it to the app's messaging service: the service
        /// that answers MESSAGING_EVENT is made once and started with the message's data.
        /// </summary>
        private static void Push(string json)
        {
            var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            var intent = new Intent(Firebase.Messaging.FirebaseMessagingService.MessagingEvent);
            foreach (var pair in data)
            {
                intent.PutExtra(pair.Key, pair.Value);
            }

            Host.RunOnMainSync(() =>
            {
                if (_messaging == null)
                {
                    var type = _application.GetType().Assembly.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>()
                        .Any(f => f.Actions.Contains(Firebase.Messaging.FirebaseMessagingService.MessagingEvent)));
                    _messaging = (Service)Activator.CreateInstance(type);
                    _messaging.OnCreate();
                }

                _messaging.OnStartCommand(intent, 0, 1);
            });
        }

        /// <summary>
        /// A position fix, reported by each location stand-in the app listens to and by the
        /// my-location layer of each map the app shows.
        /// </summary>
        private static void Location(double latitude, double longitude)
        {
            Xamarin.Essentials.Geolocation.SetFix(new Xamarin.Essentials.Location { Latitude = latitude, Longitude = longitude, Timestamp = DateTimeOffset.Now });
            (Plugin.Geolocator.CrossGeolocator.Current as Plugin.Geolocator.GeolocatorImplementation)?.SetPosition(
                new Plugin.Geolocator.Abstractions.Position { Latitude = latitude, Longitude = longitude, Timestamp = DateTimeOffset.Now });
            if (Plugin.Geofence.CrossGeofence.IsInitialized)
            {
                ((Plugin.Geofence.GeofenceImplementation)Plugin.Geofence.CrossGeofence.Current).SetLocation(new Plugin.Geofence.Abstractions.GeofenceLocation { Latitude = latitude, Longitude = longitude });
            }

            var fix = new Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude };
            Host.RunOnMainSync(() =>
            {
                foreach (var map in Host.Activities.SelectMany(a => a.FragmentManager.Fragments).OfType<Android.Gms.Maps.MapFragment>())
                {
                    map.Map.PerformMyLocationChange(fix);
                }
            });
        }
    }
}
