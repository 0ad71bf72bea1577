public class Astar<T>
{
}
