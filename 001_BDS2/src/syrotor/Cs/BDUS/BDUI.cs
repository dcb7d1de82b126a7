/*
 * Builds one row of the daily schedule list as WPF controls and orders rows by time of day. The
 * constructor checks and stores hour, minute and a click handler shared by the rows. ID is set
 * afterwards, and then GetGrid builds a bordered grid with the index label, the padded time and a
 * delete button whose Tag carries ID. The comparison operators cast both rows to DateTime on one
 * fixed date, so sorting and equality look only at hour and minute, never at ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using syrotor.UserView;
using Application = System.Windows.Application;

namespace syrotor.Cs.BDUS
{
    /// <summary>
    /// Thrown by the BDUI constructor when the hour or minute is too large; the message text is the
    /// only detail it carries.
    /// </summary>
    [Serializable]
    public class BDUIException : Exception
    {
        public BDUIException() : base() { }
        public BDUIException(string message) : base(message) { }
    }

    /// <summary>
    /// One row in the list of daily scheduled times. Hour and minute are fixed at construction, and
    /// ID is the row's index, shown in the row and carried in its delete button's Tag.
    /// </summary>
    public class BDUI
    {
        private int n = 0;
        private Grid grid;
        private ButtonEx delete;
        private Label num;
        private Label time;
        private int h;
        private int m;
        private RoutedEventHandler click;

        /// <summary>
        /// Only upper bounds are checked here. A negative hour or minute is stored, and the
        /// DateTime conversion below then throws ArgumentOutOfRangeException when the row is
        /// compared or sorted.
        /// </summary>
        public BDUI(int h, int m, RoutedEventHandler click)
        {
            if (h >= 24)
            {
                throw new BDUIException("小时数不可大于等于24");
            }
            if (m >= 60)
            {
                throw new BDUIException("分钟数不可大于等于60");
            }
            this.h = h;
            this.m = m;
            this.click = click;
        }

        /// <summary>
        /// Every read builds a new set of controls and subscribes click to the new button. The
        /// label and the button's Tag take ID as it is at that moment, so set ID before reading.
        /// </summary>
        public Grid GetGrid
        {
            get
            {
                // Pads both parts to two digits, so hour 7 and minute 5 show as "07 : 05".
                time = new Label()
                {
                    Content = h.ToString().PadLeft(2, '0') + " : " + m.ToString().PadLeft(2, '0'),
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // Tag holds the row index, so the one click handler shared by all rows can tell
                // from the sender which row's delete button was pressed.
                delete = new ButtonEx()
                {
                    Width = 75,
                    Height = 19,
                    Content = "删除",
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                    MousePressedBackground = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-3.png"))),
                    MouseOverBackground = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-1.png"))),
                    Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-0.png"))),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Tag = n
                };
                // A new button gets its own subscription on each read, and buttons from earlier
                // reads keep theirs, so every grid that is still shown still raises click.
                delete.Click += click;
                num = new Label()
                {
                    Content = string.Format("[ {0} ]", n),
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                // The grid, time, delete and num fields are overwritten on each read and refer
                // only to the controls of the latest build.
                grid = new Grid() { Margin = new Thickness(5) };
                grid.Children.Add(num);
                grid.Children.Add(time);
                grid.Children.Add(delete);
                Border border = new Border()
                {
                    Margin = new Thickness(5, 5, 5, 0),
                    BorderThickness = new Thickness(1),
                    BorderBrush = Brushes.White,
                    CornerRadius = new CornerRadius(0,0,5,5),
                    Background = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0))
                };
                border.Child = grid;
                // The outer grid wraps the border so its margin spaces the rows, and this outer
                // grid is what callers place in the list.
                Grid buffer = new Grid() { Margin = new Thickness(5) };
                buffer.Children.Add(border);
                return buffer;
            }
        }

        public int ID
        {
            set { n = value; }
            get { return n; }
        }

        public int GetHour
        {
            get { return h; }
        }

        public int GetMinute
        {
            get { return m; }
        }

        public static explicit operator int(BDUI bdui)
        {
            return bdui.ID;
        }

        /// <summary>
        /// Uses year 1, January 1 as a fixed date, so two rows differ only in time of day. For
        /// example, 08:30 is later than 07:45.
        /// </summary>
        public static explicit operator DateTime(BDUI bdui)
        {
            return new DateTime(1, 1, 1, bdui.GetHour, bdui.GetMinute, 0);
        }

        /// <summary>
        /// 用于List.Sort()的排序算法
        /// </summary>
        public static int SortedList(BDUI a, BDUI b)
        {
            if (a > b) return 1;
            else if (a < b) return -1;
            else return 0;
        }

        /// <summary>
        /// Compares times, not references, so two rows with the same hour and minute are equal
        /// whatever their IDs. A null operand throws NullReferenceException because the cast reads
        /// its hour.
        /// </summary>
        public static bool operator ==(BDUI a, BDUI b)
        {
            return (DateTime)a == (DateTime)b;
        }

        public static bool operator !=(BDUI a, BDUI b)
        {
            return (DateTime)a != (DateTime)b;
        }

        public static bool operator >(BDUI a, BDUI b)
        {
            return (DateTime)a > (DateTime)b;
        }

        public static bool operator <(BDUI a, BDUI b)
        {
            return (DateTime)a < (DateTime)b;
        }

        public static bool operator >=(BDUI a, BDUI b)
        {
            return (DateTime)a >= (DateTime)b;
        }

        public static bool operator <=(BDUI a, BDUI b)
        {
            return (DateTime)a <= (DateTime)b;
        }
    }
}
