/*
 * Runs a password challenge handshake, then installs matching Rijndael transforms on the
 * communicator. The initiator sends version bytes 1,0,1,0. The receiver checks them and answers
 * with an 8-byte random challenge under TLV tag 1. The initiator returns the MD5 of password plus
 * challenge. The receiver recomputes that digest and sends an authority response; on a match both
 * sides call InitCryptor with a key from the same password. A failure on either side ends in an
 * RdepException.
 */
using System;
using System.Security.Cryptography;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using System.Linq;
using System.Collections.Generic;
namespace Com.Zenvelin.SC.Network.RDEP.Crypto
{
    public class AESHandshakeProcessor : DefaultHandshakeProcessor
    {
        /// <summary>
        /// randomData holds the receiver's challenge between the handshake request and the
        /// authority request; handshakeVersion must match the initiator's request byte for byte.
        /// </summary>
        private byte[] password, randomData = new byte[8], handshakeVersion = new byte[] { 1, 0, 1, 0 };

        public AESHandshakeProcessor(Communicator comm, HandshakeRole role, byte[] password)
            : base(comm, role)
        {
            this.password = password; 
        }

        public override byte[] HandshakeVersion
        {
            get { return handshakeVersion; }    
        }


        /// <summary>
        /// Only HandshakePacket instances of the types meant for this role are handled: the
        /// initiator takes responses and the receiver takes requests; everything else is ignored.
        /// </summary>
        public override void Handle(IPacket packet)
        {
            HandshakePacket handshakePacket = packet as HandshakePacket;
            if (handshakePacket != null)
            {
                if (role == HandshakeRole.Initiator)
                {
                    switch (handshakePacket.HandshakeType)
                    {
                        case HandshakeType.HandshakeResponse:
                            ProcessHandshakeResponse(handshakePacket);
                            break;
                        case HandshakeType.AuthorityResponse:
                            ProcessAuthResponse(handshakePacket);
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
                        case HandshakeType.AuthorityRequest:
                            ProcessAuthRequest(handshakePacket);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the exchange by sending the version bytes as the request body.
        /// </summary>
        protected override void SendHandshakeRequest()
        {
            HandshakePacket p = new HandshakePacket(HandshakeType.HandshakeRequest);
            p.Body.Data = HandshakeVersion;
            comm.Send(p);
        }

        /// <summary>
        /// Hashes the password bytes followed by count bytes of suffixData from offset, giving a
        /// 16-byte MD5 digest; for example a 6-byte password and the 8-byte challenge form a
        /// 14-byte buffer. The buffer is sized by the full suffixData, so callers pass offset 0 and
        /// its whole length.
        /// </summary>
        private byte[] CreateAuthData(byte[] suffixData, int offset, int count)
        {
            if (password == null)
            {
                password = suffixData;
            }
            byte[] data = new byte[password.Length + suffixData.Length];
            Array.Copy(password, data, password.Length);
            Array.Copy(suffixData, offset, data, password.Length, count);

            return MD5.Create().ComputeHash(data);
        }

        /// <summary>
        /// The key is the 16-byte MD5 of the password, with a 16-byte zero IV, CBC and ISO10126
        /// padding, so both ends build identical transforms; completed is set here, after both
        /// transforms are installed.
        /// </summary>
        private void InitCryptor()
        {
            Rijndael rijndael = Rijndael.Create();
            rijndael.Key = MD5.Create().ComputeHash(password);
            rijndael.IV = new byte[16];
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.ISO10126;
            comm.Encryptor = rijndael.CreateEncryptor();
            comm.Decryptor = rijndael.CreateDecryptor();
            completed = true;
        }

        /// <summary>
        /// Recomputes the expected digest from the challenge stored by ProcessHandshakeRequest, so
        /// that request must come first; only a body of equal length with every byte equal is
        /// accepted.
        /// </summary>
        private void ProcessAuthRequest(HandshakePacket handshakePacket)
        {
            byte[] en = CreateAuthData(randomData, 0, randomData.Length);

            bool authorized = false;
            Exception ex = null;
            if (handshakePacket.Body.Data != null)
            {
                if (handshakePacket.Body.Data.Length == en.Length)
                {
                    authorized = true;
                    for (int i = 0; i < en.Length; i++)
                    {
                        if (en[i] != handshakePacket.Body.Data[i])
                        {
                            authorized = false;
                            ex = new RdepException("Authorize request data failure");
                            break;
                        }
                    }
                }
            }
            // A null body or a length mismatch skips the loop, leaving no exception created yet.
            if (!authorized && ex == null)
            {
                ex = new RdepException("Authorize request data failure");
            }
            // The reply goes out before the cryptor is installed or the exception is thrown, so
            // the initiator hears the result either way.
            comm.Send(CreateHandshakeResponse(HandshakeType.AuthorityResponse, authorized,
                ex == null ? null : ex.Message));
            if (authorized)
            {
                InitCryptor();
            }
            else
            {
                throw ex;
            }
        }

        private void ProcessAuthResponse(HandshakePacket packet)
        {
            bool succeed = false;
            if (packet.Body.Data != null && packet.Body.Data.Length != 0)
            {
                KeyValuePair<byte, byte[]> result = TLVConvertor.ParseShortMessage(packet.Body.Data);
                // TLV tag 1 means success. Another tag throws with the remote's text when present,
                // and an empty body throws the generic failure.
                succeed = 1 == result.Key;
                if (succeed)
                {
                    InitCryptor();
                    return;
                }
                else if (result.Value != null && result.Value.Length != 0)
                {
                    throw new RdepException("Handshake authority failure: " + Settings.DefaultEncoding.GetString(result.Value));
                }
            }

            throw new RdepException("Handshake authority failure");
        }

        private void ProcessHandshakeRequest(HandshakePacket packet)
        {
            if (packet.Body != null && packet.Body.Data != null
                && packet.Body.Data.SequenceEqual(HandshakeVersion))
            {
                RandomNumberGenerator.Create().GetBytes(randomData);

                HandshakePacket response = new HandshakePacket(HandshakeType.HandshakeResponse);
                response.Body.Data = TLVConvertor.ToShortBytes(1, randomData);
                comm.Send(response);
            }
            else
            {
                // A missing body or different version bytes get a failure reply, then the
                // exception stops this side.
                comm.Send(CreateHandshakeResponse(false, "Unspected handshake protocol version"));
                throw new RdepException("Unspected handshake protocol version");
            }
        }

        private void ProcessHandshakeResponse(HandshakePacket handshakePacket)
        {
            if (handshakePacket.Body.Data != null && handshakePacket.Body.Data.Length != 0)
            {
                KeyValuePair<byte, byte[]> result = TLVConvertor.ParseShortMessage(handshakePacket.Body.Data);
                if (result.Key == 1)
                {
                    HandshakePacket p = new HandshakePacket(HandshakeType.AuthorityRequest);
                    // Answers the challenge with the MD5 of the password followed by the whole
                    // challenge value.
                    p.Body.Data = CreateAuthData(result.Value, 0, result.Value.Length);
                    comm.Send(p);
                    return;
                }
                else if (result.Value != null && result.Value.Length != 0)
                {
                    throw new RdepException("Handshake failure: " + Settings.DefaultEncoding.GetString(result.Value));
                }
            }
            throw new RdepException("Handshake failure: remote host return failure");
        }
    }
}
