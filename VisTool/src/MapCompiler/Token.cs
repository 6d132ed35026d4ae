/*
 * Holds one scanned token: its kind, position, text and next-token link.
 */
namespace VisTool.MapCompiler
{
    public class Token
    {
        public int kind;
        public int pos;
        public int col;
        public int line;
        public string val;
        public Token next;
    }
}
