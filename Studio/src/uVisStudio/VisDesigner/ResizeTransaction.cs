using System;

using VisTool;
using VisComponent = VisTool.ControlInstance;

namespace uVisStudio.VisDesigner
{
    /// <summary>
    /// Class that represent a resize state of a visual element.
    /// </summary>
    /// 
    public class ResizeTransaction
    {
        /// <summary>
        /// Before values are read from the instance when the transaction is built; the New values
        /// are set by the caller.
        /// </summary>
        public VisComponent Instance;
        public VisTool.Template tpl;
        public int BeforeLeft;
        public int BeforeTop;
        public int BeforeWidth;
        public int BeforeHeight;

        public int NewLeft;
        public int NewTop;
        public int NewWidth;
        public int NewHeight;

        public string[] oldFormulas;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instance">
        /// Object of the Visual Instance (before resizing).
        /// </param>
        public ResizeTransaction(VisComponent instance)
        {
            this.Instance = instance;
            this.tpl = instance.Bundle.template;
            // Left and top in the container's scrolled space, as the New values are.
            System.Windows.Forms.ScrollableControl canvas = instance.guiInstance.Parent as System.Windows.Forms.ScrollableControl;
            this.BeforeLeft = instance.guiInstance.Left + (canvas == null ? 0 : canvas.HorizontalScroll.Value);
            this.BeforeTop = instance.guiInstance.Top + (canvas == null ? 0 : canvas.VerticalScroll.Value);
            this.BeforeWidth = instance.guiInstance.Width;
            this.BeforeHeight = instance.guiInstance.Height;

            // Keeps each value property formula in array order, since resizing can overwrite
            // formulas that set position or size.
            int length = tpl.valPropArray.Length;
            this.oldFormulas = new string[length];
            for (int i = 0; i < length; i++)
                this.oldFormulas[i] = tpl.valPropArray[i].Formula;
        }
    }
}
