// A panel whose content steps to the next or previous element (by the scroll buttons or keys).
public interface IScrollElementUpDown
{
    void OnNext();
    void OnPrevious();
}
