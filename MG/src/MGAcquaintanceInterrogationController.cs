/*
 * Saved interrogation progress with one entry per suspect, serialized as JSON by the manager.
 */
using System.Collections.Generic;

public class MGAcquaintanceInterrogationController
{
    public List<int> lastDialogues;
    public List<int> correctAnswers;
}
