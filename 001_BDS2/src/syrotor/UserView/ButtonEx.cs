using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace syrotor.UserView
{
    /// <summary>
    /// Button drawn as its Background alone; while the mouse is over it and while it is pressed it
    /// shows MouseOverBackground and MousePressedBackground instead, where those are set.
    /// </summary>
    public class ButtonEx : Button
    {
        public static readonly DependencyProperty MousePressedBackgroundProperty =
            DependencyProperty.Register("MousePressedBackground", typeof(Brush), typeof(ButtonEx));

        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(ButtonEx));

        private static ControlTemplate Look = NewLook();

        private Border border;

        public ButtonEx()
        {
            Template = Look;
        }

        //只有一个显示 Background 的边框和居中的内容
        private static ControlTemplate NewLook()
        {
            FrameworkElementFactory look = new FrameworkElementFactory(typeof(Border), "border");
            look.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            look.AppendChild(content);
            return new ControlTemplate(typeof(ButtonEx)) { VisualTree = look };
        }

        public Brush MousePressedBackground
        {
            get { return (Brush)GetValue(MousePressedBackgroundProperty); }
            set { SetValue(MousePressedBackgroundProperty, value); }
        }

        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            border = GetTemplateChild("border") as Border;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ShowLook();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ShowLook();
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            ShowLook();
        }

        //按下、悬停时显示对应背景，否则回到 Background
        private void ShowLook()
        {
            if (border == null) return;
            Brush look = IsPressed ? MousePressedBackground : IsMouseOver ? MouseOverBackground : null;
            if (look == null)
                border.ClearValue(Border.BackgroundProperty);
            else
                border.Background = look;
        }
    }
}
