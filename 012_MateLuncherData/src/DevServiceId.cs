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
