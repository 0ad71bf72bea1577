namespace LitJsonStomt
{
}
