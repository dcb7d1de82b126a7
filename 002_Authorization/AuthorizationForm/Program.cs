using System;
using System.Windows.Forms;

namespace AuthorizationForm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form());
        }
    }
}
