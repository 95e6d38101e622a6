/*
 * Keeps the window's border text boxes and the reader-side PxBorder in step. WriteParBorder copies
 * a border into the boxes. PutBorder reads the boxes back, clamps the margins to the current
 * camera frame and each colour channel to at most 255, writes the corrected numbers back into the
 * boxes, and returns the border. SetBorder calls whichever handler the active tab has registered
 * on the window and shows an error when that handler reports failure.
 */
using Emgu.CV.Structure;
using System.Windows.Controls;
using NorreVo;

namespace SyleLix
{
    public class BorderManager
    {
        private readonly MainWindow MyWindow;
        bool _BorderEnable;
        public BorderManager(MainWindow _MyWindow)
        {
            MyWindow = _MyWindow;
        }
        /// <summary>
        /// The setter turns all seven border text boxes and both border buttons on or off together;
        /// the getter returns only the last value set.
        /// </summary>
        internal bool BorderEnable
        {
            set
            {
                _BorderEnable = value;
                var EnableVal = value;

                TextBox BorderLeft = MyWindow.TxtBorderLeft, BorderB = MyWindow.TxtBorderB,
                    BorderBottom = MyWindow.TxtBorderBottom, BorderG = MyWindow.TxtBorderG,
                    BorderR = MyWindow.TxtBorderR;

                MyWindow.TxtBorderRight.IsEnabled=
                    MyWindow.TxtBorderTop.IsEnabled=
                    BorderR.IsEnabled= BorderG.IsEnabled= BorderBottom.IsEnabled=
                    BorderB.IsEnabled = BorderLeft.IsEnabled= value;
                Button B1= MyWindow.BtnSetBorder;
                MyWindow.BtnDisableBorder.IsEnabled = EnableVal = value;
                B1.IsEnabled = EnableVal;
            }
            get => _BorderEnable;

        }
        internal void WriteParBorder(PxBorder _Border)
        {

            MyWindow.TxtBorderLeft.Text = _Border.Left.ToString();
            MyWindow.TxtBorderRight.Text = _Border.Right.ToString();
            MyWindow.TxtBorderTop.Text = _Border.Top.ToString();
            MyWindow.TxtBorderBottom.Text = _Border.Bottom.ToString();

            // Colour is shown as separate R, G and B boxes, although Bgr stores the channels in
            // blue-green-red order.
            MyWindow.TxtBorderR.Text = _Border.Color.Red.ToString();
            MyWindow.TxtBorderG.Text = _Border.Color.Green.ToString();
            MyWindow.TxtBorderB.Text = _Border.Color.Blue.ToString();
        }
        
        /// <summary>
        /// Always returns true; invalid input is corrected rather than rejected.
        /// </summary>
        internal bool PutBorder(out PxBorder _Border)
        {
            _Border = new PxBorder();
            //  Take the values 
            int LeftM = Utility.CheckTxt(MyWindow.TxtBorderLeft.Text);
            int RightM = Utility.CheckTxt(MyWindow.TxtBorderRight.Text);
            int TopM = Utility.CheckTxt(MyWindow.TxtBorderTop.Text);
            int BottomM = Utility.CheckTxt(MyWindow.TxtBorderBottom.Text);

            int RM = Utility.CheckTxt(MyWindow.TxtBorderR.Text);
            int GM = Utility.CheckTxt(MyWindow.TxtBorderG.Text);
            int BM = Utility.CheckTxt(MyWindow.TxtBorderB.Text);

            // Check if the valuse are at minus the frame's size, if no, resize at Width and Height/2
            if(LeftM > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth)
                LeftM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            if(RightM > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth)
                RightM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth;
            if (TopM > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight) 
                TopM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            if (BottomM > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight)
                BottomM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight;
            // And if the sum is towerd than frame's width or heigt

            int TotW = LeftM + RightM;
            // If the two side margins still add up to more than the frame width, both become half
            // the width. For example, with a width of 640, Left 500 and Right 300 are each under
            // 640 but sum to 800, so both become 320.
            if (TotW > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth)
            {
                LeftM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameWidth/2;
                RightM = LeftM;
            }
            int TotH = TopM + BottomM;
            // Same rule vertically: an over-tall pair becomes half the frame height each.
            if (TotH > MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight)
            {
                TopM = (int)MyWindow.MyVisionDirector.MyPxCamera.CurrentFrameHeight/2;
                BottomM = TopM;
            }


            // If R,G,B are norma
            if (RM > 255) RM = 255;
            if (BM > 255) BM = 255;
            if (GM > 255) GM = 255;

            //  Write re-writited values
            
            MyWindow.TxtBorderLeft.Text = LeftM.ToString();
            MyWindow.TxtBorderRight.Text = RightM.ToString();
            MyWindow.TxtBorderTop.Text = TopM.ToString();
            MyWindow.TxtBorderBottom.Text = BottomM.ToString();

            MyWindow.TxtBorderR.Text = RM.ToString();
            MyWindow.TxtBorderG.Text = GM.ToString();
            MyWindow.TxtBorderB.Text = BM.ToString();

            _Border.Bottom = BottomM;
            _Border.Left = LeftM;
            _Border.Right = RightM;
            _Border.Top = TopM;
            // Emgu's Bgr takes blue, green, red in that order, hence BM, GM, RM.
            _Border.Color = new Bgr(BM, GM, RM);
            return true;
        }
        internal void SetBorder()
        {
            // MyWindow.SetBorder is null until a tab registers its handler; with no active tab
            // there is nothing to apply.
            if (MyWindow.SetBorder == null) return;
            if (!MyWindow.SetBorder()) Utility.ErrMsg();
        }
    }
}
