// Stand-in for android.widget.TextView and EditText: a view holding text. Changing the text calls
// its text watchers (before, on, after) as Android does; compound drawables are resolved from the
// app's drawable resource ids, sized 18dp at the phone's density.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        readonly Drawable[] compound = new Drawable[4];
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set
            {
                var old = text;
                var now = value ?? "";
                var before = new Java.Lang.String(old);
                foreach (var w in watchers.ToArray())
                    w.BeforeTextChanged(before, 0, old.Length, now.Length);
                text = now;
                var after = new Java.Lang.String(now);
                foreach (var w in watchers.ToArray())
                    w.OnTextChanged(after, 0, old.Length, now.Length);
                foreach (var w in watchers.ToArray())
                    w.AfterTextChanged(new Editable(now));
            }
        }

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>Left, top, right, bottom drawables (start and end are left and right, left-to-right).</summary>
        public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            compound[0] = Resolve(start);
            compound[1] = Resolve(top);
            compound[2] = Resolve(end);
            compound[3] = Resolve(bottom);
        }

        static Drawable Resolve(int id)
        {
            if (id == 0)
                return null;
            // This stub gives every drawable a fixed 18dp square, whereas Android sizes each one
            // to its intrinsic width and height.
            var size = (int)(18 * Phone.Density);
            var drawable = new ResourceDrawable(id);
            drawable.SetBounds(0, 0, size, size);
            return drawable;
        }

        sealed class Editable : Java.Lang.Object, IEditable
        {
            readonly string value;

            public Editable(string value) => this.value = value;

            public int Length() => value.Length;
            public char CharAt(int index) => value[index];
            public override string ToString() => value;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }
    }
}

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }
}
