/*
 * Wraps WPF's MessageBox in modal dialogs that return only once the user closes them, each with a
 * fixed icon and set of buttons.
 */
using System.Windows;

namespace DradeRio.core.Utils;

public static class MessageBoxHelper
{
    public static void ShowInfo(string text, string caption) =>
        MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);

    /// <summary>
    /// ActivationScreen uses this to show why activating a key failed.
    /// </summary>
    public static void ShowError(string text, string caption) =>
        MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);

    /// <summary>
    /// Asks a yes/no question; true when the user answers Yes.
    /// </summary>
    public static bool AskQuestion(string text, string caption) =>
        MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
}
