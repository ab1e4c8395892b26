namespace HostDemo
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Starts the host: reads the plan file into a document, then shows the main window with the
    /// plug-in loaded.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            if (args.Length != 1)
            {
                MessageBox.Show("Aufruf: HostDemo.exe <Plandatei>", "HostDemo");
                return 1;
            }
            try
            {
                Cad.CyCore.Application.ActiveDocument = PlanReader.Read(args[0]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                MessageBox.Show(e.Message, "HostDemo", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            Application.Run(new MainForm());
            return 0;
        }
    }
}
