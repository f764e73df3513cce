namespace MateLuncher.Data
{
    /// <summary>
    /// A frame address: the device id (DevIdType) and the service on that device, two bytes on
    /// the wire in that order.
    /// </summary>
    public class DevServiceId
    {
        public static DevServiceId SCH { get { return new DevServiceId((byte)DevIdType.SCH, 0); } }

        public static DevServiceId Screen { get { return new DevServiceId((byte)DevIdType.Screen, 0); } }

        /// <summary>
        /// The whiteboard: a service of the screen's computer, beside its main service 0.
        /// </summary>
        public static DevServiceId WhiteBoard { get { return new DevServiceId((byte)DevIdType.Screen, 1); } }

        /// <summary>
        /// The local writing-acceleration service.
        /// </summary>
        public static DevServiceId AcceleratedWriting { get { return new DevServiceId((byte)DevIdType.AcceleratedWriting, 0); } }

        public byte DEV_ID { get; }

        public byte ServiceID { get; }

        public DevServiceId(byte devId, byte serviceId)
        {
            DEV_ID = devId;
            ServiceID = serviceId;
        }

        public byte[] ToBytes()
        {
            return new byte[] { DEV_ID, ServiceID };
        }
    }
}
