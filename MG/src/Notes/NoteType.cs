/*
 * Four note placement kinds; InZZ is zero and therefore the default.
 */
namespace Notes
{
    public enum NoteType
    {
        InZZ,
        InInvZone,
        OnLocation,
        InPlayer
    }
}
