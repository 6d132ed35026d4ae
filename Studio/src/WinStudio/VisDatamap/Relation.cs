/*
 * Describes a link between two BoxEntity boxes with a relation type, compared by value so that the
 * same link written from either end counts as equal.
 */
namespace uVisStudio.VisDatamap
{
     public class Relation
    {
        BoxEntity sink,source;
        RelationType relationType;
      
        public BoxEntity Sink { get { return this.sink; } }
        public BoxEntity Source { get { return this.source; } }
        public RelationType RelationType { get { return this.relationType; } }


        

        public Relation(BoxEntity sink, BoxEntity source, RelationType relationType)
        {
            this.sink = sink;
            this.source = source;
            this.relationType = relationType;
         
        }

        /// <summary>
        /// Equal when both ends and the type match, or when the ends are swapped and the type reads
        /// the same from the other end; ends are compared by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Relation r = obj as Relation;

            if (r == null)
                return false;

            // Opisuju istu relaciju
            if (this.source == r.source && this.sink == r.sink && this.relationType == r.relationType)
                return true;

            // Opisuju istu relaciju
            if (this.source == r.sink && this.sink == r.source)
            {
                if (this.relationType == r.relationType)
                {
                    // Only symmetric types survive swapping ends: A-B oneone equals B-A oneone,
                    // but A-B manyone does not equal B-A manyone.
                    if (this.relationType == RelationType.oneone || this.relationType == RelationType.manymany)
                        return true;
                }
                else
                {
                    if (this.relationType == RelationType.manyone && r.relationType == RelationType.onemany)
                        return true;
                    if (this.relationType == RelationType.onemany && r.relationType == RelationType.manyone)
                        return true;
                }
            }
           
            return false;
        }

        public override int GetHashCode()
        {

            // The XOR of both ends ignores their order, and manyone is hashed as onemany, so
            // swapped-end pairs that Equals matches get the same hash.
            return (this.source.GetHashCode() ^ this.sink.GetHashCode() ^ (this.relationType == RelationType.manyone ? RelationType.onemany : this.relationType).GetHashCode());
        }
    }
}
