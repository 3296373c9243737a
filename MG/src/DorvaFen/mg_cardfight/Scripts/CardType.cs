/*
 * Enums for card owners with default variants, and the moving side.
 */
namespace DorvaFen.mg_cardfight.Scripts
{
    public enum CardType
    {
        Player,
        Enemy,
        PlayerDefault,
        EnemyDefault
    }

    public enum Move
    {
        Player,
        Enemy
    }
}
