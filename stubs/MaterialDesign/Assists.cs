// Stand-in for Material Design In XAML Toolkit's HintAssist and ShadowAssist, which the program
// only sets from Controls/ucbanthuoc.xaml (HintAssist.IsFloating, ShadowAssist.Darken). Plain
// attached properties that hold the value; with no Material Design theme loaded, nothing reads them.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        // Whether a hint floats above the text once there is text.
        public static readonly DependencyProperty IsFloatingProperty = DependencyProperty.RegisterAttached(
            "IsFloating", typeof(bool), typeof(HintAssist), new FrameworkPropertyMetadata(false));

        public static bool GetIsFloating(DependencyObject element)
        {
            return (bool)element.GetValue(IsFloatingProperty);
        }

        public static void SetIsFloating(DependencyObject element, bool value)
        {
            element.SetValue(IsFloatingProperty, value);
        }
    }

    public static class ShadowAssist
    {
        // Whether the control's shadow is drawn darker.
        public static readonly DependencyProperty DarkenProperty = DependencyProperty.RegisterAttached(
            "Darken", typeof(bool), typeof(ShadowAssist), new FrameworkPropertyMetadata(false));

        public static bool GetDarken(DependencyObject element)
        {
            return (bool)element.GetValue(DarkenProperty);
        }

        public static void SetDarken(DependencyObject element, bool value)
        {
            element.SetValue(DarkenProperty, value);
        }
    }
}
