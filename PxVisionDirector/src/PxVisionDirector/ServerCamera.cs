using NorreVo;

namespace PxVisionDirector
{
    internal class ServerCamera
    {
        PxDirector MyVisionDirector;
        //--------------------------------------------------
        internal ServerCamera(PxDirector _MyVisionDirector)
        {
            MyVisionDirector = _MyVisionDirector;
        }
        //--------------------------------------------------
        internal void Server()
        {
            // Byte 5 of the received message picks the operation: 0 reads parameters, 1 sets them,
            // 2 grabs a frame.
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
            if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) Get();
        }
        //--------------------------------------------------
        internal void Get()
        {
            // Byte 6 requests the image; any value above 0 sends it after the status reply.
            byte WithImage = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];

            PxCore.PxVisionError e;
            Emgu.CV.Mat m;

            e = MyVisionDirector.MyPxCamera.GetFrames(out m);
            // A failed grab gets reply code 0 and no frame.
            if (e != PxCore.PxVisionError.VisionNoError)
            {
                MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
                MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
                MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Test Camera Error");
                return;
            }
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 22;
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke($"Test Camera");
            if (WithImage > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(m);
        }
        //--------------------------------------------------
        private void _SetPar()
        {
            MyVisionDirector.MyPxEthServer.BufferPointer = 6;
            // Fractional values travel as scaled integers; e.g. a ConversionFactorMM of 0.05 is
            // carried as 5000000 with a scale of 100000000, and an angle of 1.25 as 125 with a
            // scale of 100.
            MyVisionDirector.MyPxCamera.ConversionFactorMM = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(100000000);
            MyVisionDirector.MyPxCamera.CameraRotationAngle = MyVisionDirector.MyPxEthServer.MyCommandManager.GetIntD(100);
            MyVisionDirector.MyPxCamera.CameraRotationXcenter = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.CameraRotationYcenter = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.BrighTness = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Saturation = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Contrast = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.SharpNess = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Gamma = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.BackLight = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Exposure = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.AutoExposure = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Hue = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.AutoFocus = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.ManualFocus = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.PowerLineFrequency = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.Gain = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.WhiteBalance = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.WhiteAuto = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            // The int is cast to byte, so a value above 255 keeps only its low 8 bits.
            MyVisionDirector.MyPxCamera.LedOn = (byte)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.PowerLed = (byte)MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.DelayLedOn = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
            MyVisionDirector.MyPxCamera.ImagesAdd = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();

            MyVisionDirector.MyPxEthServer.SendMessage[4] = 22;

            // Only the 5-byte header with status 22 is returned; the new values are not echoed
            // back.
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Camera Set Par");
        }
        //--------------------------------------------------
        private void _ReadPar()
        {
            MyVisionDirector.MyPxEthServer.SendMessage[4] = 22;
            MyVisionDirector.MyPxEthServer.BufferPointer = 5;

            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.ConversionFactorMM, 100000000);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetIntD(MyVisionDirector.MyPxCamera.CameraRotationAngle, 100);
            // Casting to int drops any fractional part of these values.
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.CameraRotationXcenter);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.CameraRotationYcenter);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.BrighTness);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Saturation);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Contrast);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.SharpNess);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Gamma);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.BackLight);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Exposure);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.AutoExposure);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Hue);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.AutoFocus);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.ManualFocus);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.PowerLineFrequency);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.Gain);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.WhiteBalance);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCamera.WhiteAuto);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCamera.LedOn);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCamera.PowerLed);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCamera.DelayLedOn);
            MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCamera.ImagesAdd);
            MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
            MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("Camera Read Par");
        }
    }
}
