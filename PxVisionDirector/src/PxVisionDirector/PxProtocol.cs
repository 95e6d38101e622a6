namespace NorreVo
{
    /// <summary>
    /// Command numbers the network server dispatches on (ReceiveMessage[4]) and echoes as the reply
    /// code (SendMessage[4]).
    /// </summary>
    public enum typeCommand
    {
        GrayDetector = 14,
        BarCodeReader = 20
    }

    public static class PxConstants
    {
        /// <summary>
        /// Sub-operation at ReceiveMessage[5].
        /// </summary>
        public enum ProtocolValues
        {
            vGetParRead = 0,
            vGetParSet = 1,
            vGetData = 2
        }

        public enum Protocolie
        {
            PxGenericLinesDetector = 26,
            PxGenericCirclesDetector = 27
        }
    }

    public static class PxCommand
    {
        /// <summary>
        /// Positions in the message buffers: the 4-byte length header comes first.
        /// </summary>
        public enum Command
        {
            ETHCOMMAND = 4,
            ETHPOSSUBCOMMAND = 5
        }

        public enum ParameterMode
        {
            ReadParameter = 0,
            SetParameter = 1,
            GetData = 2
        }

        public enum MainCommand
        {
            Error = 0,
            RetAsquare = 2,
            RetObjArDet = 17
        }
    }

    public enum ComandoSetting
    {
        Read = 0,
        Write = 1,
        Get = 2
    }

    /// <summary>
    /// Image flag at ReceiveMessage[6]: 0 no image, 1 the frame, 2 the frame with the results drawn.
    /// </summary>
    public enum DirectionImage
    {
        WithoutVisualization = 0,
        ForVisualization = 2
    }
}
