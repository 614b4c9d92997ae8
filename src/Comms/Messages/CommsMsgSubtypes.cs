/*
 * More BaseMessage subtypes: dev-toolkit stat adjustments, a challenge with developer and hash,
 * and a calibration reset. MessageEncoder is a BinaryWriter over an in-memory stream. It writes
 * strings as ASCII bytes ending in a zero byte, rather than BinaryWriter's length prefix.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Apogee.Comms.Messages
{
    public class ApplyDevToolkitAdjustmentsMessage : BaseMessage
    {
        public ApplyDevToolkitAdjustmentsMessage()
        {
            Type = "DevToolkitAdjustments";
        }
        public float ClubSpeedAdjustment { get; set; }
        public float ClubPathAngleAdjustment { get; set; }
        public float BallSpeedAdjustment { get; set; }
        public float LaunchAngleAdjustment { get; set; }
        public float BackSpinAdjustment { get; set; }
        public float SideSpinAdjustment { get; set; }
    }

    public class ChallengeMessage : BaseMessage
    {
        public ChallengeMessage()
        {
            Type = "Challenge";
        }
        public string Developer { get; set; }
        public string Hash { get; set; }
    }

    public class MessageEncoder : BinaryWriter
    {
        public MessageEncoder(int capacity) : base(
            new MemoryStream(capacity)
        ) { }

        /// <summary>
        /// Encoding.ASCII turns each non-ASCII character into '?'. For example, "ok" becomes the
        /// three bytes 'o', 'k', 0.
        /// </summary>
        public override void Write(string message)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            base.Write(bytes);
            base.Write((byte)0);
        }

        /// <summary>
        /// Returns the MemoryStream's whole internal array, which can be longer than what was
        /// written. With capacity 64 and 3 bytes written, the array is still 64 long, so callers
        /// need BaseStream.Length to find the valid bytes.
        /// </summary>
        public byte[] GetBuffer()
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            return ms.GetBuffer();
        }
    }

    public class ResetDefaultCalibrationSettings : BaseMessage
    {
        public ResetDefaultCalibrationSettings()
        {
            Type = "ResetDefaultCalibrationSettings";
        }
    }
}
