/*
 * Describes a typed relation between two boxes and defines equality so that the same link written
 * from either end counts once. A reversed pair is equal when its type reads the same both ways
 * (oneone, manymany) or is the mirror of the other (onemany against manyone). GetHashCode XORs the
 * two boxes' hashes, which gives the same value in either order, as hash-based collections need
 * for equal objects.
 */
namespace WinStudio.VisDatamap
{
    public class Relation
    {
        private BoxEntity sink;
        private BoxEntity source;
        private RelationType relationType;

        public BoxEntity Sink
        { 
            get { return sink; } 
        }
        
        public BoxEntity Source
        { 
            get { return source; } 
        }

        public RelationType RelationType
        { 
            get { return relationType; } 
        }

        /// <summary>
        /// The sink comes before the source in the argument list.
        /// </summary>
        public Relation(BoxEntity sink, BoxEntity source, RelationType relationType)
        {
            this.sink = sink;
            this.source = source;
            this.relationType = relationType;
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/bsc2ak47(v=vs.110).aspx#Examples
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Relation return false.
            Relation other = obj as Relation;
            if ((object)other == null)
            {
                return false;
            }

            // Boxes are compared by reference. For example, Relation(A, B, onemany) equals
            // Relation(B, A, manyone), because sink and source are swapped and the types mirror
            // each other.
            if (source == other.source && sink == other.sink && relationType == other.relationType)
                return true;
            else if (source == other.sink && sink == other.source)
            {
                if ((relationType == other.relationType) &&((relationType == RelationType.oneone) || (relationType == RelationType.manymany))) return true;
                else if ((relationType != other.relationType) && 
                    (
                    (relationType == RelationType.manyone && other.relationType == RelationType.onemany) ||
                    (relationType == RelationType.onemany && other.relationType == RelationType.manyone)
                    )) return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return source.GetHashCode() ^ sink.GetHashCode();
        }
    }
}
