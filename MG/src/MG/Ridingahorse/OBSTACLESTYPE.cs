/*
 * Three obstacle kinds; ROCK is the default zero value.
 */
namespace MG.Ridingahorse
{
    public enum OBSTACLESTYPE
    {
        ROCK,
        MOSQUIT,
        FENCE
    }
}
