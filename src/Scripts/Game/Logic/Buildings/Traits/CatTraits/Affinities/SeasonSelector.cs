public class SeasonSelector
{
}
