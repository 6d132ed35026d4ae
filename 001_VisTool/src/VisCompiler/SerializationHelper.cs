using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using VisTool;

namespace VisTool.VisCompiler
{
    public class SerializationHelper
    {
        /// <summary>
        /// Any read or parse exception yields null, while syntax errors still return a partly
        /// filled DataMap.
        /// </summary>
        public static DataMap RestoreVism(string path,System.Text.Encoding vismEncoding)
        {
            try
            {
                string txt = File.ReadAllText(path,vismEncoding);
                MapCompiler.Parser p = new MapCompiler.Parser(txt, path);
                return p.dataMap;
            }
            catch (Exception err)
            {
                Debug.Print("Restore Error: \r\n" + err.Message);
                Debug.Print("return an empty DataMap instead");
                return null;
            }

        }
    }
}
