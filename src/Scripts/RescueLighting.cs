/// <summary>
/// Six lighting options, with Random as the zero default value.
/// </summary>
public enum RescueLighting
{
    Random,
    Del,
    Delelott,
    Delutan,
    Este,
    Reggel
}
