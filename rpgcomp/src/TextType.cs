/*
 * Named kinds of text, numbered from zero in declaration order.
 */
namespace rpgcomp
{
    public enum TextType
    {
        Hit,
        Health,
        LevelUp,
        Coin
    }
}
