// An effect that receives the trait it assigns (TagAssignment) from the CSV
public interface ITagAssignmentEffect
{
    void Assign(TagAssignment tag);
}
