using System;
using VisTool;
using VisComponent = VisTool.ControlInstance;

namespace uVisStudio.VisDesigner
{
     /// <summary>
    /// Class that represent a move state of a visual element.
    /// </summary>
    /// 
    public class MoveTransaction
    {
        public VisComponent Instance;
        public VisTool.Template tpl;
        public string CanvasFormula = String.Empty;
        public VisTool.FormTemplate newFrmTpl = null;
        public int NewLeft;
        public int NewTop;
        public int OldLeft;
        public int OldTop;
        public string[] oldFormulas;

        /// <summary>
        /// A null instance leaves every other field at its default and oldFormulas null.
        /// </summary>
        public MoveTransaction(VisComponent instance, FormTemplate newFrmTpl)
        {
            this.Instance = instance;
            if(instance == null) return; //Case when the dragged item is null

            this.tpl = instance.Bundle.template;
            this.newFrmTpl = newFrmTpl;

            // The canvas formula and every value property formula are saved before the move, so
            // the old placement can be restored.
            this.CanvasFormula = tpl.propCanvas.Formula;
            // The place before the move, in the container's scrolled space as NewLeft and NewTop
            // are; a form's is its place on the screen.
            System.Windows.Forms.ScrollableControl canvas = instance.guiInstance.Parent as System.Windows.Forms.ScrollableControl;
            this.OldLeft = instance.guiInstance.Left + (canvas == null ? 0 : canvas.HorizontalScroll.Value);
            this.OldTop = instance.guiInstance.Top + (canvas == null ? 0 : canvas.VerticalScroll.Value);

            int length = tpl.valPropArray.Length;
            this.oldFormulas = new string[length];
            for (int i = 0; i < length; i++)
                this.oldFormulas[i] = tpl.valPropArray[i].Formula;
        }
    }
}
