// Stand-in for the Syncfusion SfTextInputLayout control: its hint over its content, and its error
// text below while HasError is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.TextInputLayout
{
    public class SfTextInputLayout : ContentControl
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.Register(nameof(Hint), typeof(string), typeof(SfTextInputLayout));

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout));

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(SfTextInputLayout));

        private static readonly ControlTemplate LayoutTemplate = BuildTemplate();

        public SfTextInputLayout()
        {
            Template = LayoutTemplate;
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        /// <summary>
        /// The hint here is a fixed gray line above the content. Syncfusion's control floats the
        /// hint inside a container drawn around the input, which this stub does not draw.
        /// </summary>
        private static ControlTemplate BuildTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));

            var hint = new FrameworkElementFactory(typeof(TextBlock));
            hint.SetBinding(TextBlock.TextProperty, new Binding(nameof(Hint)) { RelativeSource = RelativeSource.TemplatedParent });
            hint.SetValue(TextBlock.ForegroundProperty, Brushes.Gray);
            panel.AppendChild(hint);

            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var error = new FrameworkElementFactory(typeof(TextBlock));
            error.SetBinding(TextBlock.TextProperty, new Binding(nameof(ErrorText)) { RelativeSource = RelativeSource.TemplatedParent });
            error.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(HasError))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            error.SetValue(TextBlock.ForegroundProperty, Brushes.Red);
            panel.AppendChild(error);

            return new ControlTemplate(typeof(SfTextInputLayout)) { VisualTree = panel };
        }
    }
}
