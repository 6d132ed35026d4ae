using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VisLibrary;
using VisTool;
using VisTool.VisCompiler;

namespace VisHost
{
    /// <summary>
    /// The engine's short example: opens the map named on the command line and its start form, as
    /// the studio's OpenFileCommand does, and runs until the last form is closed.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VisHost <map file>.vism");
                return 2;
            }
            Maps.Hotmap = SerializationHelper.RestoreVism(Path.GetFullPath(args[0]), Encoding.Default);
            int bundleIndex;
            FormTemplate form = Maps.Hotmap == null ? null : VisEngine.OpenForm(Maps.Hotmap.StartUpForm, new object[0], out bundleIndex);
            foreach (Error e in ErrorLogging.Errors)
                Console.Error.WriteLine(e.formName + "." + e.templateName + "." + e.propertyName + ": " + e.ErrorMessage);
            if (form == null)
                return 1;
            Application.Run();
            return 0;
        }
    }
}
