/*
 * Builds a two-column row in the given grid: a stretching label and an 80-pixel combo. Each
 * selection of a real entry is turned into a zero-based index and passed to the owner's callback.
 * The owner refills the list whenever its element count changes, and it may select by index
 * through SelectedIndex. Such a select raises the same callback when it changes the selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// A labelled combo listing the elements of a tool as 1..N; choosing one reports its
    /// zero-based index.
    /// </summary>
    public class ComboCount
    {
        internal delegate void IndexChangedD(int Index);

        private readonly ComboBox _Combo;
        private readonly IndexChangedD _IndexChanged;

        internal ComboCount(MainWindow _MyWindow, Grid MyGrid, string Label, IndexChangedD IndexChanged)
        {
            _IndexChanged = IndexChanged;
            MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            Label _Lbl = new Label { Content = Label, VerticalAlignment = VerticalAlignment.Center };
            _Combo = new ComboBox { Margin = new Thickness(2) };
            Grid.SetColumn(_Combo, 1);
            MyGrid.Children.Add(_Lbl);
            MyGrid.Children.Add(_Combo);
            _Combo.SelectionChanged += Combo_SelectionChanged;
        }

        internal int SelectedIndex
        {
            get => _Combo.SelectedIndex;
            set => _Combo.SelectedIndex = value;
        }

        /// <summary>
        /// Refills the list with 1..Count; the selection is cleared.
        /// </summary>
        internal void SetComboValues(int Count)
        {
            _Combo.Items.Clear();
            for (int i = 1; i <= Count; i++) _Combo.Items.Add(i.ToString());
        }

        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items, or any change that leaves nothing selected, gives -1, which is
            // dropped, so the callback only sees a real entry.
            if (_Combo.SelectedIndex < 0) return;
            _IndexChanged?.Invoke(_Combo.SelectedIndex);
        }
    }
}
