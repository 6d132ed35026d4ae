using System.IO;
using System.Linq;
using VisLibrary;
using VisTool;
using Xunit;

namespace VisLibrary.Tests
{
    public class FormCompileTests
    {
        static FormTemplate Compile(string name, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".vis");
            File.WriteAllText(path, text);
            FormTemplate frm = Parser.OpenVisFile(path);
            VisEngine.CreateParentTree(frm);
            VisEngine.CompileTemplates(frm);
            return frm;
        }

        [Fact]
        public void ConstantFormulasCompileIntoTemplatesAndProperties()
        {
            FormTemplate frm = Compile("ConstForm", "Text: \"Hello\"\nWidth: 300\n----------\nLabel: lbl1\nTop: 10 + 2 * 5\nText: \"a\" & \"b\"\n");
            Template lbl = frm.Templates["lbl1"];
            Assert.Equal(typeof(LabelInstance), lbl.typeControlInstance);
            Assert.Equal("Hello", frm.Properties["Text"].expr.Eval(null, frm, Parser.RuntimeState.Default));
            Assert.Equal(300, frm.Properties["Width"].expr.Eval(null, frm, Parser.RuntimeState.Default));
            Assert.Equal(20, lbl.Properties["Top"].expr.Eval(null, lbl, Parser.RuntimeState.Default));
            Assert.Equal("ab", lbl.Properties["Text"].expr.Eval(null, lbl, Parser.RuntimeState.Default));
        }

        [Fact]
        public void SyntaxErrorIsLogged()
        {
            FormTemplate frm = Compile("BadForm", "Text: \"x\"\n----------\nLabel: lbl1\nTop: (10 +\n");
            Assert.Null(frm.Templates["lbl1"].Properties["Top"].expr);
            Assert.Contains(ErrorLogging.Errors, e => e.formName == "BadForm" && e.templateName == "lbl1" && e.propertyName == "Top");
        }
    }
}
