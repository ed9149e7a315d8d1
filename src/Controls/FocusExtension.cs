using System.Windows;

namespace medicine.Controls
{
    /// <summary>
    /// Bound to a view model's focus flag (IsItemFocused, IsSoLuongFocused, …). The view models
    /// flip the flag to ask for focus, so every change, to true or to false, focuses the element.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
            new PropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.Dispatcher.BeginInvoke(new System.Action(() => element.Focus()));
            }
        }
    }
}
