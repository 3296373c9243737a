/*
 * Figure colors; None comes last, so the colors keep indices zero to three.
 */
namespace DorvaFen.mmg_improvealtar.Scripts
{
    public enum FigureType
    {
        Green,
        Blue,
        Orange,
        LightBlue,
        None
    }
}
