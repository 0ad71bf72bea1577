// Which action (and its parameter, e.g. the special state to cure) a building assigns its workers to.
public struct ActionAssignment
{
    public WorkAction Action;
    public int Param;

    public ActionAssignment(WorkAction action, int param = 0)
    {
        Action = action;
        Param = param;
    }

    public override string ToString()
    {
        return $"{Action}({Param})";
    }
}
