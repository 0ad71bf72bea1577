public struct CellIndices
{
}
