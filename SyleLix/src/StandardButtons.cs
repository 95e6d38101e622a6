/*
 * Puts Exit, Default and Save buttons into a caller's grid, one new column each, and routes their
 * clicks. Exit and Default call the delegates given to the constructor. Save first calls the
 * BeforeSave hook, which a page may set after construction, then has the window's vision director
 * save the configuration.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyleLix
{
    /// <summary>
    /// The Exit, Default and Save buttons every tool page shows in its BtnDefGrid. Save runs
    /// BeforeSave, then writes the current settings to the configuration file.
    /// </summary>
    public class StandardButtons
    {
        internal delegate void ButtonExtiD();
        internal delegate void ButtonDefaultD();
        internal delegate void BeforeSaveD();

        /// <summary>
        /// Null skips that step; a page sets it to copy its inputs into the settings before they
        /// are written.
        /// </summary>
        internal BeforeSaveD BeforeSave = null;

        private readonly MainWindow MyWindow;
        private readonly ButtonExtiD _Exit;
        private readonly ButtonDefaultD _Default;

        internal StandardButtons(MainWindow _MyWindow, Grid MyGrid, ButtonExtiD Exit, ButtonDefaultD Default)
        {
            MyWindow = _MyWindow;
            _Exit = Exit;
            _Default = Default;
            // Names and handlers pair up by index, so both arrays must keep the same order and
            // length.
            string[] _Names = { "Exit", "Default", "Save" };
            RoutedEventHandler[] _Click = { BtnExit_Click, BtnDefault_Click, BtnSave_Click };
            for (int i = 0; i < _Names.Length; i++)
            {
                // Button i goes to column i, which lines up with the new columns only when the
                // grid starts with none.
                MyGrid.ColumnDefinitions.Add(new ColumnDefinition());
                Button _B = new Button { Content = _Names[i], Margin = new Thickness(2), Height = 30 };
                _B.Click += _Click[i];
                Grid.SetColumn(_B, i);
                MyGrid.Children.Add(_B);
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            _Exit?.Invoke();
        }

        private void BtnDefault_Click(object sender, RoutedEventArgs e)
        {
            _Default?.Invoke();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the save so that any values it sets reach the file.
            BeforeSave?.Invoke();
            MyWindow.MyVisionDirector.SavePxVisionCfg();
        }
    }
}
