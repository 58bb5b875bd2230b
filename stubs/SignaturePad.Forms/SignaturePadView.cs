// Stand-in for SignaturePad.Forms' SignaturePadView: a pad a finger signs on. It keeps the
// strokes drawn (each a list of points) and the texts it shows: the caption under the line and
// the label that clears it. The phone draws on it with AddStroke.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : View
    {
        static readonly IEnumerable<IEnumerable<Point>> NoStrokes = new IEnumerable<Point>[0];

        public static readonly BindableProperty StrokesProperty = BindableProperty.Create(
            nameof(Strokes), typeof(IEnumerable<IEnumerable<Point>>), typeof(SignaturePadView), NoStrokes,
            coerceValue: (bindable, value) => Copy((IEnumerable<IEnumerable<Point>>)value));

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
            nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(
            nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(
            nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign here");

        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(
            nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear");

        /// <summary>
        /// The strokes on the pad, oldest first. Setting it replaces the drawing with a copy of the
        /// given strokes; null clears the pad.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => (IEnumerable<IEnumerable<Point>>)GetValue(StrokesProperty);
            set => SetValue(StrokesProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        /// <summary>
        /// A finger draws one stroke through the given points. A disabled pad takes no touch, so
        /// nothing changes and false is returned; a stroke needs at least one point.
        /// </summary>
        public bool AddStroke(IEnumerable<Point> points)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                throw new ArgumentException("A stroke needs at least one point.", nameof(points));
            if (!IsEnabled)
                return false;
            Strokes = Strokes.Concat(new[] { stroke }).ToArray();
            return true;
        }

        static IEnumerable<IEnumerable<Point>> Copy(IEnumerable<IEnumerable<Point>> strokes)
        {
            if (strokes == null)
                return NoStrokes;
            return strokes.Where(s => s != null).Select(s => (IEnumerable<Point>)s.ToArray()).ToArray();
        }
    }
}
