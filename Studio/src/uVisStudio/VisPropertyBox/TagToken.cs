/*
 * Pairs a parse error with the text range HighlightErrors colours for it; Select finds it by
 * error.
 */
using System.Windows.Documents; using VisTool; using TokenError = VisLibrary.Error;

namespace uVisStudio.VisPropertyBox
{
    public class TagToken
    {
        public TextRange TextRange;
        public TokenError TokenError;
        public TagToken(TextRange textRange, TokenError tokenError)
        {
            TextRange = textRange; TokenError = tokenError;
        }
    }
}
