// Stands in for the maker's library AbCommons: the edition a program is built for.
namespace AbCommons.Models
{
    /// <summary>
    /// Free is the default; it is the edition that puts a watermark on videos.
    /// </summary>
    public enum Purpose
    {
        Free,
        HOME
    }
}
