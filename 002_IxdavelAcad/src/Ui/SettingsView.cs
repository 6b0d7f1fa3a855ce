/*
 * Keeps the Training check box and the shared UiState.Training flag in step: clicks write the
 * flag, and TrainingChanged events copy it back to the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

public partial class SettingsView
{
    public SettingsView()
    {
        InitializeComponent();
        Training.IsChecked = UiState.Training;
        Training.Click += OnTrainingClick;
        UiState.TrainingChanged += OnTrainingChanged;
    }

    private void OnTrainingClick(object sender, RoutedEventArgs e) =>
        UiState.Training = Training.IsChecked == true;

    private void OnTrainingChanged() => Training.IsChecked = UiState.Training;
}
