using System;
using System.Windows.Forms;

namespace ShowBeforeMainForm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new StartingForm());
        }
    }
}
