/// <summary>
/// The holiday versions to choose between; Base is the zero default.
/// </summary>
public enum HolidayVersion
{
    Base,
    Halloween,
}
