// Stand-in for the Xceed WPF toolkit controls that the program uses, which no package registry
// serves in a form that builds here: ButtonSpinner, and the numeric up-downs IntegerUpDown and
// DoubleUpDown with Value, ValueChanged and IsReadOnly. Their looks are in Themes/Generic.xaml.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease,
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(RoutedEvent routedEvent, SpinDirection direction) : base(routedEvent)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }

    /// <summary>
    /// Shows its content beside an up and a down button; each press raises Spin.
    /// </summary>
    public class ButtonSpinner : ContentControl
    {
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent("Spin", RoutingStrategy.Bubble,
            typeof(EventHandler<SpinEventArgs>), typeof(ButtonSpinner));

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public event EventHandler<SpinEventArgs> Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_IncreaseButton") is ButtonBase increase)
            {
                increase.Click += (sender, e) => RaiseEvent(new SpinEventArgs(SpinEvent, SpinDirection.Increase));
            }
            if (GetTemplateChild("PART_DecreaseButton") is ButtonBase decrease)
            {
                decrease.Click += (sender, e) => RaiseEvent(new SpinEventArgs(SpinEvent, SpinDirection.Decrease));
            }
        }
    }

    /// <summary>
    /// A number typed in a box or stepped by the spinner; an empty box is a null Value.
    /// </summary>
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UpDownBase<T>),
            new PropertyMetadata(false, (d, e) => ((UpDownBase<T>)d).ShowValue()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private TextBox _text;
        private ButtonSpinner _spinner;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _text = GetTemplateChild("PART_TextBox") as TextBox;
            _spinner = GetTemplateChild("PART_Spinner") as ButtonSpinner;
            if (_text != null)
            {
                _text.LostFocus += (sender, e) => TakeText();
                _text.KeyDown += (sender, e) =>
                {
                    if (e.Key == Key.Enter)
                    {
                        TakeText();
                    }
                };
            }
            if (_spinner != null)
            {
                // Only the two spinner buttons step the value here; Xceed's up-downs also step on
                // the Up and Down arrow keys and the mouse wheel.
                _spinner.Spin += (sender, e) =>
                {
                    if (!IsReadOnly)
                    {
                        // Each step adds exactly 1, and an empty value steps from 0, with no
                        // Minimum, Maximum or Increment, unlike Xceed, whose up-downs step by
                        // Increment and keep the value between Minimum and Maximum.
                        Value = Step(Value ?? default(T), e.Direction == SpinDirection.Increase ? 1 : -1);
                    }
                };
            }
            ShowValue();
        }

        protected abstract T Step(T value, int steps);

        protected abstract bool TryParse(string text, out T value);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UpDownBase<T>)d;
            control.ShowValue();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void TakeText()
        {
            if (IsReadOnly || _text == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(_text.Text))
            {
                Value = null;
            }
            else if (TryParse(_text.Text, out T value))
            {
                Value = value;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            if (_text != null)
            {
                _text.Text = Value.HasValue ? Convert.ToString(Value.Value, CultureInfo.CurrentCulture) : "";
                _text.IsReadOnly = IsReadOnly;
            }
            if (_spinner != null)
            {
                _spinner.IsEnabled = !IsReadOnly;
            }
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        protected override int Step(int value, int steps) => value + steps;

        protected override bool TryParse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        protected override double Step(double value, int steps) => value + steps;

        protected override bool TryParse(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
    }
}
