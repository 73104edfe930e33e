/*
 * Wraps Spinner so it fills its parent's width and takes its items from any list through an
 * ArrayAdapter that uses the platform's simple spinner layouts. SetList can replace the items
 * later. The optional selection handler is attached only while the view is in a window.
 */
using System;
using System.Collections;

using Android.Content;
using Android.Views;
using Android.Widget;


namespace BradeLin.UI
{
    public class UIComboBox : Spinner
    {
        private bool _attached;

        private readonly EventHandler<AdapterView.ItemSelectedEventArgs> _eventHandler;

        public UIComboBox(Context context, IList objects, int position,
                          int promptId = Resource.String.choose_from_list,
                          EventHandler<AdapterView.ItemSelectedEventArgs> eventHandler = null)
          : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            // Calls the base directly; the override below only forwards to it.
            base.SetPromptId(promptId);
            Focusable = true;

            SetList(objects, position);
            _eventHandler = eventHandler;
        }

        /// <summary>
        /// Each call replaces the adapter with a new one over objects. A position below zero sets
        /// no selection.
        /// </summary>
        public void SetList(IList objects, int position = -1)
        {
            var adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, objects);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            Adapter = adapter;

            if (position >= 0)
                SetSelection(position);

            // Both null and empty lists make this false, so the spinner stays disabled until it
            // has items.
            Enabled = objects?.Count > 0;
        }

        /// <summary>
        /// Re-declares the default prompt so callers can leave it out.
        /// </summary>
        public override void SetPromptId(int promptId = Resource.String.choose_from_list)
        {
            base.SetPromptId(promptId);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                // The handler comes from the constructor; when it is null, nothing is subscribed.
                if (_eventHandler != null)
                    ItemSelected += _eventHandler;
            }
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (_eventHandler != null)
                ItemSelected -= _eventHandler;
            _attached = false;
        }
    }
}
