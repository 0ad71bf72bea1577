public class Cell
{
}
