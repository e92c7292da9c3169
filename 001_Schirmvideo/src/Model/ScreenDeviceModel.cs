/*
 * Describes one selectable screen: its device ID, display name, pixel bounds, and flags for
 * primary, selected and placeholder. The constructor stores the values and then cleans the name.
 */
using System.Drawing;

namespace Schirmvideo.Model;

public class ScreenDeviceModel {
    /// <summary>
    /// 
    /// System.Windows.Forms.Screen._screen.DeviceName
    /// Format "\\.\DISPLAY1"
    /// 
    /// </summary>
    public string ID { get; set; }
    public string Name { get; set; }
    public Rectangle Rectangle { get; set; }
    public bool IsPrimary { get; set; }
    public bool IsSelected { get; set; }

    public bool IsPlaceHolder { get; set; }

    public ScreenDeviceModel(string id, string name, Rectangle rectangle, bool isPrimary, bool isPlaceHolder = false) {
        ID = id;
        Name = name;
        Rectangle = rectangle;
        IsPrimary = isPrimary;
        IsPlaceHolder = isPlaceHolder;

        ConvertName();
    }

    /// <summary>
    /// Removes every slash, backslash and dot, so a name like "\\.\DISPLAY1" becomes "DISPLAY1".
    /// </summary>
    private void ConvertName() {
        Name = Name.Replace("/", "");
        Name = Name.Replace("\\", "");
        Name = Name.Replace(".", "");
    }

    public override string ToString() { return Name; }
}
