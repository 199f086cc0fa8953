namespace RalteVia
{
    /// <summary>
    /// The licences a product key is made for. PRO is the name the player uses for Pro.
    /// </summary>
    public enum LicenseType
    {
        Pro,
        ProAndEditor,
        LE,
        PRO = Pro
    }
}
