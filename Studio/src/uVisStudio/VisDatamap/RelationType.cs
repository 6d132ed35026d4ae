/*
 * Lists the relation kinds oneone, manymany, onemany and manyone, plus unknown.
 */
using System.Windows.Forms;
using VisTool;

namespace uVisStudio.VisDatamap
   {
	public enum RelationType { oneone, manymany, onemany, manyone, unknown}
}
