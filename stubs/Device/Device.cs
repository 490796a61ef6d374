// The stand-in device: Android's launcher, touch screen and system buttons for the app on the
// Android stand-in. It shows the current page as text and takes the commands of shared/DEVICE.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Stubs.Device
{
    public class Device
    {
        readonly Type _launcher;
        int _alertsShown, _externalShown;

        /// <summary>Installs the app; the calling thread becomes the device's UI thread.</summary>
        public Device(Assembly app)
        {
            AndroidSystem.PowerOn();
            AndroidSystem.App = app;
            _launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Looper.MainLooper.Prepare();
        }

        static AndroidSystem System => AndroidSystem.Current;

        FormsApplicationActivity Activity => System.Activity as FormsApplicationActivity;

        public string Start() => Do("open");

        /// <summary>Runs one command, lets the UI loop settle and returns the screen.</summary>
        public string Do(string command)
        {
            var verb = command.Split(' ')[0];
            var rest = command.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "open": System.Launch(_launcher); break;
                case "back": if (System.InForeground) System.Activity.OnBackPressed(); break;
                case "alarm": System.AlarmManager.FireNext(); break;
                case "boot": AndroidSystem.Boot(); break;
                case "notification": System.NotificationManager.TapFirst(); break;
                case "tap": Tap(rest); break;
                case "pick": Pick(rest); break;
                case "type": Type(rest); break;
                default: return "unknown command: " + command + Environment.NewLine;
            }
            Looper.MainLooper.RunUntilIdle(TimeSpan.FromSeconds(10));
            return Screen();
        }

        /// <summary>The page the user sees: the top modal page, the current page of a navigation
        /// page, the master of a master-detail page while presented, else its detail.</summary>
        public Page ShownPage
        {
            get
            {
                var page = System.InForeground ? Activity?.CurrentPage : null;
                while (true)
                {
                    if (page is NavigationPage navigation)
                        page = navigation.CurrentPage;
                    else if (page is MasterDetailPage masterDetail)
                        page = masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail;
                    else
                        return page;
                }
            }
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            var page = ShownPage;
            if (page == null)
                screen.AppendLine("== home screen ==");
            else
            {
                screen.AppendLine("== " + page.Title + " ==");
                foreach (var line in Lines(page))
                    screen.AppendLine(line);
            }
            var alerts = Activity?.Alerts ?? new List<string>();
            foreach (var alert in alerts.Skip(_alertsShown))
                screen.AppendLine("alert: " + alert);
            _alertsShown = alerts.Count;
            foreach (var intent in System.ExternalIntents.Skip(_externalShown))
            {
                if (intent.Action == Intent.ActionChooser)
                    screen.AppendLine("share: " + intent.Extras.Get(Intent.ExtraTitle) + " " + ((Intent)intent.Extras.Get(Intent.ExtraIntent)).Extras.Get(Intent.ExtraStream));
                else
                    screen.AppendLine("opened: " + intent.Data);
            }
            _externalShown = System.ExternalIntents.Count;
            foreach (var notification in System.NotificationManager.Active.Values)
                screen.AppendLine("notification: " + notification.Title + ": " + notification.Text);
            foreach (var alarm in System.AlarmManager.Alarms)
                screen.AppendLine("alarm: " + DateTimeOffset.FromUnixTimeMilliseconds(alarm.TriggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm") + " " + alarm.Operation.Intent.Extras?.GetString("title"));
            return screen.ToString();
        }

        /// <summary>A line an element, a list row on one line.</summary>
        IEnumerable<string> Lines(Element root)
        {
            foreach (var element in Visible(root, false))
            {
                if (element is Cell cell)
                    yield return "- " + string.Join(" | ", Visible(cell, true).Select(Text).Where(t => t != null));
                else if (Text(element) != null)
                    yield return Text(element);
            }
        }

        static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Button button: return "[" + button.Text + "]";
                // Shows the typed text even for an IsPassword entry, which a real Android screen
                // masks.
                case Entry entry: return "[" + entry.Placeholder + ": " + entry.Text + "]";
                case Picker picker: return picker.Title + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "");
                case Image image when image.Source is FileImageSource file: return "<" + file.File + ">";
                default: return null;
            }
        }

        /// <summary>The visible elements in screen order; list rows stand as their cells unless
        /// intoCells.</summary>
        static IEnumerable<Element> Visible(Element element, bool intoCells)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            if (element is Cell && !intoCells)
                yield break;
            var children = element is ListView list
                ? ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Element>()
                : element is ViewCell viewCell ? new Element[] { viewCell.View } : ((IElementController)element).LogicalChildren;
            foreach (var child in children.ToList())
            {
                if (child is Cell && child.Parent == null)
                    child.Parent = element;
                foreach (var shown in Visible(child, intoCells))
                    yield return shown;
            }
        }

        IEnumerable<Element> All => ShownPage == null ? Enumerable.Empty<Element>() : Visible(ShownPage, true);

        /// <summary>Taps the element showing the text: a button, a list row, or what has a tap
        /// gesture itself or in a container.</summary>
        void Tap(string text)
        {
            var target = All.FirstOrDefault(e => Text(e)?.Trim('[', ']', '<', '>') == text) ?? All.FirstOrDefault(e => Text(e)?.Contains(text) == true);
            for (var element = target; element != null && !(element is Page); element = element.Parent)
            {
                if (element is Button button)
                {
                    // Only Clicked and the command run here; a real touch on Android also raises
                    // Pressed and Released.
                    if (button.IsEnabled)
                        button.SendClicked();
                    return;
                }
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    // Fires every tap recognizer once, whatever its NumberOfTapsRequired; on a
                    // real screen a single touch fires only those needing one tap.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return;
                }
                if (element is Cell cell && cell.Parent is ListView list)
                {
                    if (cell.IsEnabled)
                        list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                    return;
                }
            }
        }

        void Pick(string rest)
        {
            var picker = All.OfType<Picker>().FirstOrDefault(p => p.IsEnabled && rest.StartsWith(p.Title + " "));
            if (picker != null)
                picker.SelectedIndex = picker.Items.IndexOf(rest.Substring(picker.Title.Length + 1));
        }

        void Type(string rest)
        {
            var entry = All.OfType<Entry>().FirstOrDefault(e => e.IsEnabled && (rest + " ").StartsWith(e.Placeholder + " "));
            if (entry != null)
                entry.Text = rest.Length > entry.Placeholder.Length ? rest.Substring(entry.Placeholder.Length + 1) : "";
        }
    }
}
