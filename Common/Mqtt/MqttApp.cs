using System;

namespace Com.Zenvelin.MQTTInteraction.Communicator
{
    /// <summary>
    /// The MQTT broker address (from the sign-in's "service" and "port"). Read at every connect,
    /// so a reconnect uses the latest values.
    /// </summary>
    public static class MqttApp
    {
        private static string hostName;

        /// <summary>
        /// The broker's host: the host part of the service address it is set to, which may be
        /// "host", "host:port" or a URL (the service's HTTP address).
        /// </summary>
        public static string HostName
        {
            get { return hostName; }
            set { hostName = HostOf(value); }
        }

        public static int HostPort { get; set; }

        private static string HostOf(string service)
        {
            Uri uri;
            if (string.IsNullOrEmpty(service) || !Uri.TryCreate(service.Contains("://") ? service : "http://" + service, UriKind.Absolute, out uri))
            {
                return service;
            }
            return uri.IdnHost;
        }
    }
}
