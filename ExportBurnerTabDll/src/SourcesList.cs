using System.Collections.ObjectModel;

namespace ExportBurnerTabDll
{
    /// <summary>
    /// The project's sources, the ItemsSource of ChooseSourceWin's list.
    /// </summary>
    public class SourcesList : ObservableCollection<SourceInfo>
    {
    }
}
