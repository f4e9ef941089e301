/*
 * Names the app's views; UnDefined is 0, and Graph, Settings and Car continue the numbering as 4,
 * 5 and 6.
 */
namespace CarLogbook
{
    public enum ViewEnum
    {
        UnDefined,
        Fuel = 1,
        Expenses = 2,
        Journeys = 3,
        Graph,
        Settings,
        Car
    }
}
