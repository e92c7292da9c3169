// Stands in for the maker's library AbDefault: what a trial screen would show. The trial screen
// belongs to a service that is not part of this build; the application base only logs whether a
// program asked for one.
namespace AbDefault.Model.TrialScreen
{
    public class TrialScreenParameter
    {
    }
}
