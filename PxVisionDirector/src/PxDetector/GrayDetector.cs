/*
 * Runs a set of gray-level detectors over a camera frame or a supplied image, and serves their
 * configuration and results through the Ethernet server. GetGrayDetector fetches a frame when none
 * is given and applies the director's standard filter. It then hands a clone of the filtered frame
 * to the core detector, so the returned Image is separate from the Mat used for detection. The
 * detector list lives in the core object and is shared by every method here, and _SetPar can
 * replace it wholesale. Server dispatches on the mode byte to _ReadPar, _SetPar or _Get; _SetPar
 * and _ReadPar use the same per-detector field order.
 */
using NorreVo;
using Emgu.CV;
using PxCameraManager;

namespace PxDetector
{
	public class GrayDetector
	{
		/// <summary>
		/// Working frame passed from GetGrayDetector to _FilterFrames and returned as Image after
		/// filtering.
		/// </summary>
		private Mat _Temp;
		private readonly PxVisionDirector.PxDirector MyVisionDirector;

		public GrayDetector(PxVisionDirector.PxDirector _MyVisionDirector)
		{
			MyVisionDirector = _MyVisionDirector;
		}

		internal PxGrayDetector GrayDetectorCs => MyVisionDirector.MyPxCore.MyPxGrayDetector;
		/// <summary>
		/// The count is read live from the core list, so it changes as soon as _SetPar replaces
		/// that list.
		/// </summary>
		public int GrayDetectorNumber => GrayDetectorCs.GrayDetectorSet.Count;

		public System.Collections.Generic.List<PxGrayDetectorSet> GetGrayDetectorSetted => GrayDetectorCs.GrayDetectorSet;

		/// <summary>
		/// Returns null rather than throwing for an index outside 0 to count minus one; with three
		/// detectors, an index of 3 or -1 gives null.
		/// </summary>
		public PxGrayDetectorSet ReadGrayDetectorSetting(int GrayDetectorIndex) => ((GrayDetectorIndex >= 0) && (GrayDetectorIndex < GrayDetectorNumber)) ? GetGrayDetectorSetted[GrayDetectorIndex] : null;

		public PxCore.PxVisionError GetGrayDetector(out PxGrayDetectorSet[] GrayDetectorData, out Mat Image) => GetGrayDetector(null, out GrayDetectorData, out Image);

		/// <summary>
		/// With a supplied image no camera call is made; a camera error or a null frame returns
		/// before any filtering. Once a frame exists, the result is always VisionNoError whatever
		/// the detection returns.
		/// </summary>
		public PxCore.PxVisionError GetGrayDetector(Mat InputImage, out PxGrayDetectorSet[] GrayDetectorData, out Mat Image)
		{
			GrayDetectorData = null;
			Image = null;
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
			GrayDetectorData = _FilterFrames();
			Image = _Temp;
			return PxCore.PxVisionError.VisionNoError;
		}

