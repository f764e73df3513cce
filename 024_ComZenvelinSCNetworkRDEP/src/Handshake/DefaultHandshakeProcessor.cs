/*
 * Runs a two-sided handshake over a Communicator. An initiator sends a request carrying its
 * version bytes from its constructor. A receiver checks an incoming request against its own
 * version bytes and always sends a success or failure response built with TLVConvertor. The
 * initiator reads that response and either marks completion or throws. Completed is set only on
 * success; Handle ignores non-handshake packets and any type not expected for the role.
 */
using System;
using System.Linq;
using System.Text;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public class DefaultHandshakeProcessor : IHandshakeProcessor
    {
        protected Communicator comm;
        protected HandshakeRole role;
        /// <summary>
        /// Compared byte for byte against a request body. Only this field is compared, never the
        /// overridable HandshakeVersion property.
        /// </summary>
        private readonly byte[] handshakeVersion = new byte[] { 0x01, 0x00, 0x00, 0x00 };
        protected bool completed = false;

        /// <summary>
        /// Leaves comm and role unset, so a subclass using this must assign them itself.
        /// </summary>
        protected DefaultHandshakeProcessor() { }

        /// <summary>
        /// SendHandshakeRequest is virtual and runs inside this constructor. A subclass override
        /// therefore runs before the subclass constructor body, and comm must be able to send at
        /// once.
        /// </summary>
        public DefaultHandshakeProcessor(Communicator comm, HandshakeRole role) : this()
        {
            this.comm = comm;
            this.role = role;
            if (role == HandshakeRole.Initiator) SendHandshakeRequest();
        }

        public virtual byte[] HandshakeVersion { get { return handshakeVersion; } }

        public bool Completed { get { return completed; } }

        /// <summary>
        /// Any other packet type, or a type the role does not expect, is dropped without error and
        /// leaves Completed unchanged.
        /// </summary>
        public virtual void Handle(IPacket packet)
        {
            if (packet is HandshakePacket)
            {
                var handshakePacket = packet as HandshakePacket;
                if (role == HandshakeRole.Initiator)
                {
                    switch (handshakePacket.HandshakeType)
                    {
                        case HandshakeType.HandshakeResponse:
                            ProcessHandshakeResponse(handshakePacket);
                            break;
                    }
                }
                else if (role == HandshakeRole.Receiver)
                {
                    switch (handshakePacket.HandshakeType)
                    {
                        case HandshakeType.HandshakeRequest:
                            ProcessHandshakeRequest(handshakePacket);
                            break;
                    }
                }
            }
        }

        protected HandshakePacket CreateHandshakeResponse(bool success, String message)
        {
            return CreateHandshakeResponse(HandshakeType.HandshakeResponse, success, message);
        }

        protected virtual HandshakePacket CreateHandshakeResponse(HandshakeType handshkeType, bool success, String message)
        {
            var handshakeResponse = new HandshakePacket(handshkeType);
            // On success the message passed in is null.
            handshakeResponse.Body.Data = TLVConvertor.ToShortBytes(success, message);
            return handshakeResponse;
        }

        protected virtual void SendHandshakeRequest()
        {
            var handshakeRequest = new HandshakePacket(HandshakeType.HandshakeRequest);
            handshakeRequest.Body.Data = HandshakeVersion;
            this.comm.Send(handshakeRequest);
        }

        private void ProcessHandshakeRequest(HandshakePacket packet)
        {
            HandshakePacket handshakeResponse;
            RdepException exception = null;
            // SequenceEqual also requires equal length, so a three-byte body fails even when its
            // bytes match the first three of the version.
            if (packet.Body.Data != null
                && packet.Body.Data.Length >= 1
                && handshakeVersion.SequenceEqual(packet.Body.Data))
            {
                handshakeResponse = CreateHandshakeResponse(true, null);
                completed = true;
            }
            else
            {
                exception = new RdepException("Handshake expect value:" + BitConverter.ToString(HandshakeVersion));
                handshakeResponse = CreateHandshakeResponse(false, exception.Message);
            }
            // The failure response goes out before the throw, so the peer learns the outcome even
            // though the local caller gets an exception.
            comm.Send(handshakeResponse);
            if (exception != null) throw exception;
        }

        private void ProcessHandshakeResponse(HandshakePacket packet)
        {
            var errorPromot = "Handshake Failure";
            if (packet.Body.Data != null && packet.Body.Data.Length >= 1)
            {
                // Only a key of 1 counts as success. Any other key fails, and non-empty value
                // bytes become the error text.
                var tlv = TLVConvertor.ParseShortMessage(packet.Body.Data);
                if (tlv.Key == 1)
                {
                    completed = true;
                    return;
                }
                else if (tlv.Value != null && tlv.Value.Length > 0)
                {
                    errorPromot = Settings.DefaultEncoding.GetString(tlv.Value);
                }
            }
            // A null or empty body, or a failure with no message, ends up here with the default
            // text.
            throw new RdepException(errorPromot);
        }
    }
}
