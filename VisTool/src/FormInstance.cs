/*
 * Makes a form instance a top-level window and rebuilds or tears down its form template when that
 * window closes. The constructor swaps the base container control for a FormEnhance window, tags
 * it back to the instance and hooks FormClosed. The handler frees the bundle's slot in the
 * template, lowers the open-bundle count and closes the bundle's other windows. With bundles still
 * open, the form's instance tree is rebuilt in ValueChange mode and shown; otherwise child bundles
 * are cleared, loaded data sources unloaded and the form removed from the engine, and the thread
 * exits once no forms remain outside design mode.
 */
using System;
using System.Collections.Generic;
using VisLibrary;
using System.Windows.Forms;
namespace VisTool
{
  public class FormInstance:ControlInstance
  {
    public FormInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
      :base(numOfFormulas,numOfChildBundle,row, bundle)
    {
        guiInstance = new FormEnhance();
        guiInstance.Tag = this;
        (guiInstance as Form).FormClosed += new FormClosedEventHandler(FormInstance_FormClosed);
    }
    void FormInstance_FormClosed(object sender, FormClosedEventArgs e)
    {
        
            Bundle bundle = Bundle;
            FormTemplate frmTplt = (FormTemplate)bundle.template;
            // Visited is set below before the sibling windows are closed, so their own FormClosed
            // handlers return here without repeating the work.
            if (frmTplt.Visited)
                return;
            int i;
            for (i = 0; i < frmTplt.bundles.Count; i++)
                if (frmTplt.bundles[i] == bundle)
                {
                    frmTplt.openBundles--;
                    frmTplt.bundles[i] = null;
                    frmTplt.Visited = true;
                    foreach (FormInstance f in bundle.Instances)
                        if(!f.Equals(this))
                        (f.guiInstance as Form).Close();

                    break;
                }
            if (frmTplt.openBundles > 0)
            {
                VisEngine.ResetUpdated(frmTplt);
                VisEngine.CreateInstanceTree(frmTplt, Parser.RuntimeState.ValueChange);
                VisEngine.Show(frmTplt);
            }
            else
            {
                foreach (KeyValuePair<string, Template> kvp in frmTplt.Templates)
                {
                    Template tpl = kvp.Value;
                    if(tpl!=frmTplt)
                        tpl.bundles.Clear();
                    if (tpl.dataSource != null && tpl.dataSource.RecordSet != null)
                    {
                        tpl.dataSource.Unload();
                    }
                }
                VisEngine.Forms.Remove(frmTplt.Name);
                if (VisEngine.Forms.Count == 0)
                {
                    if(!VisEngine.isDesignMode)
                        Application.ExitThread();
                }
            }        
    }

    public new static string GuiType = "VisTool.FormEnhance";
    public new static string GuiLibrary = "VisLibrary";
  }
}