		private PxGrayDetectorSet[] _FilterFrames()
		{
			_Temp = MyVisionDirector.StandardFilter(_Temp);
			// Detection receives a clone, so the filtered _Temp returned as Image is a separate
			// Mat from the one the detector works on.
			Mat Temp = _Temp.Clone();
			PxGrayDetectorSet[] Data = GrayDetectorCs.GetGrayDetection(Temp);
			return Data;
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
			byte ShowResult = MyVisionDirector.MyPxEthServer.ReceiveMessage[6];
			NorreVo.PxGrayDetectorSet[] Result = null;
			Mat Image = null;
			NorreVo.PxCore.PxVisionError Error = MyVisionDirector.MyGrayDetector.GetGrayDetector(out Result, out Image);
			// On failure the reply is only the header with the Error main command, and no image is
			// sent even if one was requested.
			if (Error != NorreVo.PxCore.PxVisionError.VisionNoError)
			{
				MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
				MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
				MyVisionDirector.MyPxEthServer.CommandReceived ?.Invoke("Gray Detector Get Error");
				return;
			}
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.GrayDetector;
			MyVisionDirector.MyPxEthServer.BufferPointer = 5;
			// The payload is a count byte followed by one byte per detector, 1 when GetOk holds
			// and 0 otherwise. With two detectors where the first passes and the second fails,
			// bytes 5 to 7 are 2, 1, 0. The count is cast to byte, so 256 or more detectors wrap.
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)Result.Length);
			for (int cnt = 0; cnt < Result.Length; cnt++)
			{
				if (Result[cnt].GetOk) MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(1); else MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(0);
			}
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
			MyVisionDirector.MyPxEthServer.CommandReceived ?.Invoke("Gray Detector Get Data");
			// ShowModified draws every detector onto a BGR copy of the frame; any mode above
			// WithoutVisualization then sends the image after the data reply.
			if (ShowResult == (byte)PxCore.TypeShowImage.ShowModified)
			{
				Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> Temp = Image.ToImage<Emgu.CV.Structure.Bgr, byte>();
				for (int cnt = 0; cnt < Result.Length; cnt++) ImageDraw.DetectorDraw.DrawGrayDetector(Temp, Result[cnt], cnt, true, false);
				Image = Temp.Mat;
			}
			if (ShowResult > (byte)DirectionImage.WithoutVisualization) MyVisionDirector.MyPxEthServer.MyCommandManager.PutImage(Image);
		}

		private void _SetPar()
		{
			// Reading starts at offset 6, just past the mode byte; the first byte is the detector
			// count.
			MyVisionDirector.MyPxEthServer.BufferPointer = 6;
			byte Lenght = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
			// A zero count is refused with an Error reply and leaves the current detectors
			// untouched.
			if (Lenght == 0)
			{
				MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)PxCommand.MainCommand.Error;
				MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
				MyVisionDirector.MyPxEthServer.CommandReceived ?.Invoke("Gray Detector Set Par Error");
				return;
			}
			// A different count replaces the list with fresh default entries, which drops all
			// earlier settings; an equal count overwrites the existing entries in place.
			if (Lenght != MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet.Count)
			{
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet = new System.Collections.Generic.List<PxGrayDetectorSet>();
				for (int cnt = 0; cnt < Lenght; cnt++) MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet.Add(new PxGrayDetectorSet());
			}
			for (int cnt = 0; cnt < Lenght; cnt++)
			{
				// The number of RegionPar ints read per detector is the length of that entry's
				// existing array, so the sender must send exactly that many.
				for (int i = 0; i < MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RegionPar.Length; i++) MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RegionPar[i] = MyVisionDirector.MyPxEthServer.MyCommandManager.GetInt();
				// After the region ints come six bytes: the region type, gray min, gray max,
				// ThMin, ThMax and RGB channel.
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].TypeRegion = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].GrayMinLevel = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].GrayMaxLevel = MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].ThMin = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].ThMax = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
				MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RgbChannel = (int)MyVisionDirector.MyPxEthServer.MyCommandManager.GetByte();
			}
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.GrayDetector;
			// The acknowledgement is the header alone, carrying the gray detector command.
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(5);
			MyVisionDirector.MyPxEthServer.CommandReceived ?.Invoke("Gray Detector Set Par");
		}
		private void _ReadPar()
		{
			// The count is cast to byte to match the single count byte on the wire.
			byte Lenght = (byte)MyVisionDirector.MyGrayDetector.GrayDetectorNumber;
			MyVisionDirector.MyPxEthServer.SendMessage[4] = (byte)typeCommand.GrayDetector;
			MyVisionDirector.MyPxEthServer.BufferPointer = 5;
			MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(Lenght);
			// With no detectors the reply is just the zero count byte, and CommandReceived is not
			// raised.
			if (Lenght == 0)
			{
				MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
				return;
			}
			for (int cnt = 0; cnt < Lenght; cnt++)
			{
				// Values go out in the same order that _SetPar reads them.
				for (int i = 0; i < MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RegionPar.Length; i++) MyVisionDirector.MyPxEthServer.MyCommandManager.SetInt((int)MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RegionPar[i]);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].TypeRegion);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].GrayMinLevel);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte(MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].GrayMaxLevel);
				// Int fields cast to byte keep only their low 8 bits, so a ThMin or ThMax of 300
				// arrives as 44.
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].ThMin);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].ThMax);
				MyVisionDirector.MyPxEthServer.MyCommandManager.SetByte((byte)MyVisionDirector.MyPxCore.MyPxGrayDetector.GrayDetectorSet[cnt].RgbChannel);
			}
			MyVisionDirector.MyPxEthServer.MyCommandManager.Send(MyVisionDirector.MyPxEthServer.BufferPointer);
			MyVisionDirector.MyPxEthServer.CommandReceived ?.Invoke("Gray Detector Read Par");
		}
	}
}
