/*
 * Shared activation logic for tabs: turning a tab off stops all processing and clears the global
 * mouse, redraw and frame-reset hooks, while turning it on stops frame capture and closes menus.
 */
namespace SyleLix
{
    public class BaseTab
    {
        private readonly MainWindow MyWindow;
        public BaseTab(MainWindow _MyWindow) { MyWindow = _MyWindow;  }
        public bool Activate
        {
            set
            {
                // Clearing these static hooks keeps a closed tab's callbacks from running under
                // the next tab.
                if (!value)
                {
                    MyWindow.StopAll(true);
                    // Reset Mouse Function
                    MouseFunctions.ExternalMouseDown = null;
                    ElementManipulation.Redraw = null;
                    ElementManipulation.MoveObject = false ;
                    // Reset data frame 
                    Utility.ResetDataFrame = null;
                }
                else
                {
                    MyWindow.StopCaptureFrames(); ; 
                    MyWindow.CloseAllMenu();                    
                    
                }
            }
        }

    }
}
