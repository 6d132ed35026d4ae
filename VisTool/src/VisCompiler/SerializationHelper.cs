/*
 * Loads a map file in the given encoding, parses it into a DataMap and reports any failure through
 * ErrorLogging under the file's name.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using VisTool;
using VisLibrary;

namespace VisTool.VisCompiler
{
    public class SerializationHelper
    {
        public static DataMap RestoreVism(string path,System.Text.Encoding vismEncoding)
        {
            try
            {
                string txt = File.ReadAllText(path,vismEncoding);
                MapCompiler.Parser p = new MapCompiler.Parser(txt, path);
                // Syntax errors are listed with the map's text in the error list, under the map file's name.
                if (!p.Successful())
                {
                    p.errors.Summarize();
                    // With template and property null, a second failure for the same file name is
                    // traced but not added to the list again.
                    ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, Path.GetFileName(path), null, null, p.errors.mergedList.ToString(), path, 0, 0);
                }
                // A map with syntax errors is still returned with whatever was parsed; only a
                // thrown exception gives null.
                return p.dataMap;
            }
            catch (Exception err)
            {
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, Path.GetFileName(path), null, null, err.Message, path, 0, 0);
                Debug.Print("Restore Error: \r\n" + err.Message);
                Debug.Print("return an empty DataMap instead");
                return null;
            }

        }
    }
}
