/*
 * Item contract for AutoCompleteTextBox: filter matches typed text, enter picks on Return.
 */
namespace medicine.DataContext
{
    public interface filter
    {
        bool filter(string input);
        bool enter(string input);
    }
}
