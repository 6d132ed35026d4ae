/*
 * Holds one column reference for SQL text. ToString gives "prefix.field", "(prefix.field) AS
 * alias" when aliased, or "field AS alias" for an aggregate.
 */
namespace VisTool
{
    public struct Field
    {
        public string prefix;
        public string field;
        public string alias;
        public bool isAggregate;
        public KeyInfo Key;

        public override string ToString()
        {
            if (!isAggregate)
            {
                if (!string.IsNullOrEmpty(alias))
                    return "(" + prefix + "." + field + ") AS " + alias;
                return prefix + "." + field;
            }
            return field + " AS " + alias;
        }
    }
}
