/*
 * Switches the settings page between four panels (recording, hotkeys, general and support) and
 * records each switch in SettingsViewModel.MenuSelection. Each tab handler chooses a value ending
 * "To" its own letter: A for recording, B for hotkeys, C for general and D for support. It picks
 * "Left" when coming from a later letter and "Right" when coming from an earlier one. It then
 * shows its own panel and hides the other three.
 */
using Schirmvideo.ViewModel.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Schirmvideo.View.Views;

/// <summary>
/// Interaction logic for SettingsView.xaml
/// </summary>
public partial class SettingsView : UserControl
{
    /// <summary>
    /// This is cached once, so a later replacement of App.MainViewModel is not seen by this view.
    /// </summary>
    private readonly MainViewModel _mainViewModel;

    public SettingsView()
    {
        InitializeComponent();
        // App.MainViewModel must be set before this view is built, or the first tab click throws
        // NullReferenceException.
        _mainViewModel = App.MainViewModel;
    }

    /// <summary>
    /// The handler groups the current value by its destination letter: ends at B gives
    /// LeftFromBToA, ends at C gives LeftFromCToA, and ends at D gives LeftFromDToA. If the value
    /// already ends at A, or matches none of the groups, it is left unchanged. For example, on
    /// General after RightFromBToC, a click here sets LeftFromCToA.
    /// </summary>
    private void RecordingTabButton_Click(object sender, RoutedEventArgs e)
    {
        if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToB)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromBToA;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToC) 
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromCToA;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromCToD) 
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromDToA;
        }


        // Hidden, unlike Collapsed, keeps a panel in layout, so hidden panels still reserve their
        // space.
        RecordingSettingsControl.Visibility = Visibility.Visible;
        HotkeySettingsControl.Visibility = Visibility.Hidden;
        GeneralSettingsControl.Visibility = Visibility.Hidden;
        SupportSettingsControl.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Destination B: coming from A gives RightFromAToB, from C gives LeftFromCToB, and from D
    /// gives LeftFromDToB. A value already ending at B stays as it is.
    /// </summary>
    private void HotkeysTabButton_Click(object sender, RoutedEventArgs e)
    {
        if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromBToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToA)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromAToB;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToC)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromCToB;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromCToD)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromDToB;
        }


        RecordingSettingsControl.Visibility = Visibility.Hidden;
        HotkeySettingsControl.Visibility = Visibility.Visible;
        GeneralSettingsControl.Visibility = Visibility.Hidden;
        SupportSettingsControl.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Destination C: coming from A gives RightFromAToC, from B gives RightFromBToC, and from D
    /// gives LeftFromDToC. For example, LeftFromDToB becomes RightFromBToC.
    /// </summary>
    private void GeneralTabButton_Click(object sender, RoutedEventArgs e)
    {
        if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromBToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToA)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromAToC;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToB)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromBToC;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToD || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromCToD)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.LeftFromDToC;
        }

        RecordingSettingsControl.Visibility = Visibility.Hidden;
        HotkeySettingsControl.Visibility = Visibility.Hidden;
        GeneralSettingsControl.Visibility = Visibility.Visible;
        SupportSettingsControl.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Destination D is the last letter, so every move here is "Right": from A, B or C it gives
    /// RightFromAToD, RightFromBToD or RightFromCToD.
    /// </summary>
    private void SupportTabButton_Click(object sender, RoutedEventArgs e)
    {
        if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromBToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToA || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToA)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromAToD;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromCToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToB || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToB)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromBToD;
        }
        else if (_mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.LeftFromDToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromAToC || _mainViewModel.SettingsViewModel.MenuSelection == MenuSelection.RightFromBToC)
        {
            _mainViewModel.SettingsViewModel.MenuSelection = MenuSelection.RightFromCToD;
        }

        // This is the same four-way visibility switch as the other handlers, with only the support
        // panel left visible.
        RecordingSettingsControl.Visibility = Visibility.Hidden;
        HotkeySettingsControl.Visibility = Visibility.Hidden;
        GeneralSettingsControl.Visibility = Visibility.Hidden;
        SupportSettingsControl.Visibility = Visibility.Visible;
    }
}
