/// <summary>
/// Four WRResource.Type values with the same numbers, leaving out INVALID.
/// </summary>
public enum Pillar
{
    Planet = WRResource.Type.Planet,
    Manpower = WRResource.Type.Manpower,
    Assets = WRResource.Type.Assets,
    SuperPower = WRResource.Type.SuperPower
}
