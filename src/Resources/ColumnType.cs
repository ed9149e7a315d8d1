/*
 * Seven column kinds, valued 0 (filter) to 6 (number) in declared order.
 */
namespace medicine.Resources
{
    public enum ColumnType
    {
        filter,
        checkbox,
        text,
        date,
        datetime,
        money,
        number,
    }
}
