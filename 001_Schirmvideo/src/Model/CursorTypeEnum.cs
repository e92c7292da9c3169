/*
 * Three cursor choices: Normal, Big and Invisible.
 */
namespace Schirmvideo.Model
{
    public enum CursorTypeEnum
    {
        Normal,

        Big,

        Invisible
    }
}
