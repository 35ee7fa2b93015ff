/*
 * Assigns the JSON node kinds fixed numeric codes from 1 through 7.
 */
namespace Bone2D
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7
    }
}
