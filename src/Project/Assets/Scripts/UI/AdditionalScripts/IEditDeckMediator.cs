/// <summary>
/// Takes drag and click events from deck-editing colleagues, with source and target.
/// </summary>
public interface IEditDeckMediator
{
    void OnBeginDrag(EditDeckColleague from);

    void OnDrag(EditDeckColleague to);

    void OnEndDrag(EditDeckColleague from, EditDeckColleague to);

    void OnClick(EditDeckColleague from);
}
