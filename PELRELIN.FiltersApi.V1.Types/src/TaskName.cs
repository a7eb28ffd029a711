/*
 * Five task kinds, numbered 0 to 4 by order, with General first as 0.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public enum TaskName
    {
        General,
        Endodontic,
        Periodontic,
        Restorative,
        Hygiene
    }
}
