/*
 * Moves between positions A to D: rightward values run from 10 to 15, and leftward ones from 20 to
 * 25.
 */
namespace Schirmvideo.ViewModel.ViewModels
{
    public enum MenuSelection
    {
        RightFromAToB = 10,
        RightFromAToC = 11,
        RightFromAToD = 12,
        RightFromBToC = 13,
        RightFromBToD = 14,
        RightFromCToD = 15,
        LeftFromDToA = 20,
        LeftFromDToB = 21,
        LeftFromDToC = 22,
        LeftFromCToA = 23,
        LeftFromCToB = 24,
        LeftFromBToA = 25
    }
}
