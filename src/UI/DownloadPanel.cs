/*
 * Builds the launcher's download and install card from themed labels, a progress bar and buttons,
 * and exposes each control as a property so surrounding code can set text and visibility and
 * attach handlers. The left side stacks status, details, progress and transfer text, and the right
 * side holds the primary action, the pause and cancel pair, and a Manage flyout menu. Below both
 * sits a removal prompt that stays hidden until ConfirmRemoval shows it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace RushedOverLauncher.UI;

internal sealed class DownloadPanel : Border
{
    /// <summary>
    /// Holds the removal prompt with KeepGame and ConfirmDelete, so those two buttons can only be
    /// seen after ConfirmRemoval(true).
    /// </summary>
    private readonly Border _deleteConfirmation;

    /// <summary>
    /// These are get-only and set once in the constructor, so callers always work with the same
    /// instances that are placed in the layout below.
    /// </summary>
    public TextBlock Status { get; }
    public TextBlock Details { get; }
    public TextBlock Percent { get; }
    public TextBlock Transfer { get; }
    public ProgressBar Progress { get; }
    public Button Primary { get; }
    public Button Pause { get; }
    public Button Cancel { get; }
    public Button Manage { get; }
    public MenuItem CheckFiles { get; }
    public MenuItem OpenFolder { get; }
    public MenuItem Uninstall { get; }
    public Button ConfirmDelete { get; }
    public Button KeepGame { get; }

    public DownloadPanel()
    {
        Status = LauncherTheme.Label("Проверка обновлений…", 18, true);
        Details = LauncherTheme.Label("", 13);
        Percent = LauncherTheme.Label("", 14, true);
        Transfer = LauncherTheme.Label("", 13);
        // The 0 to 100 range means callers give Value as a percentage; for example, 37.5 fills
        // just over a third of the bar.
        Progress = new ProgressBar
        {
            Minimum = 0, Maximum = 100, Height = 5,
            Foreground = LauncherTheme.Accent, Background = LauncherTheme.Line,
            IsVisible = false
        };
        Primary = LauncherTheme.Button("Подождите…", true);
        Pause = LauncherTheme.Button("Пауза");
        Cancel = LauncherTheme.Button("Отменить");
        Manage = LauncherTheme.Button("Управление  ···");
        CheckFiles = new MenuItem { Header = "Проверить и восстановить файлы" };
        OpenFolder = new MenuItem { Header = "Открыть папку игры" };
        Uninstall = new MenuItem { Header = "Удалить игру" };
        ConfirmDelete = LauncherTheme.Button("Удалить");
        KeepGame = LauncherTheme.Button("Оставить");

        Background = LauncherTheme.Panel;
        BorderBrush = LauncherTheme.Line;
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(8);
        Padding = new Thickness(22, 18);

        Primary.MinWidth = 208;
        Primary.FontSize = 16;
        // Pause and Cancel start hidden and share the options grid below, each taking half of its
        // width.
        Pause.IsVisible = false;
        Cancel.IsVisible = false;

        // The separator sets Uninstall apart from the two non-destructive items.
        var menu = new MenuFlyout();
        menu.Items.Add(CheckFiles);
        menu.Items.Add(OpenFolder);
        menu.Items.Add(new Separator());
        menu.Items.Add(Uninstall);
        Manage.Flyout = menu;

        // Percent gets an Auto column and Status the star column, so long status text wraps or
        // clips rather than pushing the percentage out.
        var status = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 14 };
        status.Children.Add(Status);
        Grid.SetColumn(Percent, 1);
        status.Children.Add(Percent);

        var details = new StackPanel { Spacing = 9 };
        details.Children.Add(status);
        details.Children.Add(Details);
        details.Children.Add(Progress);
        details.Children.Add(Transfer);

        var options = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 8 };
        options.Children.Add(Pause);
        Grid.SetColumn(Cancel, 1);
        options.Children.Add(Cancel);

        var actions = new StackPanel { Spacing = 8 };
        actions.Children.Add(Primary);
        actions.Children.Add(options);
        actions.Children.Add(Manage);

        // Columns are the stretching details area, an empty 24 px gap, and a fixed 220 px actions
        // column at index 2.
        var controls = new Grid { ColumnDefinitions = new ColumnDefinitions("*,24,220") };
        controls.Children.Add(details);
        Grid.SetColumn(actions, 2);
        controls.Children.Add(actions);

        ConfirmDelete.Foreground = LauncherTheme.Danger;
        var confirmationButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { KeepGame, ConfirmDelete }
        };
        var confirmation = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 14 };
        confirmation.Children.Add(LauncherTheme.Label("Удалить игру? Статистика аккаунта сохранится.", 13));
        Grid.SetColumn(confirmationButtons, 1);
        confirmation.Children.Add(confirmationButtons);
        // The 14 px top padding is the only gap above the prompt, because the outer stack uses
        // zero spacing.
        _deleteConfirmation = new Border
        {
            IsVisible = false,
            Padding = new Thickness(0, 14, 0, 0),
            Child = confirmation
        };

        // With zero spacing, the hidden prompt adds no empty space under the controls.
        Child = new StackPanel
        {
            Spacing = 0,
            Children = { controls, _deleteConfirmation }
        };
    }

    public void ConfirmRemoval(bool visible) => _deleteConfirmation.IsVisible = visible;
}
