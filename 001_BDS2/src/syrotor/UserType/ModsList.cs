/*
 * Builds the WPF controls for one mod row. It makes a white label showing "[Type]  name" and a
 * delete button whose three image brushes cover the normal, hover and pressed states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using syrotor.UserView;

namespace syrotor.UserType
{
    class ModsList
    {
        string modsName;
        Label ShowName;
        Label ShowType;
        string Type;
        ButtonEx Delete;
        public ModsList(string modsName, string Type)
        {
            this.Type = Type;
            this.modsName = modsName;
            ShowName = new Label();
            // Two spaces separate the bracketed type from the name; type lua and name a.lua give
            // "[lua]  a.lua".
            string prefix = "[" + Type + "]  ";
            ShowName.Width = 521;
            ShowName.Height = 25;
            ShowName.Content = prefix + modsName;
            ShowName.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            // The button's Tag holds the mod name, so a click handler can tell from the sender
            // which mod to delete.
            Delete = new ButtonEx
            {
                Width = 75,
                Height = 19,
                Content = "删除",
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                MousePressedBackground = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-3.png", UriKind.RelativeOrAbsolute))),
                MouseOverBackground = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-1.png", UriKind.RelativeOrAbsolute))),
                Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-0.png", UriKind.RelativeOrAbsolute))),
                Tag = modsName
            };
        }
        public string getModName => modsName;
        public Label getShowLabel => ShowName;
        /// <summary>
        /// The button can be replaced from outside, and the getter returns whatever was set last.
        /// </summary>
        public ButtonEx getButton { get => Delete; set => Delete = value; }

        public string getType => Type; 

        public Label getShowType => ShowType;
    }
}
