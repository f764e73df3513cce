namespace Com.Zenvelin.MQTTInteraction.Communicator
{
    /// <summary>
    /// The MQTT broker address (from the sign-in's "service" and "port"). Read at every connect,
    /// so a reconnect uses the latest values.
    /// </summary>
    public static class MqttApp
    {
        public static string HostName { get; set; }

        public static int HostPort { get; set; }
    }
}
