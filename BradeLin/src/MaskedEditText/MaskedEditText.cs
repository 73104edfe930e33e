using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Text;
using Android.Widget;

namespace MaskedEditText
{
    /// <summary>
    /// EditText that shows its input inside a mask. Every representation character of the mask is a
    /// slot for one typed character; free slots show maskFill, all other mask characters are shown
    /// as they are. Example: mask "+7 ###", fill "_", representation "#", typing "12" shows "+7 12_".
    /// Without a mask the control is a plain EditText.
    /// </summary>
    public class MaskedEditText : EditText
    {
        private readonly string _mask;
        private readonly char _maskFill;
        private readonly int[] _slots;
        private string _rawText = string.Empty;
        private bool _updating;

        public MaskedEditText(Context context, string mask, string maskFill, string representation)
            : base(context)
        {
            _mask = string.IsNullOrEmpty(mask) ? null : mask;
            _maskFill = string.IsNullOrEmpty(maskFill) ? ' ' : maskFill[0];
            var rep = string.IsNullOrEmpty(representation) ? '#' : representation[0];

            var slots = new List<int>();
            for (var i = 0; _mask != null && i < _mask.Length; i++)
            {
                if (_mask[i] == rep)
                    slots.Add(i);
            }
            _slots = slots.ToArray();

            if (_mask != null)
                TextChanged += OnMaskedTextChanged;
        }

        /// <summary>
        /// The typed characters only, without the mask; the whole text when there is no mask.
        /// </summary>
        public string RawText
        {
            get { return _mask == null ? Text : _rawText; }
        }

        /// <summary>
        /// True when every slot of the mask holds a character; without a mask, when there is text.
        /// </summary>
        public bool Filled
        {
            get { return _mask == null ? !string.IsNullOrEmpty(Text) : _rawText.Length == _slots.Length; }
        }

        private void OnMaskedTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating)
                return;

            var text = Text ?? string.Empty;
            var start = e.Start;
            var inserted = e.AfterCount > 0 && start + e.AfterCount <= text.Length ? text.Substring(start, e.AfterCount) : string.Empty;
            var raw = new StringBuilder(_rawText);
            int cursorSlot;

            if (start == 0 && e.AfterCount == text.Length)
            {
                // The whole text was replaced (e.g. Text set by code): read it against the mask.
                raw.Clear();
                raw.Append(Parse(inserted));
                cursorSlot = raw.Length;
            }
            else
            {
                var removed = SlotRange(start, start + e.BeforeCount);
                var from = removed.Start;
                var count = removed.End - removed.Start;
                // Deleting only mask characters deletes the typed character in front of them.
                if (e.BeforeCount > 0 && count == 0 && inserted.Length == 0 && from > 0)
                {
                    from--;
                    count = 1;
                }
                if (from < raw.Length)
                    raw.Remove(from, System.Math.Min(count, raw.Length - from));
                from = System.Math.Min(from, raw.Length);
                raw.Insert(from, inserted);
                cursorSlot = from + inserted.Length;
            }

            if (raw.Length > _slots.Length)
                raw.Length = _slots.Length;
            _rawText = raw.ToString();

            _updating = true;
            try
            {
                var shown = Displayed(_rawText);
                Text = shown;
                SetSelection(System.Math.Min(cursorSlot < _slots.Length ? _slots[cursorSlot] : shown.Length, shown.Length));
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Slots whose mask positions lie in [start, end): Start is the first, End the one after
        /// the last.
        /// </summary>
        private Range SlotRange(int start, int end)
        {
            var range = new Range();
            var i = 0;
            while (i < _slots.Length && _slots[i] < start)
                i++;
            range.Start = i;
            while (i < _slots.Length && _slots[i] < end)
                i++;
            range.End = i;
            return range;
        }

        /// <summary>
        /// Takes the slot characters out of a text: mask characters that stand in their place are
        /// skipped, so "+7 12" and "12" both give "12" for the mask "+7 ###".
        /// </summary>
        private string Parse(string text)
        {
            var raw = new StringBuilder();
            var m = 0;
            foreach (var c in text)
            {
                var isSlot = System.Array.IndexOf(_slots, m) >= 0;
                if (m < _mask.Length && !isSlot && _mask[m] == c)
                {
                    m++;
                    continue;
                }
                // Free slots are shown at the end only, so the first fill ends the input.
                if (c == _maskFill || raw.Length >= _slots.Length)
                    break;
                raw.Append(c);
                m = _slots[raw.Length - 1] + 1;
            }
            return raw.ToString();
        }

        private string Displayed(string raw)
        {
            var shown = _mask.ToCharArray();
            for (var i = 0; i < _slots.Length; i++)
                shown[_slots[i]] = i < raw.Length ? raw[i] : _maskFill;
            return new string(shown);
        }
    }
}
