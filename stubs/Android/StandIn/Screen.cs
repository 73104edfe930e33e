// Stands in for the Android framework (the device's screen and the user's finger, for the host program): own code.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Android.StandIn
{
    /// <summary>
    /// What a user sees (the top activity and the open popups and dialogs, their visible views numbered from 1)
    /// and what a user does to item n of the last description: tap, long tap, type, press the editor action key.
    /// </summary>
    public static class Screen
    {
        private static List<object> _items = new List<object>();

        /// <summary>A dialog button as an item.</summary>
        private sealed class DialogButton
        {
            public string Text;
            public Action Press;
        }

        public static IReadOnlyList<object> Describe(TextWriter w)
        {
            var items = new List<object>();
            AndroidHost.Invoke(() =>
            {
                var top = AndroidHost.Top;
                w.WriteLine("activity: " + (top == null ? "(none)" : top.GetType().Name + (top.IsFinishing ? " (finishing)" : "")));
                if (top?.ContentView != null) Walk(w, items, top.ContentView, 1);
                object[] popups;
                lock (AndroidHost.Popups) popups = AndroidHost.Popups.ToArray();
                foreach (var popup in popups)
                {
                    if (popup is PopupWindow window)
                    {
                        w.WriteLine("popup: " + window.GetType().Name);
                        if (window.ContentView != null) Walk(w, items, window.ContentView, 1);
                    }
                    else if (popup is AlertDialog dialog)
                    {
                        w.WriteLine("dialog: " + dialog.GetType().Name + (dialog.StandInTitle == null ? "" : " \"" + dialog.StandInTitle + "\""));
                        if (dialog.StandInMessage != null) w.WriteLine("  " + dialog.StandInMessage);
                        foreach (var (text, press) in dialog.StandInButtons)
                        {
                            items.Add(new DialogButton { Text = text, Press = press });
                            w.WriteLine("  [" + items.Count + "] button \"" + text + "\"");
                        }
                    }
                    else if (popup is Dialog other)
                    {
                        w.WriteLine("dialog: " + other.GetType().Name + (other.StandInTitle == null ? "" : " \"" + other.StandInTitle + "\""));
                    }
                }
            });
            _items = items;
            return items;
        }

        /// <summary>A tap: the touch goes to the view, or up to the first parent that takes it; a dialog button is pressed.</summary>
        public static void Tap(int n)
        {
            var item = Item(n);
            AndroidHost.Invoke(() =>
            {
                if (item is DialogButton button)
                {
                    button.Press();
                    return;
                }
                var target = (View)item;
                var root = target;
                while (root.StandInParent != null) root = root.StandInParent;
                // Touches on the activity's content pass through its DispatchTouchEvent; a popup is a window of its own.
                var activity = AndroidHost.Top;
                Func<MotionEvent, bool> dispatch = activity != null && activity.ContentView == root ? activity.DispatchTouchEvent : e => e.StandInDispatch();
                var down = new MotionEvent(MotionEventActions.Down, 0, 0) { StandInTarget = target };
                if (!dispatch(down) || down.StandInHandledBy == null) return;
                dispatch(new MotionEvent(MotionEventActions.Up, 0, 0) { StandInTarget = down.StandInHandledBy });
            });
        }

        /// <summary>A long press: the view's LongClick, or a list row's ItemLongClick, going up to the first that takes it.</summary>
        public static void LongTap(int n)
        {
            var item = Item(n) as View ?? throw new ArgumentException("item " + n + " is not a view");
            AndroidHost.Invoke(() =>
            {
                for (var view = item; view != null; view = view.StandInParent)
                {
                    if (view.StandInLongClick()) return;
                    if (view.StandInParent is AbsListView list && list.StandInRowLongClick(view)) return;
                }
            });
        }

        /// <summary>Typing: the text of an editable view (TextChanged follows), the choice of a spinner (by text or index), a seek bar's progress.</summary>
        public static void Type(int n, string text)
        {
            var item = Item(n) as View ?? throw new ArgumentException("item " + n + " is not a view");
            AndroidHost.Invoke(() =>
            {
                if (!item.Enabled) throw new InvalidOperationException("item " + n + " is disabled");
                switch (item)
                {
                    case Spinner spinner:
                        for (var i = 0; i < spinner.Count; i++)
                        {
                            if (spinner.StandInItemText(i) != text) continue;
                            spinner.SetSelection(i);
                            return;
                        }
                        if (int.TryParse(text, out var index) && index >= 0 && index < spinner.Count)
                        {
                            spinner.SetSelection(index);
                            return;
                        }
                        throw new ArgumentException("no choice \"" + text + "\" in item " + n);
                    case SeekBar seekBar:
                        seekBar.Progress = int.Parse(text);
                        return;
                    case TextView textView:
                        textView.StandInSetText(text);
                        return;
                    default:
                        throw new ArgumentException("item " + n + " takes no text");
                }
            });
        }

        /// <summary>The editor action key of the keyboard (Next or Done, as the view asks for) on item n.</summary>
        public static bool EditorAction(int n)
        {
            var textView = Item(n) as TextView ?? throw new ArgumentException("item " + n + " is not a text view");
            var handled = false;
            AndroidHost.Invoke(() =>
            {
                var action = textView.ImeOptions == ImeAction.Next ? ImeAction.Next : ImeAction.Done;
                handled = textView.StandInEditorAction(action);
            });
            return handled;
        }

        private static object Item(int n)
        {
            var items = _items;
            if (n < 1 || n > items.Count) throw new ArgumentOutOfRangeException(nameof(n), "no item " + n + " (describe the screen first)");
            return items[n - 1];
        }

        private static void Walk(TextWriter w, List<object> items, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var line = Line(view);
            if (line != null)
            {
                items.Add(view);
                w.WriteLine(new string(' ', depth * 2) + "[" + items.Count + "] " + line);
            }
            if (!(view is ViewGroup group)) return;
            var pager = view as ViewPager;
            foreach (var child in group.StandInChildren)
            {
                if (pager != null && pager.StandInIsPage(child) && !pager.StandInIsCurrentPage(child)) continue;
                Walk(w, items, child, line == null ? depth : depth + 1);
            }
        }

        /// <summary>What a picture shows, told by its drawable's name (e.g. phone_dark_hdpi).</summary>
        private static string ImageName(int id)
        {
            try
            {
                var file = Android.Content.Res.Resources.FindFile(id);
                return file == null ? "#" + id : Path.GetFileNameWithoutExtension(file);
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                return "#" + id;
            }
        }

        /// <summary>The line of a view a user can read or act on; null for a plain container.</summary>
        private static string Line(View view)
        {
            var text = view.StandInDescribe();
            var row = view.StandInRowPosition >= 0;
            // An empty label shows nothing to a user; an empty edit box is still a place to type.
            var acts = view.Clickable || row || view is EditText || view is Spinner || view is ProgressBar;
            if (!acts && string.IsNullOrEmpty(text)) return null;
            var line = view.GetType().Name;
            if (row) line += " row " + view.StandInRowPosition;
            if (!string.IsNullOrEmpty(text)) line += " \"" + text.Replace("\n", "\\n") + "\"";
            if (view is TextView textView && string.IsNullOrEmpty(text) && textView.StandInHint != null) line += " hint \"" + textView.StandInHint + "\"";
            if (view is ImageView image && image.StandInImageResource != 0) line += " image " + ImageName(image.StandInImageResource);
            if (view is CompoundButton button) line += button.Checked ? " [x]" : " [ ]";
            if (view is Spinner spinner)
            {
                var choices = new List<string>();
                for (var i = 0; i < spinner.Count; i++) choices.Add(spinner.StandInItemText(i));
                line += " {" + string.Join(" | ", choices) + "}";
            }
            if (!view.Enabled) line += " (disabled)";
            return line;
        }
    }
}
