using System.Windows.Controls;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// Представляет индикатор ожидания.
    /// </summary>
    public class WaitBorder : Border
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public WaitBorder()
        {
            Child = new ProgressBar { IsIndeterminate = true, Height = 8, Margin = new System.Windows.Thickness(20) };
        }
    }
}
