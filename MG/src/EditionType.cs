/// <summary>
/// Build edition, read from Resources/EditionConfig and stored in saves as an int.
/// </summary>
public enum EditionType
{
    StandardEdition,
    CollectorsEdition,
    StandardDemoEdition,
    CollectorsDemoEdition,
    DemoEdition,
    SurveyEdition,
    StradlerEdition,
    Museum,
    CASUAL
}
