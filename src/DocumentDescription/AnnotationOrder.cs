/*
 * Two sort orders for annotations, each with its direction noted inline.
 */
namespace Fennovan.JalsaVel.DocumentDescription
{
    public enum AnnotationOrder
    {
        ByLocation,  // ascending
        ByDate       // descending
    }
}
