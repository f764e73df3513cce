/*
 * Snapshots every network interface the system reports, keyed by interface Id, and compares one
 * snapshot with an earlier one passed in as lastStatus. The comparison picks out interfaces whose
 * recorded speed or operational status changed, or that appeared or vanished between the two. Each
 * record copies OperationalStatus, type and speed when it is built, so all comparisons use those
 * stored values. The comparison methods are lazy iterators, so nothing is compared until the
 * result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter
{
    class NetworkStatus : IEnumerable<NetworkInterface>
    {
        /// <summary>
        /// Keyed by NetworkInterface.Id; Dictionary.Add in the constructor throws if two interfaces
        /// report the same Id.
        /// </summary>
        Dictionary<string, NiStatusRecord> _status = new Dictionary<string, NiStatusRecord>();

        /// <summary>
        /// OperationalStatus, Type and Speed are read once in the constructor, and comparisons use
        /// these copies rather than querying Interface again.
        /// </summary>
        public class NiStatusRecord
        {
            public NiStatusRecord(NetworkInterface ni)
            {
                Interface = ni;
                OperationalStatus = ni.OperationalStatus;
                Type = ni.NetworkInterfaceType;
                Speed = ni.Speed;
            }

            public NetworkInterface Interface { get; set; }
            public OperationalStatus OperationalStatus { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public long Speed { get; set; }
        }

        public NetworkStatus()
        {
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                _status.Add(ni.Id, new NiStatusRecord(ni));
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, so check with Contains first. The setter
        /// replaces only the stored interface, not the recorded status, type or speed.
        /// </summary>
        public NetworkInterface this[string id]
        {
            get { return _status[id].Interface; }
            set { _status[id].Interface = value; }
        }

        public bool Contains(string id)
        {
            return _status.ContainsKey(id);
        }

        /// 降速的Nic
        public IEnumerable<NetworkInterface> Slower(NetworkStatus lastStatus)
        {
            // Interfaces missing from either snapshot are skipped. Example: a recorded speed of
            // 1000000000 before and 100000000 now yields the interface.
            foreach (var ni in _status)
            {
                if (lastStatus._status.ContainsKey(ni.Key) &&
                    lastStatus._status[ni.Key].Speed > ni.Value.Speed)
                    yield return ni.Value.Interface;
            }
        }

        /// 提速的Nic
        public IEnumerable<NetworkInterface> Faster(NetworkStatus lastStatus)
        {
            foreach (var ni in _status)
            {
                if (lastStatus._status.ContainsKey(ni.Key) &&
                    lastStatus._status[ni.Key].Speed < ni.Value.Speed)
                    yield return ni.Value.Interface;
            }
        }

        /// OperationalStatus 情况有变更的nic
        public IEnumerable<NetworkInterface> Changed(NetworkStatus lastStatus)
        {
            // Yields interfaces whose status differs and interfaces new since lastStatus. The
            // second loop then adds interfaces present only in lastStatus, which come back as the
            // earlier snapshot's objects.
            foreach (var ni in _status)
            {
                if (lastStatus._status.ContainsKey(ni.Key))
                {
                    if (lastStatus._status[ni.Key].OperationalStatus != ni.Value.OperationalStatus)
                        yield return ni.Value.Interface;
                }
                else yield return ni.Value.Interface;

            }
            foreach (var ni in lastStatus._status)
            {
                if (!_status.ContainsKey(ni.Key))
                    yield return ni.Value.Interface;
            }
        }

        /// 刚联网的 Nic
        public IEnumerable<NetworkInterface> Connected(NetworkStatus lastStatus)
        {
            foreach (var ni in _status)
            {
                // An interface absent from lastStatus counts as connected when it is Up now; a
                // known one counts only on a move from any non-Up status to Up.
                if (lastStatus._status.ContainsKey(ni.Key))
                {
                    if (lastStatus._status[ni.Key].OperationalStatus != OperationalStatus.Up &&
                        ni.Value.OperationalStatus == OperationalStatus.Up)
                        yield return ni.Value.Interface;
                }
                else if (ni.Value.OperationalStatus == OperationalStatus.Up)
                    yield return ni.Value.Interface;
            }
        }

        /// 刚断开连接的 Nic
        public IEnumerable<NetworkInterface> Disconnected(NetworkStatus lastStatus)
        {
            foreach (var ni in _status)
            {
                if (lastStatus._status.ContainsKey(ni.Key) &&
                    lastStatus._status[ni.Key].OperationalStatus == OperationalStatus.Up &&
                    ni.Value.OperationalStatus != OperationalStatus.Up)
                    yield return ni.Value.Interface;
            }

            // Interfaces gone since lastStatus are reported only if they were Up in that snapshot.
            foreach (var ni in lastStatus._status)
            {
                if (!_status.ContainsKey(ni.Key) &&
                        ni.Value.OperationalStatus == OperationalStatus.Up)
                    yield return ni.Value.Interface;
            }
        }

        public IEnumerator<NetworkInterface> GetEnumerator()
        {
            foreach (var ni in _status)
            {
                yield return ni.Value.Interface;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var ni in _status)
            {
                yield return ni.Value.Interface;
            }
        }
    }
}
