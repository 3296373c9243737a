/*
 * Two companion activation triggers; newDialogue is the default zero value.
 */
namespace Сompanion
{
    public enum CompanionActivationType
    {
        newDialogue,
        getCompanion,
    }
}
