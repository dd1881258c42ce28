/*
 * Quality categories, with implicit values 0 to 3 in declaration order.
 */
namespace OPCBase
{
    public enum QualityType
    {
        Good,
        Bad,
        NA,
        Uncertain
    }
}
