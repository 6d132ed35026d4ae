/*
 * Wraps a HorizontalTimeScale control as a VisComponent and converts between time values and
 * horizontal pixel positions by handing each conversion to that control. The constructor creates
 * the control, links it back to this wrapper and fixes the height at 50.
 */
using System;
using VisTool;
using System.Data;
using System.Windows.Forms;
using DataLayer.interaction;

namespace DataLayer.interaction
{
    public class HTimeScale:VisComponent
    {
        public HTimeScale(int numOfFormulas, int numOfChildBundle, DataRow row, Bundle bundle):base(numOfFormulas, numOfChildBundle, row,bundle)
        {   
            this.GuiInstance = new HorizontalTimeScale();
            // The Tag points back at this wrapper, so code holding only the control can reach it.
            this.GuiInstance.Tag=this;
            this.Height = 50;
        }

        static public string GuiType = "DataLayer.interaction.HorizontalTimeScale";
        static public string GuiLibrary = "ThirdParty";

        public int HPos(object time)
        {
            DateTime t = DateTime.Now;
            // A value that Convert.ToDateTime rejects leaves t at DateTime.Now, so bad input maps
            // to the current time's position instead of throwing.
            try { t=Convert.ToDateTime(time); }catch{}
            return (GuiInstance as HorizontalTimeScale).HPos(t);
        }

        public DateTime DomainValue(int pos)
        {
            HorizontalTimeScale hts = (HorizontalTimeScale)this.GuiInstance;
            return hts.CalculateDateTime(pos);
        }

    }
}
