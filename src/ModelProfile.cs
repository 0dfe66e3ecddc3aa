/*
 * Declares seven model profile choices with fixed integer values from zero to six.
 */
namespace AITextRewriter;

public enum ModelProfile
{
    Fast = 0,
    Balanced = 1,
    Quality = 2,
    Large12 = 3,
    Large16 = 4,
    Large24 = 5,
    Large32 = 6,
}
