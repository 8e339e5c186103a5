// Stand-in for the installed program, which is not part of this repository: the setup packs this
// window as its payload so that installing and launching can be tried. It shows the product name
// and the folder it runs from.
using System;
using System.Windows.Forms;

namespace ChayumiStandIn
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "查玉米 — " + AppDomain.CurrentDomain.BaseDirectory, Width = 640, Height = 240 };
            form.Controls.Add(new Label { Text = "查玉米 (stand-in)\n" + AppDomain.CurrentDomain.BaseDirectory, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
            Application.Run(form);
        }
    }
}
