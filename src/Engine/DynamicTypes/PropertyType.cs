/*
 * Lists ten value kinds for dynamic types, with explicit numbers 0 through 9.
 */
namespace MelroVan.ML.Engine.DynamicTypes
{
    public enum PropertyType
    {
        Object = 0,
        Boolean = 1,
        Integer = 2,
        Char = 3,
        Double = 4,
        Single = 5,
        Decimal = 6,
        DateTime = 7,
        TimeSpan = 8,
        String = 9,
    }
}
