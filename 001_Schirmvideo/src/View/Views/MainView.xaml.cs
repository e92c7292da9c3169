/*
 * Code-behind for the main view: the constructor loads the XAML and stores the newest constructed
 * instance in the static Instance.
 */
using System.Windows.Controls;
using Schirmvideo.ViewModel.ViewModels;

namespace Schirmvideo.View.Views;

/// <summary>
/// Interaktionslogik für MainView.xaml
/// </summary>
public partial class MainView
{
    public static MainView Instance { get; private set; }
    public MainView()
    {
        InitializeComponent();
        Instance = this;
    }
}
