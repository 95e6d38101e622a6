/*
 * Acts as a launcher over the MainWindow passed to the constructor. Simple buttons close this
 * window and set Activate to true on one tool held by MainWindow. Group buttons build a context
 * menu on themselves and open it straight away. Each menu item carries its position as Tag, and
 * the shared item handlers read that Tag back to choose a tool, so each string array must list its
 * entries in the same order as the matching switch cases.
 */
using NorreVo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyleLix
{
    public partial class Menu : Window
    {
        /// <summary>
        /// Owner window that holds every tool object; all actions in this menu go through it and
        /// nothing else is kept here.
        /// </summary>
        readonly MainWindow MyWindow;

        public Menu(MainWindow _MyWindow)
        {
            // Stored before InitializeComponent, so MyWindow is already set by the time any
            // XAML-wired handler can run.
            MyWindow = _MyWindow;
            InitializeComponent();
        }

        // Buttons
        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // The menu closes itself first, so it is no longer open when MyWindow.Exit runs.
            Close();
            MyWindow.Exit();
        }

        void BtnCameraCorrection_Click(object sender, RoutedEventArgs e)
        {
            // Close does not clear the MyWindow field, so the tool can still be activated after
            // the window has closed.
            Close();
            MyWindow.MyCameraCorrection.Activate = true;
        }

        private void BtnShowHistoGram_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MyWindow.MyHistoGram.Activate = true;
        }

        private void BtnCameraSetting_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MyWindow.MyCameraSettings.Activate = true;
        }

        private void BtnMarkerDetection_Click(object sender, RoutedEventArgs e)
        {
            // Does not close the window; closing happens later in _MarkerMenu_Click once an item
            // is picked.
            _CreateMenuMarker();
        }

        private void BtnMeasures_Click(object sender, RoutedEventArgs e)
        {
            _CreateMenuMeasures();
        }

        private void BtnProbe_Click(object sender, RoutedEventArgs e)
        {
            _CreateMenuProbe();
        }

        private void BtnDetector_Click(object sender, RoutedEventArgs e)
        {
            _CreateMenuDetector();
        }

        private void BtnFindContours_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MyWindow.MyFindContours.Activate = true;
        }

        private void BtnBarCode_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MyWindow.MyBarCodeReader.Activate = true;
        }

        private void BtnOcr_Click(object sender, RoutedEventArgs e)
        {
            Close();
            MyWindow.MyOcrReader.Activate = true;
        }

        private void BtnJob_Click(object sender, RoutedEventArgs e)
        {
            _CreateMenuJob();
        }

        // Menu options
        void _MarkerMenu_Click(object sender, RoutedEventArgs e)
        {
            // Cases 0 to 4 follow the order of the strings in _CreateMenuMarker; for example
            // "Hole" is added fourth, so its tag is 3. A tag with no case activates nothing, but
            // the window still closes.
            switch (_GetTag(sender))
            {
                case 0:
                    MyWindow.MyCircularMarkerDetection.Activate = true;
                    break;
                case 1:
                    MyWindow.MySquareDetection.Activate = true;
                    break;
                case 2:
                    MyWindow.MyMarkerType1Detection.Activate = true;
                    break;
                case 3:
                    MyWindow.MyHoleDetection.Activate = true;
                    break;
                case 4:
                    MyWindow.MyFindMatchDetection.Activate = true;
                    break;
            }
            Close();
        }

        void _DetectorMenu_Click(object sender, RoutedEventArgs e)
        {
            // Tags 0 to 6 match the seven detector strings; for example "Objects Area Detector" is
            // added when the menu already holds four items, so its tag is 4 and it activates
            // MyObjectsAreaDetector.
            switch (_GetTag(sender))
            {
                case 0:
                    MyWindow.MyGrayDetector.Activate = true;
                    break;
                case 1:
                    MyWindow.MyContrastDetector.Activate = true;
                    break;
                case 2:
                    MyWindow.MyBrightnessDetector.Activate = true;
                    break;
                case 3:
                    MyWindow.MyObjectsColorDetector.Activate = true;
                    break;
                case 4:
                    MyWindow.MyObjectsAreaDetector.Activate = true;
                    break;
                case 5:
                    MyWindow.MyGenericLinesDetection.Activate = true;
                    break;
                case 6:
                    MyWindow.MyGenericCirclesDetection.Activate = true;
                    break;
            }
            Close();
        }

        void _MeasuresMenu_Click(object sender, RoutedEventArgs e)
        {
            // Six cases for the six strings in _CreateMenuMeasures; "Gap Cross Section" is fifth,
            // so it gets tag 4.
            switch (_GetTag(sender))
            {
                case 0:
                    MyWindow.MyCrossSectionMeasure.Activate = true;
                    break;
                case 1:
                    MyWindow.MyCalliperMeasure.Activate = true;
                    break;
                case 2:
                    MyWindow.MyFitLine.Activate = true;
                    break;
                case 3:
                    MyWindow.MyFitCircle.Activate = true;
                    break;
                case 4:
                    MyWindow.MyGapCrossSectionMeasure.Activate = true;
                    break;
                case 5:
                    MyWindow.MyCrossLines.Activate = true;
                    break;
            }
            Close();
        }

        void _ProbeMenu_Click(object sender, RoutedEventArgs e)
        {
            // Three probe entries map to tags 0, 1 and 2 in the order they appear in
            // _CreateMenuProbe.
            switch (_GetTag(sender))
            {
                case 0:
                    MyWindow.MyProbeSinglePointMeasure.Activate = true;
                    break;
                case 1:
                    MyWindow.MyProbeLineMeasure.Activate = true;
                    break;
                case 2:
                    MyWindow.MyProbeAngleMeasure.Activate = true;
                    break;
            }
            Close();
        }

        void _JobMenu_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other item handlers, this one never calls Close, so the menu window stays
            // open after a job is loaded or saved.
            switch (_GetTag(sender))
            {
                case 0:
                    Utility.LoadJob();
                    break;
                case 1:
                    Utility.SaveJob();
                    break;
            }
        }

        int _GetTag(object _Sender)
        {
            // The cast throws InvalidCastException if the sender is not a MenuItem.
            MenuItem MyItem = (MenuItem)_Sender;
            // The Tag is set as an int in the _CreateMenu methods, then turned into a string and
            // parsed back, which gives the same number; a null Tag would throw here before
            // parsing.
            return (int.Parse(MyItem.Tag.ToString()));
        }

        void _CreateMenuJob()
        {
            // A new ContextMenu is built on every click and replaces whatever menu the button held
            // before, so items never pile up.
            ContextMenu MyMenu = new ContextMenu();
            foreach (var item in new string[] { "Load Job File", "Save Job File" })
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = item;
                // Items.Count is read before the item is added, so tags run 0, 1, 2 in array
                // order.
                Menu.Tag = MyMenu.Items.Count;
                Menu.Click += _JobMenu_Click;
                Menu.Cursor = Cursors.Hand;
                Menu.Height = 35;

                MyMenu.Items.Add(Menu);
            }
            BtnJob.ContextMenu = MyMenu;
            // Setting IsOpen opens the menu on a normal button click instead of waiting for a
            // right-click.
            BtnJob.ContextMenu.IsOpen = true;
        }

        void _CreateMenuProbe()
        {
            ContextMenu MyMenu = new ContextMenu();
            // The order of these three strings fixes the tags that _ProbeMenu_Click switches on.
            foreach (var item in new string[] { "Probe Single Point", "Probe Line", "Probe Angle" })
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = item;
                Menu.Tag = MyMenu.Items.Count;
                Menu.Click += _ProbeMenu_Click;
                Menu.Cursor = Cursors.Hand;
                Menu.Height = 35;

                MyMenu.Items.Add(Menu);
            }
            BtnProbe.ContextMenu = MyMenu;
            // Opens the probe menu right away, just as the job menu is opened.
            BtnProbe.ContextMenu.IsOpen = true;
        }

        void _CreateMenuMeasures()
        {
            ContextMenu MyMenu = new ContextMenu();
            // Reordering these strings would change which measure each tag in _MeasuresMenu_Click
            // starts.
            foreach (var item in new string[] { "Cross Section", "Calliper", "Fit Line", "Fit Circle", "Gap Cross Section", "Cross Lines" })
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = item;
                Menu.Tag = MyMenu.Items.Count;
                Menu.Click += _MeasuresMenu_Click;
                Menu.Cursor = Cursors.Hand;
                Menu.Height = 35;

                MyMenu.Items.Add(Menu);
            }
            BtnMeasures.ContextMenu = MyMenu;
            // Attaches the new menu to the button and shows it at once.
            BtnMeasures.ContextMenu.IsOpen = true;
        }

        void _CreateMenuDetector()
        {
            ContextMenu MyMenu = new ContextMenu();
            // The seven entries here match cases 0 to 6 in _DetectorMenu_Click.
            foreach (var item in new string[] { "Gray Detector", "Contrast Detector", "Brightness Detector", "Objects Color Detector", "Objects Area Detector", "Generic Lines Detector", "Generic Circles Detector" })
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = item;
                Menu.Tag = MyMenu.Items.Count;
                Menu.Click += _DetectorMenu_Click;
                Menu.Cursor = Cursors.Hand;
                Menu.Height = 35;

                MyMenu.Items.Add(Menu);
            }
            BtnDetector.ContextMenu = MyMenu;
            // Opening here leaves the menu window up until a detector item is clicked.
            BtnDetector.ContextMenu.IsOpen = true;
        }

        void _CreateMenuMarker()
        {
            ContextMenu MyMenu = new ContextMenu();
            // Five marker entries, with tags 0 to 4, match the cases in _MarkerMenu_Click.
            foreach (var item in new string[] { "Circular Marker", "Square Marker", "Type 1 Marker", "Hole", "Find Match" })
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = item;
                Menu.Tag = MyMenu.Items.Count;
                Menu.Click += _MarkerMenu_Click;
                Menu.Cursor = Cursors.Hand;
                Menu.Height = 35;

                MyMenu.Items.Add(Menu);
            }
            BtnMarkerDetection.ContextMenu = MyMenu;
            // Opens the marker menu; the window itself closes only from the item handler.
            BtnMarkerDetection.ContextMenu.IsOpen = true;
        }
    }
}
