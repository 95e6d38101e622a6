/*
 * Reads a barcode from a camera frame or a supplied image, and answers barcode reader requests
 * that arrive through the Ethernet server. GetBarCode fetches a frame when none is given and runs
 * the director's standard filter. It then cuts out the configured camera region with its border
 * and passes that crop to the core reader. The filtered frame and the decode result move between
 * these steps through the _Temp and _Result fields, so overlapping calls on one instance would
 * share them. Server reads the mode byte of the received message and routes to _ReadPar, _SetPar
 * or _Get, each of which writes its reply after the command byte and sends it.
 */
using NorreVo;
using Emgu.CV;
using PxCameraManager;

namespace BarCode
{
	public class BarCodeReader
	{
		/// <summary>
		/// Working frame shared between _GetBarCode and _FilterFrames; after filtering it holds the
		/// frame that GetBarCode hands back as Image.
		/// </summary>
		private Mat _Temp;
		/// <summary>
		/// Decode result of the latest _FilterFrames call, read by _GetBarCode right after
		/// filtering.
		/// </summary>
		private PxBarCodeResult _Result;
		private readonly PxVisionDirector.PxDirector MyVisionDirector;
		public BarCodeReader(PxVisionDirector.PxDirector _MyVisionDirector)
		{
			MyVisionDirector = _MyVisionDirector;
		}

		public PxBarCodeReader BarCodeReaderCs => MyVisionDirector.MyPxCore.MyPxBarCodeReader;
		/// <summary>
		/// When InputImage is null a frame is fetched here, and any camera error is returned before
		/// decoding. If that fetch succeeds with a null frame, _GetBarCode fetches again and
		/// returns NullImage should that frame also be null.
		/// </summary>
		public PxCore.PxVisionError GetBarCode(Mat InputImage, out PxBarCodeResult Result, out Mat Image)
		{
			Image = null;
			Result = null;
			if (InputImage == null)
			{
				PxCore.PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out InputImage);
				if (Error != PxCore.PxVisionError.VisionNoError) return Error;
			}
			return _GetBarCode(InputImage, out Result, out Image);
		}

		public PxCore.PxVisionError GetBarCode(out PxBarCodeResult Result, out Mat Image) => GetBarCode(null, out Result, out Image);

		private PxCore.PxVisionError _GetBarCode(Mat InputImage, out PxBarCodeResult Result, out Mat Image)
		{
			Image = null;
			Result = null;
			if (InputImage == null)
			{
				PxCore.PxVisionError Error = MyVisionDirector.MyPxCamera.GetFrames(out _Temp);
				if (Error != PxCore.PxVisionError.VisionNoError) return Error;
				if (_Temp == null) return PxCore.PxVisionError.NullImage;
			}
			else
			{
				_Temp = InputImage;
			}
			_FilterFrames();
			Image = _Temp;
			// A null decode returns NullPointer with a null Result, but Image is already set, so
			// the filtered frame stays available to the caller.
			if (_Result == null) return PxCore.PxVisionError.NullPointer;
			else
			{
				Result = _Result;
				return PxCore.PxVisionError.VisionNoError;
			}
		}

		private void _FilterFrames()
		{
			_Temp = MyVisionDirector.StandardFilter(_Temp);
			// GetRegionAndBorder takes _Temp by ref, so _Temp may be replaced here; the returned
			// Mat is the region given to the decoder, while _Temp is what goes back as Image.
			Mat Temp1 = MyVisionDirector.GetRegionAndBorder(ref _Temp, BarCodeReaderCs.CameraRegion, BarCodeReaderCs.Border);
			_Result = BarCodeReaderCs.GetBarCode(Temp1);
		}


		/// <summary>
		/// Byte 5 of the received message selects the parameter mode; any other value sends no
		/// reply.
		/// </summary>
		internal void Server()
		{
			//ReadPar
			if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.ReadParameter) _ReadPar();
			//SetPar
			if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.SetParameter) _SetPar();
			//Get
			if (MyVisionDirector.MyPxEthServer.ReceiveMessage[5] == (byte)PxCommand.ParameterMode.GetData) _Get();
		}

		private void _Get()
		{
			// Byte 6 picks the visualization: ShowModified draws the camera region onto the image,
			// and any value above WithoutVisualization also sends the image after the data reply.
			byte ShowResult = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
			PxBarCodeResult Result = null;
			Mat Image = null;
			// The returned error is not checked; a failed read leaves Result null and is reported
			// through the no-result payload.
			NorreVo.PxCore.PxVisionError Error = MyVisionDirector.MyBarCodeReader.GetBarCode(out Result, out Image);
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.BarCodeReader;
			// The payload starts at offset 5, after the command byte at index 4; each Set call
			// advances BufferPointer, so Send uses it as the total length.
			MyVisionDirector.MyPxEthServer.BufferPointer = 5;
			if (Result == null)
			{
				// No result is written as three zero bytes: a zero flag, then two zeros in place
				// of the format and code strings.
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
			}
			else
			{
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(Result.BarCodeFormat);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetString(Result.ResultCode);
			}
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
			MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("BarCode Get Data");
			if (ShowResult == (byte)PxCore.TypeShowImage.ShowModified && Image != null)
			{
				Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> Temp = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
				ImageDraw.GenericDraw.DrawCameraRegion(ref Temp, MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion, new Emgu.CV.Structure.Bgr(System.Drawing.Color.Yellow), 2);
				Image = Temp.Mat;
			}
			if (ShowResult > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
		}

		private void _SetPar()
		{
			// Parameters are read from offset 6, just past the mode byte. A client must send them
			// in this order: the region, the left, right, top and bottom border ints, the colour,
			// then the auto-rotate byte.
			MyVisionDirector.MyPxEthServer.BufferPointer = 6;
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadCameraRegion();
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Left = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Right = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Top = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Bottom = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
			MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Color = MyVisionDirector.MyPxEthServer.MyCommandManager.ReadColor();
			byte AutoRotate = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
			// Any nonzero byte enables auto-rotate.
			if (AutoRotate == 0) MyVisionDirector.MyPxCore.MyPxBarCodeReader.AutoRotate = false;
			else MyVisionDirector.MyPxCore.MyPxBarCodeReader.AutoRotate = true;
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.BarCodeReader;
			// Send(5) returns only the header, whose byte 4 carries the barcode reader command as
			// the acknowledgement.
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
			MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("BarCode Set Par");
		}
		private void _ReadPar()
		{
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.BarCodeReader;
			MyVisionDirector.MyPxEthServer.BufferPointer = 5;
			// Reply layout: region X, Y, width and height, then left, right, top and bottom border
			// ints, then the colour as blue, green and red bytes, and auto-rotate as 1 or 0.
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion.X);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion.Y);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion.Width);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.CameraRegion.Height);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Left);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Right);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Top);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt(MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Bottom);
			// Each colour channel is cast to byte, so values are expected to lie within 0 to 255.
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Color.Blue);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Color.Green);
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxBarCodeReader.Border.Color.Red);
			if (MyVisionDirector.MyPxCore.MyPxBarCodeReader.AutoRotate) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1);
			else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
			MyVisionDirector.MyPxEthServer.CommandReceived?.Invoke("BarCode Read Par");
		}

	}
}
