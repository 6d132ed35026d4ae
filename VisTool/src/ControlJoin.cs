/*
 * Holds a target form name, a template name and a relationship, all fixed by the constructor and
 * exposed read-only. ADORelationID joins the two names and the relationship's FullName with dots:
 * form "F", template "T" and FullName "R" give "F.T.R".
 */
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VisTool
{
    public class ControlJoin
    {
        private string targetFrmName;
        private string targetTplName;
        private Relationship relation;
        public string TargetFormName
        {
            get { return targetFrmName; }
        }
        public string TargetTemplateName
        {
            get { return targetTplName; }
        }
        public string ADORelationID { get { return targetFrmName + "." + targetTplName + "." + relation.FullName; } }
        public Relationship Relation
        {
            get { return relation; }
        }

        public ControlJoin(string formName, string templateName, Relationship relation)
        {

            targetFrmName = formName;
            targetTplName = templateName;
            this.relation = relation;
        }
    }
}
