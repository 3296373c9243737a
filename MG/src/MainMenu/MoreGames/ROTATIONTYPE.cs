/*
 * Rotation orientation, horizontal or vertical; HORIZONTAL is the default zero value.
 */
namespace MainMenu.MoreGames
{
    public enum ROTATIONTYPE
    {
        HORIZONTAL,
        VERTICAL
    }
}
